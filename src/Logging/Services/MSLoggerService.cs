/*
 * Writes application log rows and login records to SQL Server through stored procedures. Logging
 * reuses one command and one connection held in static fields, so every instance in the process
 * shares them. The connection string used is that of whichever instance first reads Command. Each
 * Logging call locks the command, fills its parameters, opens the connection if it is closed, and
 * executes. A shared count of unfinished calls then decides whether the connection is closed or
 * kept open. Login instead builds, opens and closes its own connection on each call, using
 * Configs.FrameConfig.
 */
using FrameSDK.Services;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace FrameSDK.Logging.Services
{
    public class MSLoggerService : ILoggerService
    {
        private readonly string _appName;
        /// <summary>
        /// Read only when the shared connection is first built. Login ignores it and uses the
        /// configured log connection string instead.
        /// </summary>
        private readonly string _connStr;

        public MSLoggerService(string appName, string connectionString)
        {
            _appName = appName;
            _connStr = connectionString;
        }


        private static SqlConnection _Connection;
        private SqlConnection Connection => _Connection ??= new SqlConnection(_connStr);

        private static SqlCommand _Command;
        private static readonly object _InitLock = new object();
        private SqlCommand Command
        {
            get
            {
                // The lock makes the first callers build one command between them, not one each.
                lock (_InitLock)
                {
                    if (_Command == null)
                    {
                        // Parameter names, types and sizes are fixed here once. Logging only
                        // replaces values, so its lookups must use these exact names.
                        _Command = new SqlCommand("[dbo].[add_log]", Connection)
                        {
                            CommandType = CommandType.StoredProcedure
                        };
                        DBNull dbNull = DBNull.Value;
                        _Command.Parameters.Add("@app", SqlDbType.NVarChar, 50).Value = _appName;
                        _Command.Parameters.Add("@controller", SqlDbType.NVarChar, 50).Value = dbNull;
                        _Command.Parameters.Add("@action", SqlDbType.NVarChar, 50).Value = dbNull;
                        _Command.Parameters.Add("@uno", SqlDbType.NVarChar, 20).Value = dbNull;
                        _Command.Parameters.Add("@uname", SqlDbType.NVarChar, 50).Value = dbNull;
                        _Command.Parameters.Add("@level", SqlDbType.Int).Value = dbNull;
                        _Command.Parameters.Add("@stack", SqlDbType.NText).Value = dbNull;
                        _Command.Parameters.Add("@trace", SqlDbType.NText).Value = dbNull;
                        _Command.Parameters.Add("@info", SqlDbType.NText).Value = dbNull;
                        _Command.Parameters.Add("@msg", SqlDbType.NText).Value = dbNull;
                        _Command.Parameters.Add("@exMsg", SqlDbType.NText).Value = dbNull;
                    }
                }
                return _Command;
            }
        }

        /// <summary>
        /// Counts the Logging calls, across all instances, that have started but not finished. The
        /// connection is closed only when this count returns to zero.
        /// </summary>
        private static int _ThreadCount = 0;
        public int Logging(LogLevel level, string userNo, string userName, string controller, string action, string stack,
            string trace, string exceptionMsg, string exceptionInfo, string message)
        {
            // The call is counted before it waits on the lock. While call A runs and call B waits,
            // the count is 2; when A finishes it drops to 1, so the connection stays open for B.
            System.Threading.Interlocked.Increment(ref _ThreadCount);


            SqlCommand command = Command;
            // Every call writes into the same parameter objects, so the lock stops one call's
            // values from being sent with another's.
            lock (command)
            {
                object dbNull = DBNull.Value;
                command.Parameters["@app"].Value = _appName;
                command.Parameters["@controller"].Value = controller ?? dbNull;
                command.Parameters["@action"].Value = action ?? dbNull;
                command.Parameters["@uno"].Value = userNo ?? dbNull;
                command.Parameters["@uname"].Value = userName ?? dbNull;
                // The enum is sent as its integer value; for example, LogLevel.Error becomes 4.
                command.Parameters["@level"].Value = (int)level;
                command.Parameters["@stack"].Value = stack ?? dbNull;
                command.Parameters["@trace"].Value = trace ?? dbNull;
                command.Parameters["@info"].Value = exceptionInfo ?? dbNull;
                command.Parameters["@msg"].Value = message ?? dbNull;
                command.Parameters["@exMsg"].Value = exceptionMsg ?? dbNull;

                try
                {

                    // The previous call may have closed the connection when the count reached
                    // zero.
                    if (command.Connection.State == ConnectionState.Closed)
                    {
                        command.Connection.Open();
                    }
                    command.ExecuteNonQuery();
                }
                finally
                {
                    // Runs even when the procedure throws, so a failed write still lowers the
                    // count before the exception reaches the caller.
                    System.Threading.Interlocked.Decrement(ref _ThreadCount);
                    if (_ThreadCount < 0)
                    {
                        _ThreadCount = 0;
                    }
                    // PulseAll is called while the lock on command is held, which Monitor
                    // requires.
                    if (_ThreadCount == 0 && command.Connection.State == ConnectionState.Open)
                    {
                        command.Connection.Close();
                    }
                    else
                    {
                        System.Threading.Monitor.PulseAll(command);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the row count from ExecuteNonQueryAsync. An exception thrown while executing is
        /// printed to the console and 0 is returned. A failure to open the connection is thrown to
        /// the caller, because Open sits outside the try.
        /// </summary>
        public async Task<int> Login(string userNo, string userName, int result, string ip, string proxy, string remark)
        {
            using var conn = new SqlConnection(Configs.FrameConfig.LogConnectionString);
            using var cmd = new SqlCommand("[add_login_log]", conn)
            {
                CommandType = CommandType.StoredProcedure,
            };
            object dbNull = DBNull.Value;

            cmd.Parameters.Add("@app", SqlDbType.NVarChar).Value = Configs.FrameConfig.AppName;
            cmd.Parameters.Add("@uno", SqlDbType.NVarChar).Value = userNo ?? dbNull;
            cmd.Parameters.Add("@uname", SqlDbType.NVarChar).Value = userName ?? dbNull;
            cmd.Parameters.Add("@ip", SqlDbType.NVarChar).Value = ip ?? dbNull;
            cmd.Parameters.Add("@proxy", SqlDbType.NVarChar).Value = proxy ?? dbNull;
            cmd.Parameters.Add("@result", SqlDbType.SmallInt).Value = result;
            cmd.Parameters.Add("@remark", SqlDbType.NVarChar).Value = remark ?? dbNull;

            conn.Open();
            try
            {
                return await cmd.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }

            return 0;
        }
    }
}
