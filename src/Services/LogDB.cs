/*
 * Log-database variants of PGDBService and MSDBService that add the ILogDBService interface and
 * pass the connection string to their base.
 */
namespace FrameSDK.Services
{
    public class LogPGDBService : PGDBService, ILogDBService, IDBService
    {
        public LogPGDBService(string connectionString) : base(connectionString)
        {
        }
    }

    public class LogMSDBService : MSDBService, ILogDBService, IDBService
    {
        public LogMSDBService(string connectionString) : base(connectionString)
        {
        }
    }
}
