/*
 * An Entity Framework Core context over the user, company, menu, rights, role and related tables,
 * which the menu and module services take through their constructors. Three model types come in
 * through using aliases, so the role set and the role-rights set are typed with classes whose
 * names end in Module.
 */
using FrameSDK.FrameApi.Models;
using Microsoft.EntityFrameworkCore;
using UserInfoModel = FrameSDK.UserInfo.Models.UserInfoModel;
using CompanyModel = FrameSDK.UserInfo.Models.CompanyModel;
using DepartmentModel = FrameSDK.UserInfo.Models.DepartmentModel;
using RolesModel = FrameSDK.UserInfo.Models.RolesModule;
using RoleRightsModel = FrameSDK.UserInfo.Models.RoleRightsModule;

namespace FrameSDK.FrameApi.Contexts
{
    public class UserInfoContext : DbContext
    {
        public UserInfoContext(DbContextOptions<UserInfoContext> options) : base(options) { }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Npgsql convention: integer key columns are generated as PostgreSQL serial columns
            // rather than identity columns.
            modelBuilder.UseSerialColumns();
            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// The sets are declared nullable, but EF Core fills public DbSet properties when the
        /// context is constructed.
        /// </summary>
        public DbSet<UserInfoModel>? userInfo { get; set; }
        public DbSet<CompanyModel>? company { get; set; }
        public DbSet<MenuModel>? menu { get; set; }
        public DbSet<RightsModel>? rights { get; set; }
        public DbSet<RolesModel>? role { get; set; }
        public DbSet<RoleRightsModel>? roleRights { get; set; }
        public DbSet<SystemInfoModel>? systemInfo { get; set; }
        public DbSet<UserRolesModel>? userRoles { get; set; }
        public DbSet<PageSettingModel>? pageSetting { get; set; }
        public DbSet<UserStoreModel>? userStore { get; set; }
        public DbSet<ParameterModel>? parameter { get; set; }
        public DbSet<UserThemesModel>? userThemes { get; set; }
        public DbSet<JobRolesModel>? jobRoles { get; set; }
        public DbSet<DepartmentModel>? department { get; set; }
        public DbSet<ModuleModel>? module { get; set; }
    }
}
