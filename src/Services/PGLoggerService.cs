/*
 * Writes log rows by calling the add_log procedure through one command and one connection held in
 * static fields. Every instance shares them, and they are built from whichever instance first
 * reads Command. Logging serialises callers by locking on that command, refills all its
 * parameters, runs it, and closes the connection only when no other caller is counted as pending.
 * Login avoids that shared state and opens its own connection per call, and errors from running
 * either statement are printed to the console rather than thrown.
 */
using FrameSDK.Configs;
using Microsoft.Extensions.Logging;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace FrameSDK.Services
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
        /// Static and created lazily with the connection string of the instance that first asks for
        /// it, so later instances reuse it even when their own _connStr differs; only Command reads
        /// it, inside _InitLock.
        /// </summary>
        private static NpgsqlConnection _Connection;
        private NpgsqlConnection Connection
        {
            get
            {
                if (_Connection == null)
                {
                    _Connection = new NpgsqlConnection(_connStr);
                }
                return _Connection;
            }
        }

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
                        // Parameters are created once with DBNull values, and each Logging call
                        // overwrites every one of them, app included, since the shared command may
                        // have been built by another instance.
                        var sqlText = "call public.add_log(@app, @controller, @action, @uno, @uname, @level, @stack, @trace, @info, @message, @exMessage);";
                        _Command = new NpgsqlCommand(sqlText, Connection);
                        var nullvalue = DBNull.Value;
                        _Command.Parameters.Add("app", NpgsqlDbType.Varchar, 50).Value = _appName;
                        _Command.Parameters.Add("controller", NpgsqlDbType.Varchar, 50).Value = nullvalue;
                        _Command.Parameters.Add("action", NpgsqlDbType.Varchar).Value = nullvalue;
                        _Command.Parameters.Add("uno", NpgsqlDbType.Varchar, 20).Value = nullvalue;
                        _Command.Parameters.Add("uname", NpgsqlDbType.Varchar, 50).Value = nullvalue;
                        _Command.Parameters.Add("level", NpgsqlDbType.Integer).Value = nullvalue;
                        _Command.Parameters.Add("stack", NpgsqlDbType.Text).Value = nullvalue;
                        _Command.Parameters.Add("trace", NpgsqlDbType.Text).Value = nullvalue;
                        _Command.Parameters.Add("info", NpgsqlDbType.Text).Value = nullvalue;
                        _Command.Parameters.Add("message", NpgsqlDbType.Varchar, 40000).Value = nullvalue;
                        _Command.Parameters.Add("exMessage", NpgsqlDbType.Varchar, 40000).Value = nullvalue;
                    }
                }
                return _Command;
            }
        }

        /// <summary>
        /// Counts Logging calls that have entered but not yet finished, across all instances; the
        /// finally block closes the connection only when it drops to zero.
        /// </summary>
        private static int _ThreadCount = 0;

        public int Logging(LogLevel level, string userNo, string userName, string controller, string action, string stack, string trace, string exceptionMsg, string exceptionInfo, string message)
        {
            // The increment happens before the lock is taken, so waiting callers are counted and
            // keep the connection open. It is atomic, as callers count at the same time.
            Interlocked.Increment(ref _ThreadCount);
            // Locking on the shared command lets only one caller set parameters and execute at a
            // time, so values from two calls never mix.
            lock (Command)
            {
                var nullValue = DBNull.Value;
                Command.Parameters["app"].Value = _appName;
                Command.Parameters["controller"].Value = (object)controller ?? nullValue;
                Command.Parameters["action"].Value = (object)action ?? nullValue;
                Command.Parameters["uno"].Value = (object)userNo ?? nullValue;
                Command.Parameters["uname"].Value = (object)userName ?? nullValue;
                // The level is stored as its enum integer, so LogLevel.Warning becomes 3 and
                // LogLevel.Error becomes 4.
                Command.Parameters["level"].Value = (int)level;
                Command.Parameters["stack"].Value = (object)stack ?? nullValue;
                Command.Parameters["trace"].Value = (object)trace ?? nullValue;
                Command.Parameters["info"].Value = (object)exceptionInfo ?? nullValue;
                Command.Parameters["message"].Value = (object)message ?? nullValue;
                Command.Parameters["exMessage"].Value = (object)exceptionMsg ?? nullValue;

                try
                {
                    // An earlier caller may have closed the connection, so it is reopened on
                    // demand; a failure to open lands in the catch like an execution failure.
                    if (Command.Connection.State == ConnectionState.Closed)
                    {
                        Command.Connection.Open();
                    }
                    Command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                finally
                {
                    Interlocked.Decrement(ref _ThreadCount);
                    if (_ThreadCount < 0) { _ThreadCount = 0; }
                    // Example: three callers arrive together and push the count to 3. The first
                    // two finish at 2 and 1 and leave the connection open, and the third reaches 0
                    // and closes it.
                    if (_ThreadCount == 0 && Command.Connection.State == ConnectionState.Open)
                    {
                        Command.Connection.Close();
                    }
                    else
                    {
                        Monitor.PulseAll(Command);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Uses FrameConfig.LogConnectionString and FrameConfig.AppName rather than this instance's
        /// fields, with a fresh connection and command that the using blocks dispose.
        /// </summary>
        public async Task<int> Login(string userNo, string userName, int result, string ip, string proxy, string remark)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(FrameConfig.LogConnectionString))
            {
                using (NpgsqlCommand command = new NpgsqlCommand("call public.add_login_log(@app, @uno, @uname, @ip, @proxy, @result, @remark);", conn))
                {
                    command.Parameters.Add("uno", NpgsqlDbType.Varchar).Value = ((object)userNo) ?? DBNull.Value;
                    command.Parameters.Add("uname", NpgsqlDbType.Varchar).Value = ((object)userName) ?? DBNull.Value;
                    command.Parameters.Add("app", NpgsqlDbType.Varchar).Value = FrameConfig.AppName;
                    command.Parameters.Add("result", NpgsqlDbType.Smallint).Value = result;
                    command.Parameters.Add("ip", NpgsqlDbType.Varchar).Value = ((object)ip) ?? DBNull.Value;
                    command.Parameters.Add("proxy", NpgsqlDbType.Varchar).Value = ((object)proxy) ?? DBNull.Value;
                    command.Parameters.Add("remark", NpgsqlDbType.Varchar).Value = ((object)remark) ?? DBNull.Value;
                    // Open sits outside the try, so a failure to connect propagates to the caller,
                    // while an error from the call itself is printed and 0 is returned.
                    conn.Open();
                    try
                    {
                        return await command.ExecuteNonQueryAsync();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open) { conn.Close(); }
                    }
                }
            }
            return 0;
        }
    }
}
