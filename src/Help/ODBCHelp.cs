using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.Common;
using System.Threading.Tasks;

namespace FrameSDK.Help
{
    /// <summary>
    /// Every member opens its own connection from the given string and disposes it before
    /// returning. No connection, command or reader outlives a call, except the DbCommand passed
    /// into one ExecuteScalarAsync overload. ODBC binds parameters by position, so callers must
    /// supply parameters in the same order as the markers in the command text.
    /// </summary>
    public static class ODBCHelp
    {
        #region 测试连接
        /// <summary>
        /// 测试连接
        /// </summary>
        /// <param name="connStr"></param>
        /// <returns></returns>
        public static Exception Test(string connStr)
        {
            // The connection is built before the try block. Anything thrown while constructing it
            // propagates to the caller instead of being returned as the result.
            using (OdbcConnection conn = new OdbcConnection(connStr))
            {
                try
                {
                    // The result is null when the open succeeds and the caught exception when it
                    // fails. Callers test for null rather than catching.
                    conn.Open();
                    return null;
                }
                catch (Exception e)
                {
                    return e;
                }
                finally
                {
                    // The connection is closed only if the open succeeded. The using block still
                    // disposes it in every case.
                    if (conn.State == ConnectionState.Open) conn.Close();
                }
            }
        }
        #endregion

        #region ExecuteNonQuery
        /// <summary>
        /// Execute a OdbcCommand that returns no resultset against the database specified in the connection string.
        /// 执行OdbcCommand（不返回数据集）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <returns>An int representing the number of rows affected by the command</returns>
        public static int ExecuteNonQuery(string connString, string commandText)
        {
            using (OdbcConnection conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Execute a OdbcCommand that returns no resultset against the database specified in the connection string using the provided parameters.
        /// 使用参数数组执行OdbcCommand（不返回数据集）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of OdbcParamters used to execute the command</param>
        /// <returns>An int representing the number of rows affected by the command</returns>
        public static int ExecuteNonQuery(string connString, string commandText, DbParameter[] commandParameters)
        {
            using (OdbcConnection conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                // AddRange with a null array throws before the connection is opened, so no
                // connection is used for that call.
                cmd.Parameters.AddRange(commandParameters);
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Execute a OdbcCommand that returns no resultset against the database specified in the connection string using the provided parameters.
        /// 使用参数数组执行OdbcCommand（不返回数据集）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of OdbcParamters used to execute the command</param>
        /// <param name="type">the CommandType (stored procedure, text, etc.)</param>
        /// <returns>An int representing the number of rows affected by the command</returns>
        public static int ExecuteNonQuery(string connString, string commandText, DbParameter[] commandParameters, CommandType type)
        {
            // This overload and the other CommandType overloads need the type set before
            // execution; for StoredProcedure, commandText is the procedure name.
            using (OdbcConnection conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                cmd.Parameters.AddRange(commandParameters);
                cmd.CommandType = type;
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Execute a OdbcCommand that returns no resultset against the database specified in the connection string using the provided parameter.
        /// 使用参数执行OdbcCommand（不返回数据集）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameter">OdbcParamter used to execute the command</param>
        /// <returns>An int representing the number of rows affected by the command</returns>
        public static int ExecuteNonQuery(string connString, string commandText, DbParameter commandParameter)
        {
            using (OdbcConnection conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                // The parameter collection holds OdbcParameter instances. A DbParameter from
                // another provider is rejected here, before the database is touched.
                cmd.Parameters.Add(commandParameter);
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Execute a OdbcCommand that returns no resultset against the database specified in the connection string.
        /// 异步执行OdbcCommand（不返回数据集）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <returns>An int representing the number of rows affected by the command</returns>
        public static async Task<int> ExecuteNonQueryAsync(string connString, string commandText)
        {
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                await conn.OpenAsync();
                return await cmd.ExecuteNonQueryAsync();
            }
        }
        /// <summary>
        /// Execute a OdbcCommand that returns no resultset against the database specified in the connection string using the provided parameters.
        /// 使用参数数组异步执行OdbcCommand（不返回数据集）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of OdbcParamters used to execute the command</param>
        /// <returns>An int representing the number of rows affected by the command</returns>
        public static async Task<int> ExecuteNonQueryAsync(string connString, string commandText, DbParameter[] commandParameters)
        {
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                cmd.Parameters.AddRange(commandParameters);
                await conn.OpenAsync();
                return await cmd.ExecuteNonQueryAsync();
            }
        }
        /// <summary>
        /// Execute a OdbcCommand that returns no resultset against the database specified in the connection string using the provided parameters.
        /// 使用参数数组异步执行OdbcCommand（不返回数据集）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of OdbcParamters used to execute the command</param>
        /// <param name="t">the CommandType (stored procedure, text, etc.)</param>
        /// <returns>An int representing the number of rows affected by the command</returns>
        public static async Task<int> ExecuteNonQueryAsync(string connString, string commandText, DbParameter[] commandParameters, CommandType t)
        {
            // Setting CommandType after OpenAsync is harmless. It only has to happen before
            // ExecuteNonQueryAsync is called.
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                cmd.Parameters.AddRange(commandParameters);
                await conn.OpenAsync();
                cmd.CommandType = t;
                return await cmd.ExecuteNonQueryAsync();
            }
        }
        /// <summary>
        /// Execute a OdbcCommand that returns no resultset against the database specified in the connection string using the provided parameters.
        /// 使用参数数组异步执行OdbcCommand（不返回数据集）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of OdbcParamters used to execute the command</param>
        /// <param name="t">the CommandType (stored procedure, text, etc.)</param>
        /// <param name="timeout">the timeout value for the OdbcCommand, timeout count in seconds</param>
        /// <returns>An int representing the number of rows affected by the command</returns>
        public static async Task<int> ExecuteNonQueryAsync(string connString, string commandText, DbParameter[] commandParameters, CommandType t, int timeout)
        {
            // The timeout here is applied as given, with no positivity check, unlike the
            // ExecuteScalarAsync overloads.
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                cmd.Parameters.AddRange(commandParameters);
                await conn.OpenAsync();
                cmd.CommandType = t;
                // CommandTimeout is in seconds. A negative value is rejected by the command, and
                // zero means no limit.
                cmd.CommandTimeout = timeout;
                return await cmd.ExecuteNonQueryAsync();
            }
        }
        /// <summary>
        /// Execute a OdbcCommand that returns no resultset against the database specified in the connection string using the provided parameter.
        /// 使用参数异步执行OdbcCommand（不返回数据集）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameter">OdbcParamter used to execute the command</param>
        /// <returns>An int representing the number of rows affected by the command</returns>
        public static async Task<int> ExecuteNonQueryAsync(string connString, string commandText, DbParameter commandParameter)
        {
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                cmd.Parameters.Add(commandParameter);
                await conn.OpenAsync();
                return await cmd.ExecuteNonQueryAsync();
            }
        }
        #endregion

        #region ExecuteScalar
        /// <summary>
        /// Execute a OdbcCommand that returns the first column of the first record against the database specified in the connection string.
        /// 执行OdbcCommand（返回查询到的第一行第一列）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <returns>An object that should be converted to the expected type using Convert.To{Type}</returns>
        public static object ExecuteScalar(string connString, string commandText)
        {
            using (OdbcConnection connection = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, connection))
            {
                connection.Open();
                // With no rows the result is null. A database NULL in the first cell comes back as
                // DBNull.Value, so callers must check both before converting.
                return cmd.ExecuteScalar();
            }
        }
        /// <summary>
        /// Execute a OdbcCommand that returns the first column of the first record against the database specified in the connection string 
        /// using the provided parameters.
        /// 使用参数数组执行OdbcCommand（返回查询到的第一行第一列）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of OdbcParamters used to execute the command</param>
        /// <returns>An object that should be converted to the expected type using Convert.To{Type}</returns>
        public static object ExecuteScalar(string connString, string commandText, DbParameter[] commandParameters)
        {
            using (OdbcConnection connection = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, connection))
            {
                cmd.Parameters.AddRange(commandParameters);
                connection.Open();
                return cmd.ExecuteScalar();
            }
        }
        /// <summary>
        /// Execute a OdbcCommand that returns the first column of the first record against the database specified in the connection string 
        /// using the provided parameter.
        /// 使用参数执行OdbcCommand（返回查询到的第一行第一列）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">OdbcParamter used to execute the command</param>
        /// <returns>An object that should be converted to the expected type using Convert.To{Type}</returns>
        public static object ExecuteScalar(string connString, string commandText, DbParameter commandParameters)
        {
            using (OdbcConnection connection = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, connection))
            {
                cmd.Parameters.Add(commandParameters);
                connection.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 执行查询，返回查询到的第一行第一列
        /// </summary>
        public static async Task<object> ExecuteScalarAsync(string connString, string commandText)
        {
            // Passing -1 means the command keeps its default timeout, because the target overload
            // only assigns values above zero.
            return await ExecuteScalarAsync(connString, commandText, -1);
        }
        /// <summary>
        /// 执行查询，返回查询到的第一行第一列
        /// </summary>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="timeout">the timeout value for the OdbcCommand, timeout count in seconds</param>
        public static async Task<object> ExecuteScalarAsync(string connString, string commandText, int timeout)
        {
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                // Only a positive timeout overrides the default. For example, 30 waits 30 seconds,
                // while 0 or -1 leaves the default untouched, so 0 cannot be used here to request
                // an unlimited wait.
                if (timeout > 0)
                    cmd.CommandTimeout = timeout;

                await conn.OpenAsync();
                return await cmd.ExecuteScalarAsync();
            }
        }

        /// <summary>
        /// 执行查询，返回查询到的第一行第一列
        /// </summary>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of OdbcParamters used to execute the command</param>
        public static async Task<object> ExecuteScalarAsync(string connString, string commandText, DbParameter[] commandParameters)
        {
            // The -1 goes through the same positivity check, so the default command timeout
            // applies.
            return await ExecuteScalarAsync(connString, commandText, commandParameters, -1);
        }

        /// <summary>
        /// 执行查询，返回查询到的第一行第一列
        /// </summary>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of OdbcParamters used to execute the command</param>
        /// <param name="timeout">the timeout value for the OdbcCommand, timeout count in seconds</param>
        public static async Task<object> ExecuteScalarAsync(string connString, string commandText, DbParameter[] commandParameters, int timeout)
        {
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                // The timeout is applied before parameters and opening. The order matters only in
                // that it must precede ExecuteScalarAsync.
                if (timeout > 0)
                    cmd.CommandTimeout = timeout;

                cmd.Parameters.AddRange(commandParameters);
                await conn.OpenAsync();
                return await cmd.ExecuteScalarAsync();
            }
        }

        /// <summary>
        /// 执行查询，返回查询到的第一行第一列
        /// </summary>
        /// <param name="connString">链接字符串</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">OdbcParamter used to execute the command</param>
        public static async Task<object> ExecuteScalarAsync(string connString, string commandText, DbParameter commandParameters)
        {
            // The -1 again leaves the default command timeout in place.
            return await ExecuteScalarAsync(connString, commandText, commandParameters, -1);
        }
        /// <summary>  
        /// 执行查询，返回查询到的第一行第一列
        /// </summary>
        /// <param name="connString">链接字符串</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">OdbcParamter used to execute the command</param>
        /// <param name="timeout">the timeout value for the OdbcCommand, timeout count in seconds</param>
        public static async Task<object> ExecuteScalarAsync(string connString, string commandText, DbParameter commandParameters, int timeout)
        {
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                if (timeout > 0)
                    cmd.CommandTimeout = timeout;

                cmd.Parameters.Add(commandParameters);
                await conn.OpenAsync();
                return await cmd.ExecuteScalarAsync();
            }
        }


        /// <summary>
        /// Execute a DbCommand that returns the first column of the first record against the database specified in the connection string.
        /// </summary>
        public static async Task<object> ExecuteScalarAsync(string connString, DbCommand cmd)
        {
            // The caller keeps ownership of cmd and must dispose it. Only the connection is
            // disposed here, so afterwards cmd.Connection points to a closed, disposed connection
            // and must be reassigned before reuse.
            using (OdbcConnection conn = new OdbcConnection(connString))
            {
                await conn.OpenAsync();
                // The connection is attached after it is opened and just before execution. Any
                // connection previously set on cmd is replaced, not closed.
                cmd.Connection = conn;
                // cmd must be an OdbcCommand, because the connection assigned to it is an
                // OdbcConnection.
                return await cmd.ExecuteScalarAsync();
            }
        }
        #endregion

        #region ExecuteReader
        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string.
        /// 执行OdbcCommand（返回最后读取的一行经Reader转换后的结果）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="Reader">Converts the current row</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <returns>The value produced by Reader for the last row read, or the default value when no row was read</returns>
        public static T ExecuteReader<T>(string connString, Func<DbDataReader, T> Reader, string commandText)
        {
            // Starts at default(T), so zero rows yields null for reference types and 0 or false
            // for value types.
            T obj = default(T);
            using (OdbcConnection conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                conn.Open();
                using (OdbcDataReader sr = cmd.ExecuteReader())
                {
                    // Reader runs once per row, but each call overwrites the result. With three
                    // rows, the value from the third row is returned and the first two are
                    // discarded. Any side effects of Reader still happen for every row.
                    while (sr.Read())
                    {
                        // Reader must read what it needs now and must not keep sr. The reader is
                        // closed once the loop ends.
                        obj = Reader(sr);
                    }
                }
            }
            return obj;
        }
        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string using the provided parameters.
        /// 使用参数数组执行OdbcCommand（返回最后读取的一行经Reader转换后的结果）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="Reader">Converts the current row</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of OdbcParamters used to execute the command</param>
        /// <returns>The value produced by Reader for the last row read, or the default value when no row was read</returns>
        public static T ExecuteReader<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            // Same last-row rule as the overload without parameters: zero rows gives default(T).
            T obj = default(T);
            using (OdbcConnection conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                cmd.Parameters.AddRange(commandParameters);
                conn.Open();
                using (OdbcDataReader sr = cmd.ExecuteReader())
                {
                    while (sr.Read())
                    {
                        obj = Reader(sr);
                    }
                }
            }
            return obj;
        }
        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string using the provided parameter.
        /// 使用参数执行OdbcCommand（返回最后读取的一行经Reader转换后的结果）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="Reader">Converts the current row</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">OdbcParamter used to execute the command</param>
        /// <returns>The value produced by Reader for the last row read, or the default value when no row was read</returns>
        public static T ExecuteReader<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            // Same last-row rule: only the final row's converted value survives.
            T obj = default(T);
            using (OdbcConnection conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                cmd.Parameters.Add(commandParameters);
                conn.Open();
                using (OdbcDataReader sr = cmd.ExecuteReader())
                {
                    while (sr.Read())
                    {
                        obj = Reader(sr);
                    }
                }
            }
            return obj;
        }

        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string.
        /// </summary>
        /// <param name="connString">链接字符串</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText)
        {
            // PreAction runs exactly once, before any row is read, even when the result has no
            // rows. The reader is positioned before the first row, so only schema-level calls such
            // as GetOrdinal or FieldCount are meaningful there.
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                await conn.OpenAsync();
                using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                {
                    // Calling Read on sr inside PreAction would advance the reader, and the loop
                    // below would then skip that row.
                    PreAction(sr);
                    // Rows are streamed while the connection stays open, so slow work in Reader
                    // keeps the connection and reader held for the whole loop.
                    while (await sr.ReadAsync())
                    {
                        Reader(sr);
                    }
                }
            }
        }
        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string using the provided parameters.
        /// </summary>
        /// <param name="connString">链接字符串</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of OdbcParamters used to execute the command</param>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText, DbParameter[] commandParameters)
        {
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                cmd.Parameters.AddRange(commandParameters);
                await conn.OpenAsync();
                using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                {
                    // Same contract as above: PreAction runs once before the loop, including for
                    // empty results.
                    PreAction(sr);
                    while (await sr.ReadAsync())
                    {
                        Reader(sr);
                    }
                }
            }
        }
        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string using the provided parameter.
        /// </summary>
        /// <param name="connString">链接字符串</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">OdbcParamter used to execute the command</param>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText, DbParameter commandParameters)
        {
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                cmd.Parameters.Add(commandParameters);
                await conn.OpenAsync();
                using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                {
                    // PreAction runs once even when no rows come back, so it must not assume a
                    // current row.
                    PreAction(sr);
                    while (await sr.ReadAsync())
                    {
                        Reader(sr);
                    }
                }
            }
        }

        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string.
        /// </summary>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> Reader, string commandText)
        {
            // Reader returns nothing, so results must be collected through state captured by the
            // delegate.
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                await conn.OpenAsync();
                using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                {
                    while (await sr.ReadAsync())
                    {
                        // A throw from Reader ends the loop and still disposes the reader, command
                        // and connection.
                        Reader(sr);
                    }
                }
            }
        }
        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string using the provided parameters.
        /// </summary>
        /// <param name="connString">链接字符串</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of OdbcParamters used to execute the command</param>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> Reader, string commandText, DbParameter[] commandParameters)
        {
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                cmd.Parameters.AddRange(commandParameters);
                await conn.OpenAsync();
                using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                {
                    while (await sr.ReadAsync())
                    {
                        Reader(sr);
                    }
                }
            }
        }
        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string using the provided parameter.
        /// </summary>
        /// <param name="connString">链接字符串</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">OdbcParamter used to execute the command</param>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> Reader, string commandText, DbParameter commandParameters)
        {
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                cmd.Parameters.Add(commandParameters);
                await conn.OpenAsync();
                using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                {
                    while (await sr.ReadAsync())
                    {
                        Reader(sr);
                    }
                }
            }
        }

        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string.
        /// 异步执行DataReader，返回Entity
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        public static async Task<T> ExecuteReaderAsync<T>(string connString, Func<DbDataReader, T> Reader, string commandText)
        {
            // Zero rows leave entity at default(T), which is null for reference types.
            T entity = default(T);
            using (var conn = new OdbcConnection(connString))
            using (var cmd = new OdbcCommand(commandText, conn))
            {
                await conn.OpenAsync();
                using (var sr = await cmd.ExecuteReaderAsync())
                {
                    while (await sr.ReadAsync())
                    {
                        // Each row overwrites entity, so with several rows only the last one's
                        // result is returned.
                        entity = Reader(sr);
                    }
                }
            }

            return entity;
        }
        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string using the provided parameters.
        /// 异步执行DataReader，返回Entity
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of OdbcParamters used to execute the command</param>
        public static async Task<T> ExecuteReaderAsync<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            // Same last-row rule as the other ExecuteReaderAsync<T> overloads.
            T entity = default(T);
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                cmd.Parameters.AddRange(commandParameters);
                await conn.OpenAsync();
                using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                {
                    while (await sr.ReadAsync())
                    {
                        entity = Reader(sr);
                    }
                }
            }

            return entity;
        }
        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string using the provided parameter.
        /// 异步执行DataReader，返回Entity
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">OdbcParamter used to execute the command</param>
        public static async Task<T> ExecuteReaderAsync<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            // Same last-row rule: earlier rows are converted but discarded.
            T entity = default(T);
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                cmd.Parameters.Add(commandParameters);
                await conn.OpenAsync();
                using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                {
                    while (await sr.ReadAsync())
                    {
                        entity = Reader(sr);
                    }
                }
            }

            return entity;
        }

        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string.
        /// 执行OdbcCommand（返回所有行经Reader转换后的列表）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="Reader">Converts the current row</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <returns>A list holding one converted item per row</returns>
        public static List<T> ExecuteReaderList<T>(string connString, Func<DbDataReader, T> Reader, string commandText)
        {
            // An empty result returns an empty list, never null.
            List<T> li = new List<T>();
            using (OdbcConnection conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                conn.Open();
                using (OdbcDataReader sr = cmd.ExecuteReader())
                {
                    while (sr.Read())
                    {
                        // One item per row, in the order the reader returns them. Reader may
                        // return null items; they are added as is.
                        li.Add(Reader(sr));
                    }
                }
            }
            return li;
        }
        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string using the provided parameters.
        /// 使用参数数组执行OdbcCommand（返回所有行经Reader转换后的列表）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="Reader">Converts the current row</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of OdbcParamters used to execute the command</param>
        /// <returns>A list holding one converted item per row</returns>
        public static List<T> ExecuteReaderList<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            // An empty result still yields an empty list.
            List<T> li = new List<T>();
            using (OdbcConnection conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                cmd.Parameters.AddRange(commandParameters);
                conn.Open();
                using (OdbcDataReader sr = cmd.ExecuteReader())
                {
                    while (sr.Read())
                    {
                        li.Add(Reader(sr));
                    }
                }
            }
            return li;
        }
        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string using the provided parameter.
        /// 使用参数执行OdbcCommand（返回所有行经Reader转换后的列表）
        /// </summary>
        /// <param name="connString">A valid connection string for a OdbcConnection</param>
        /// <param name="Reader">Converts the current row</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">OdbcParamter used to execute the command</param>
        /// <returns>A list holding one converted item per row</returns>
        public static List<T> ExecuteReaderList<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            // An empty result still yields an empty list.
            List<T> li = new List<T>();
            using (OdbcConnection conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                cmd.Parameters.Add(commandParameters);
                conn.Open();
                using (OdbcDataReader sr = cmd.ExecuteReader())
                {
                    while (sr.Read())
                    {
                        li.Add(Reader(sr));
                    }
                }
            }
            return li;
        }

        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string.
        /// 异步执行Reader，返回List
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        public static async Task<List<T>> ExecuteReaderListAsync<T>(string connString, Func<DbDataReader, T> Reader, string commandText)
        {
            // Always returns a list, empty when no rows match.
            List<T> list = new List<T>();
            using (var conn = new OdbcConnection(connString))
            using (var cmd = new OdbcCommand(commandText, conn))
            {
                await conn.OpenAsync();
                using (var sr = await cmd.ExecuteReaderAsync())
                {
                    while (await sr.ReadAsync())
                    {
                        // The whole result is buffered in memory before returning, so list size
                        // grows with the row count.
                        list.Add(Reader(sr));
                    }
                }
            }

            return list;
        }
        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string using the provided parameters.
        /// 异步执行Reader，返回List
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of OdbcParamters used to execute the command</param>
        public static async Task<List<T>> ExecuteReaderListAsync<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            // Always returns a list, empty when no rows match.
            List<T> list = new List<T>();
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                cmd.Parameters.AddRange(commandParameters);
                await conn.OpenAsync();
                using (var sr = await cmd.ExecuteReaderAsync())
                {
                    while (await sr.ReadAsync())
                    {
                        list.Add(Reader(sr));
                    }
                }
            }

            return list;
        }
        /// <summary>
        /// Execute a OdbcCommand that returns a resultset against the database specified in the connection string using the provided parameter.
        /// 异步执行Reader，返回List
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">OdbcParamter used to execute the command</param>
        public static async Task<List<T>> ExecuteReaderListAsync<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            // Always returns a list, empty when no rows match.
            List<T> list = new List<T>();
            using (var conn = new OdbcConnection(connString))
            using (OdbcCommand cmd = new OdbcCommand(commandText, conn))
            {
                cmd.Parameters.Add(commandParameters);
                await conn.OpenAsync();
                using (var sr = await cmd.ExecuteReaderAsync())
                {
                    while (await sr.ReadAsync())
                    {
                        list.Add(Reader(sr));
                    }
                }
            }

            return list;
        }
        #endregion
    }
}
