/*
 * Records application log entries and login attempts in SQL Server through stored procedures.
 * Logging reuses one static command and connection shared by every instance. The command is built
 * once under a lock, and each call then takes the command's monitor, overwrites all eleven
 * parameters, opens the connection if it is closed and runs add_log. A count of in-flight calls,
 * raised before the lock is taken, decides whether a finishing call closes the connection. Login
 * instead opens its own connection on each call from FrameConfig settings and runs add_login_log
 * asynchronously.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using FrameSDK.Configs;

namespace FrameSDK.Services
{
    public class MSLoggerService : ILoggerService
    {
        private readonly string _appName;
        private readonly string _connStr;
        /// <summary>
        /// Static, so the first instance to build the command fixes the connection string that
        /// every later instance uses.
        /// </summary>
        private static SqlConnection _Connection = null;
        private static SqlCommand _Command = null;
        private static int _ThreadCount = 0;

        public MSLoggerService(string appName, string connectionString)
        {
            _appName = appName;
            _connStr = connectionString;
        }

        /// <summary>
        /// Created lazily without a lock of its own; in this class it is read only while the
        /// Command getter holds _InitLock.
        /// </summary>
        private SqlConnection Connection
        {
            get
            {
                if (_Connection == null)
                {
                    _Connection = new SqlConnection(_connStr);
                }

                return _Connection;
            }
        }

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
                        // Parameter types and sizes are set once here; Logging only changes their
                        // values afterwards.
                        _Command = new SqlCommand("[dbo].[add_log]", Connection);
                        _Command.CommandType = CommandType.StoredProcedure;
                        var dbNull = DBNull.Value;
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

        public int Logging(LogLevel level, string userNo, string userName, string controller, string action, string stack, string trace, string exceptionMsg, string exceptionInfo, string message)
        {
            // Counting before the lock means callers still waiting on it are included, so a
            // finishing call sees them and leaves the connection open.
            System.Threading.Interlocked.Increment(ref _ThreadCount);
            SqlCommand command = Command;
            lock (command)
            {
                object dbNull = DBNull.Value;
                // @app is reset on every call, so each instance logs under its own name even when
                // another instance built the command.
                command.Parameters["@app"].Value = _appName;
                command.Parameters["@controller"].Value = controller ?? dbNull;
                command.Parameters["@action"].Value = action ?? dbNull;
                command.Parameters["@uno"].Value = userNo ?? dbNull;
                command.Parameters["@uname"].Value = userName ?? dbNull;
                command.Parameters["@level"].Value = (int)level;
                command.Parameters["@stack"].Value = stack ?? dbNull;
                command.Parameters["@trace"].Value = trace ?? dbNull;
                command.Parameters["@info"].Value = exceptionInfo ?? dbNull;
                command.Parameters["@msg"].Value = message ?? dbNull;
                command.Parameters["@exMsg"].Value = exceptionMsg ?? dbNull;

                try
                {
                    // An earlier call may have closed the connection, so it is reopened as needed;
                    // errors from Open or ExecuteNonQuery propagate once the finally block has
                    // run.
                    if (command.Connection.State == ConnectionState.Closed)
                    {
                        command.Connection.Open();
                    }
                    command.ExecuteNonQuery();
                }
                finally
                {
                    System.Threading.Interlocked.Decrement(ref _ThreadCount);
                    if (_ThreadCount < 0) _ThreadCount = 0;

                    // Closes only when no other call is counted. For example, two concurrent calls
                    // raise the count to 2; the first to finish sees 1 and keeps the connection
                    // open, and the second sees 0 and closes it.
                    if (_ThreadCount == 0 && command.Connection.State == ConnectionState.Open)
                    {
                        command.Connection.Close();
                    }
                    else
                    {
                        // PulseAll is allowed here because the finally block still runs inside
                        // lock(command); it wakes any thread in Monitor.Wait on the command.
                        System.Threading.Monitor.PulseAll(command);
                    }
                }
            }
            // The result is 0 on every return path rather than the row count.
            return 0;
        }

        public async System.Threading.Tasks.Task<int> Login(string userNo, string userName, int result, string ip, string proxy, string remark)
        {
            // Uses FrameConfig.LogConnectionString and FrameConfig.AppName, not the instance's
            // _connStr and _appName.
            using (var conn = new SqlConnection(FrameConfig.LogConnectionString))
            {
                using (var cmd = new SqlCommand("[add_login_log]", conn) { CommandType = CommandType.StoredProcedure })
                {
                    object dbNull = DBNull.Value;
                    cmd.Parameters.Add("@app", SqlDbType.NVarChar).Value = FrameConfig.AppName;
                    cmd.Parameters.Add("@uno", SqlDbType.NVarChar).Value = userNo ?? dbNull;
                    cmd.Parameters.Add("@uname", SqlDbType.NVarChar).Value = userName ?? dbNull;
                    cmd.Parameters.Add("@ip", SqlDbType.NVarChar).Value = ip ?? dbNull;
                    cmd.Parameters.Add("@proxy", SqlDbType.NVarChar).Value = proxy ?? dbNull;
                    cmd.Parameters.Add("@result", SqlDbType.SmallInt).Value = result;
                    cmd.Parameters.Add("@remark", SqlDbType.NVarChar).Value = remark ?? dbNull;

                    // Open sits outside the try, so a connection failure throws to the caller
                    // instead of being written to the console.
                    conn.Open();
                    try
                    {
                        // On success the affected-row count is returned; a failure during
                        // execution is written to the console, and the method falls through to
                        // return 0.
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
                }
            }

            return 0;
        }

    }
}
