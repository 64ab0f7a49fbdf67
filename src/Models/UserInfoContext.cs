/*
 * Entity Framework context exposing the user, company, department, menu, rights and role-rights
 * sets, configured only by the options supplied at construction.
 */
using Microsoft.EntityFrameworkCore;

namespace FrameSDK.Models
{
    public class UserInfoContext : DbContext
    {
        public UserInfoContext(DbContextOptions<UserInfoContext> options) : base(options)
        {
        }

        /// <summary>
        /// Adds no mapping of its own, so every set follows the base model builder's default
        /// conventions.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
        }

        public DbSet<UserInfo.Models.UserInfoModel> userInfo { get; set; }
        public DbSet<UserInfo.Models.CompanyModel> company { get; set; }
        public DbSet<UserInfo.Models.DepartmentModel> department { get; set; }
        public DbSet<UserInfo.Models.MenuModel> menu { get; set; }
        public DbSet<UserInfo.Models.RightsModule> rights { get; set; }
        public DbSet<UserInfo.Models.RoleRightsModule> roleRights { get; set; }


    }
}
