/*
 * Entity Framework Core context with no entity sets of its own; its model building only defers to
 * the base.
 */
using Microsoft.EntityFrameworkCore;

namespace FrameSDK.Contexts
{
    public class BaseContext(DbContextOptions<BaseContext> options) : DbContext(options)
    {
        #region Funcs
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
        }
        #endregion
    }
}
