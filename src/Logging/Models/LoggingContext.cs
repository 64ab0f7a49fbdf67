/*
 * Entity Framework Core context for the logging database. Each LogModel subclass gets its own set
 * and, through its Table attribute, its own table. A further set holds login records. The caller
 * supplies the options.
 */
using Microsoft.EntityFrameworkCore;

namespace FrameSDK.Logging.Models
{
    public class LoggingContext : DbContext
    {

        public LoggingContext(DbContextOptions<LoggingContext> options) : base(options)
        {

        }


        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
        }
        #region DBSet
        public DbSet<ActionModel> action { get; set; }
        public DbSet<DebugModel> debug { get; set; }
        public DbSet<ErrorModel> error { get; set; }
        public DbSet<InfoModel> info { get; set; }
        public DbSet<TraceModel> trace { get; set; }
        public DbSet<WarningModel> warning { get; set; }
        /// <summary>
        /// This is the one set whose type does not derive from LogModel.
        /// </summary>
        public DbSet<LoginModel> login { get; set; }
        public DbSet<CriticalModel> critical { get; set; }
        #endregion
    }
}
