/*
 * Writes application log rows and login records to PostgreSQL by running CALL statements. Logging
 * uses one command and one connection held in static fields of this class, so all its instances
 * share them. The connection string used is that of the first instance to read Command. Each call
 * locks the command while it sets values and executes. A count of unfinished calls decides whether
 * the connection is closed afterward or left open for the next caller. Login opens and closes a
 * fresh connection on each call, using Configs.FrameConfig.
 */
using FrameSDK.Services;
using Npgsql;
using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace FrameSDK.Logging.Services
{
    public class PGLoggerService : ILoggerService
    {
        private readonly string _appName;
        private readonly string _connStr;

        public PGLoggerService(string appName, string connectionString)
        {
            _appName = appName;
            _connStr = connectionString;
        }

        /// <summary>
        /// Counts the Logging calls of this class that have started but not finished, across all
        /// instances. Static fields belong to their declaring class, so this count is kept apart
        /// from any other service's count.
        /// </summary>
        private static int _ThreadCount = 0;
        private static NpgsqlConnection _Connection;
        private NpgsqlConnection Connection => _Connection ??= new NpgsqlConnection(_connStr);

        private static NpgsqlCommand _Command;
        private static readonly object _InitLock = new object();
        private NpgsqlCommand Command
        {
            get
            {
                // The lock makes the first callers build one command between them, not one each.
                lock (_InitLock)
                {
                    if (_Command == null)
                    {
                        // The @-placeholders in the statement bind to parameters by name, so the
                        // parameters below are added without the @ sign.
                        _Command = new NpgsqlCommand("call public.add_log(@app, @controller, @action, @uno, @uname, @level, @stack, @trace, @info, @message, @exMessage);", Connection);
                        DBNull dbNull = DBNull.Value;
                        _Command.Parameters.Add("app", NpgsqlTypes.NpgsqlDbType.Varchar, 50).Value = _appName;
                        _Command.Parameters.Add("controller", NpgsqlTypes.NpgsqlDbType.Varchar, 50).Value = dbNull;
                        _Command.Parameters.Add("action", NpgsqlTypes.NpgsqlDbType.Varchar).Value = dbNull;
                        _Command.Parameters.Add("uno", NpgsqlTypes.NpgsqlDbType.Varchar, 20).Value = dbNull;
                        _Command.Parameters.Add("uname", NpgsqlTypes.NpgsqlDbType.Varchar, 50).Value = dbNull;
                        _Command.Parameters.Add("level", NpgsqlTypes.NpgsqlDbType.Integer).Value = dbNull;
                        // stack, trace and info are typed Jsonb, so the strings passed for them go
                        // to the database as JSON.
                        _Command.Parameters.Add("stack", NpgsqlTypes.NpgsqlDbType.Jsonb).Value = dbNull;
                        _Command.Parameters.Add("trace", NpgsqlTypes.NpgsqlDbType.Jsonb).Value = dbNull;
                        _Command.Parameters.Add("info", NpgsqlTypes.NpgsqlDbType.Jsonb).Value = dbNull;
                        _Command.Parameters.Add("message", NpgsqlTypes.NpgsqlDbType.Varchar, 40000).Value = dbNull;
                        _Command.Parameters.Add("exMessage", NpgsqlTypes.NpgsqlDbType.Varchar, 40000).Value = dbNull;
                    }
                }
                return _Command;
            }
        }

        public int Logging(LogLevel level, string userNo, string userName, string controller, string action, string stack, 
            string trace, string exceptionMsg, string exceptionInfo, string message)
        {
            // The call is counted before it waits on the lock. With one call running and one
            // waiting the count is 2, so the first to finish leaves it at 1 and does not close the
            // connection.
            System.Threading.Interlocked.Increment(ref _ThreadCount);


            var command = Command;
            // Every call reuses the same parameter objects, so only one call at a time may set
            // them and execute.
            lock (command)
            {
                object dbNull = DBNull.Value;
                command.Parameters["app"].Value = _appName;
                command.Parameters["controller"].Value = controller ?? dbNull;
                command.Parameters["action"].Value = action ?? dbNull;
                command.Parameters["uno"].Value = userNo ?? dbNull;
                command.Parameters["uname"].Value = userName ?? dbNull;
                // The LogLevel value is sent as its integer; for example, LogLevel.Warning becomes
                // 3.
                command.Parameters["level"].Value = (int)level;
                command.Parameters["stack"].Value = stack ?? dbNull;
                command.Parameters["trace"].Value = trace ?? dbNull;
                command.Parameters["info"].Value = exceptionInfo ?? dbNull;
                command.Parameters["message"].Value = message ?? dbNull;
                command.Parameters["exMessage"].Value = exceptionMsg ?? dbNull;

                try
                {

                    // The connection may have been closed by an earlier call that brought the
                    // count to zero.
                    if (command.Connection.State == ConnectionState.Closed)
                    {
                        command.Connection.Open();
                    }
                    command.ExecuteNonQuery();
                }
                finally
                {
                    // The finally block runs even if the CALL throws, so the count still drops and
                    // the exception then propagates to the caller.
                    System.Threading.Interlocked.Decrement(ref _ThreadCount);
                    if (_ThreadCount < 0)
                    {
                        _ThreadCount = 0;
                    }
                    // The connection is closed only when no other call is in progress. Otherwise
                    // PulseAll runs while the lock on the command is still held, as Monitor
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
        /// Returns the row count from ExecuteNonQueryAsync. An execution error is printed to the
        /// console and 0 is returned. Open is outside the try, so a connection failure is thrown to
        /// the caller.
        /// </summary>
        public async Task<int> Login(string userNo, string userName, int result, string ip, string proxy, string remark) 
        {
            using var conn = new NpgsqlConnection(Configs.FrameConfig.LogConnectionString);
            using var cmd = new NpgsqlCommand("call public.add_login_log(@app, @uno, @uname, @ip, @proxy, @result, @remark);", conn);

            // These are added in a different order from the placeholders; binding is by name, so
            // the order makes no difference.
            cmd.Parameters.Add("uno", NpgsqlTypes.NpgsqlDbType.Varchar).Value = (object)userNo ?? DBNull.Value;
            cmd.Parameters.Add("uname", NpgsqlTypes.NpgsqlDbType.Varchar).Value = (object)userName ?? DBNull.Value;
            cmd.Parameters.Add("app", NpgsqlTypes.NpgsqlDbType.Varchar).Value = Configs.FrameConfig.AppName;
            // The int result is sent through a Smallint parameter.
            cmd.Parameters.Add("result", NpgsqlTypes.NpgsqlDbType.Smallint).Value = result;
            cmd.Parameters.Add("ip", NpgsqlTypes.NpgsqlDbType.Varchar).Value = (object)ip ?? DBNull.Value;
            cmd.Parameters.Add("proxy", NpgsqlTypes.NpgsqlDbType.Varchar).Value = (object)proxy ?? DBNull.Value;
            cmd.Parameters.Add("remark", NpgsqlTypes.NpgsqlDbType.Varchar).Value = (object)remark ?? DBNull.Value;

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
