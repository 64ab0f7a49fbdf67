/*
 * Static helpers that run SQL Server commands through Microsoft.Data.SqlClient. Each call builds
 * its own SqlConnection and SqlCommand from a connection string and SQL text, opens the
 * connection, executes once, and disposes both before returning. The methods share no state, so
 * calls need no particular order. The overloads form families: a connectivity probe, non-query
 * execution returning a row count, scalar execution, reader execution that hands rows to caller
 * delegates, and reader execution that collects delegate results into a list. Within a family,
 * variants differ by taking no parameters, a parameter array or a single parameter, and by being
 * synchronous or task-based; some also set a command type or timeout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace FrameSDK.Help
{
    public static class MSDBHelp
    {

        /// <summary>
        /// Checks a connection string by opening a connection and closing it straight away. It
        /// returns null on success and the caught exception otherwise, so callers test the result
        /// for null instead of catching. The constructor sits inside the try, so a malformed
        /// connection string is reported the same way as an unreachable server.
        /// </summary>
        public static Exception Test(string connStr)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(connStr))
                {
                    con.Open();
                    // Returning from inside the using still disposes the connection, so a
                    // successful check leaves no open connection behind.
                    return null;
                }
            }
            catch(Exception exp)
            {
                // Every exception type is caught here, so this method reports failures only
                // through its return value and does not throw them. All other methods in this
                // class let exceptions propagate after their using blocks dispose the objects.
                return exp;
            }
           
        }

        /// <summary>
        /// Runs SQL that returns no rows. The result is the provider's count: rows affected for
        /// INSERT, UPDATE and DELETE, and -1 for other statements such as DDL.
        /// </summary>
        public static int ExecuteNonQuery(string connString, string commandText)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    conn.Open();
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The parameters are added with AddRange before the connection opens. A null array, or an
        /// element that is not a non-null SqlParameter, therefore throws before any connection is
        /// made.
        /// </summary>
        public static int ExecuteNonQuery(string connString, string commandText, DbParameter[] commandParameters)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.Parameters.AddRange(commandParameters);
                    conn.Open();
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Works like the array overload but also sets CommandType. With StoredProcedure,
        /// commandText is a procedure name and the parameters bind by name to that procedure's
        /// parameters.
        /// </summary>
        public static int ExecuteNonQuery(string connString, string commandText, DbParameter[] commandParameters, CommandType type)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.Parameters.AddRange(commandParameters);
                    // The command type only has to be set before execution. Setting it before
                    // Open, as here, or after OpenAsync, as in the task-based overloads, gives the
                    // same result.
                    cmd.CommandType = type;
                    conn.Open();
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        //是一个方法重载
        public static int ExecuteNonQuery(string connString, string commandText, DbParameter commandParameter)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    // Because the argument's static type is DbParameter, this call goes through
                    // the collection's object-typed Add, so the value must actually be a
                    // SqlParameter.
                    cmd.Parameters.Add(commandParameter);
                    conn.Open();
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Task-based form of the parameterless ExecuteNonQuery. Both the open and the execution
        /// are awaited, so the connection stays open until the count arrives and is disposed as the
        /// task completes.
        /// </summary>
        public static async Task<int> ExecuteNonQueryAsync(string connString, string commandText)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    await conn.OpenAsync();
                    return await cmd.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// Async counterpart of the array overload; AddRange runs before OpenAsync, so a bad
        /// parameter array fails without opening a connection.
        /// </summary>
        public static async Task<int> ExecuteNonQueryAsync(string connString
            , string commandText, DbParameter[] commandParameters)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.Parameters.AddRange(commandParameters);
                    await conn.OpenAsync();
                    return await cmd.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// Adds a command type to the async array overload. The type is assigned after OpenAsync,
        /// which is harmless because CommandType is read only when the command executes.
        /// </summary>
        public static async Task<int> ExecuteNonQueryAsync(string connString
            , string commandText, DbParameter[] commandParameters, CommandType t)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.Parameters.AddRange(commandParameters);
                    await conn.OpenAsync();
                    cmd.CommandType = t;
                    return await cmd.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// The timeout is in seconds and is assigned without a check. A value of 0 lets the command
        /// wait without limit, and a negative value makes the CommandTimeout setter throw after the
        /// connection has already opened. ExecuteScalarAsync handles the same argument differently
        /// and ignores values of 0 or less.
        /// </summary>
        public static async Task<int> ExecuteNonQueryAsync(string connString
            , string commandText, DbParameter[] commandParameters, CommandType t, int timeout)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.Parameters.AddRange(commandParameters);
                    await conn.OpenAsync();
                    cmd.CommandType = t;
                    cmd.CommandTimeout = timeout;
                    return await cmd.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// Async single-parameter form. As in the synchronous version, the DbParameter must be a
        /// SqlParameter instance.
        /// </summary>
        public static async Task<int> ExecuteNonQueryAsync(string connString
            , string commandText, DbParameter commandParameter)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.Parameters.Add(commandParameter);
                    await conn.OpenAsync();
                    return await cmd.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row of the first result set. The result is null
        /// when the query yields no rows and DBNull.Value when that cell holds SQL NULL, so callers
        /// check for both before casting. Further rows and columns are ignored.
        /// </summary>
        public static object ExecuteScalar(string connString, string commandText)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    conn.Open();
                    return cmd.ExecuteScalar();
                }
            }
        }
        /// <summary>
        /// Same scalar semantics, with the parameter array added before the connection opens.
        /// </summary>
        public static object ExecuteScalar(string connString
            , string commandText, DbParameter[] commandParameters)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.Parameters.AddRange(commandParameters);
                    conn.Open();
                    return cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Same scalar semantics, with one parameter added through the object-typed Add.
        /// </summary>
        public static object ExecuteScalar(string connString, string commandText, DbParameter commandParameters)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.Parameters.Add(commandParameters);
                    conn.Open();
                    return cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Passes -1 as the timeout. The overload below treats -1 as keeping the command's default,
        /// because it applies only positive values.
        /// </summary>
        public static async Task<object> ExecuteScalarAsync(string connString, string commandText)
        {
            return await ExecuteScalarAsync(connString, commandText, -1);
        }

        /// <summary>
        /// Async scalar with an optional timeout in seconds. The connection and command live only
        /// until the awaited value returns.
        /// </summary>
        public static async Task<object> ExecuteScalarAsync(string connString, string commandText
            , int timeout)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    // Only positive timeouts are copied to the command. A value of 0 or below,
                    // including the -1 sent by the shorter overloads, keeps SqlCommand's default
                    // of 30 seconds, so this path cannot ask for an unlimited wait. For example,
                    // 120 sets 120 seconds, while 0 keeps 30.
                    if (timeout > 0)
                    {
                        cmd.CommandTimeout = timeout;
                    }
                    await conn.OpenAsync();
                    return await cmd.ExecuteScalarAsync();
                }
            }
        }

        /// <summary>
        /// With params, callers may list parameters inline or pass an array. A call with no extra
        /// arguments still binds to the two-argument overload above, and a call with exactly one
        /// DbParameter binds to the single-parameter overload, because C# prefers normal-form
        /// matches over the expanded params form.
        /// </summary>
        public static async Task<object> ExecuteScalarAsync(string connString
            , string commandText, params DbParameter[] commandParameters)
        {
            // An array plus -1 resolves to the array-and-timeout overload below, so the default
            // timeout is kept.
            return await ExecuteScalarAsync(connString, commandText, commandParameters, -1);
        }

        /// <summary>
        /// Array form with a timeout. The timeout is set before the parameters are added, which
        /// does not matter, since both only have to be in place before execution.
        /// </summary>
        public static async Task<object> ExecuteScalarAsync(string connString
            , string commandText, DbParameter[] commandParameters, int timeout)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    if (timeout > 0)
                    {
                        cmd.CommandTimeout = timeout;
                    }
                    cmd.Parameters.AddRange(commandParameters);
                    await conn.OpenAsync();
                    return await cmd.ExecuteScalarAsync();
                }
            }
        }

        /// <summary>
        /// One DbParameter plus -1 resolves to the single-parameter timeout overload below, not the
        /// array one.
        /// </summary>
        public static async Task<object> ExecuteScalarAsync(string connString, string commandText
            , DbParameter commandParameters)
        {
            return await ExecuteScalarAsync(connString, commandText, commandParameters, -1);
        }

        /// <summary>
        /// Single-parameter scalar with a timeout. It follows the same positive-only timeout rule
        /// as the other ExecuteScalarAsync overloads.
        /// </summary>
        public static async Task<object> ExecuteScalarAsync(string connString
            , string commandText, DbParameter commandParameters, int timeout)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    if (timeout > 0)
                    {
                        cmd.CommandTimeout = timeout;
                    }
                    cmd.Parameters.Add(commandParameters);
                    await conn.OpenAsync();
                    return await cmd.ExecuteScalarAsync();
                }
            }
        }

        /// <summary>
        /// Runs a command the caller has built, using its own text, type, parameters and timeout as
        /// given. The connection is opened first and then attached to the command.
        /// </summary>
        public static async Task<object> ExecuteScalarAsync(string connString, DbCommand cmd)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                await conn.OpenAsync();
                // The command is not disposed here; the caller keeps ownership. After this method
                // returns, its Connection still refers to the connection that the using block has
                // closed. Calling this method again attaches a fresh one.
                cmd.Connection = conn;
                return await cmd.ExecuteScalarAsync();
            }
        }


        /// <summary>
        /// Calls Reader once per row but keeps only the last row's value, and returns default(T)
        /// when there are no rows. For example, three rows cause three calls and the third result
        /// is returned. This suits single-row queries, or a delegate that accumulates into state it
        /// captures.
        /// </summary>
        public static T ExecuteReader<T>(string connString, Func<DbDataReader, T> Reader, string commandText)
        {
            T t = default(T);
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    conn.Open();
                    // Only the first result set is read. Any later result sets from a batch are
                    // left unread when the reader is disposed.
                    using (var sr = cmd.ExecuteReader())
                    {
                        while (sr.Read())
                        {
                            // Reader receives the data reader already positioned on the current
                            // row. It reads columns directly; calling Read itself would advance
                            // past rows the loop then never sees.
                            t = Reader(sr);
                        }
                    }
                }
            }
            return t;
        }

        /// <summary>
        /// Same last-row-wins semantics, with the parameter array added before the connection
        /// opens.
        /// </summary>
        public static T ExecuteReader<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            T t = default(T);
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.Parameters.AddRange(commandParameters);
                    conn.Open();
                    using (var sr = cmd.ExecuteReader())
                    {
                        while (sr.Read())
                        {
                            t = Reader(sr);
                        }
                    }
                }
            }
            return t;
        }

        /// <summary>
        /// Same last-row-wins semantics, with one SqlParameter added.
        /// </summary>
        public static T ExecuteReader<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            T t = default(T);
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.Parameters.Add(commandParameters);
                    conn.Open();
                    using (var sr = cmd.ExecuteReader())
                    {
                        while (sr.Read())
                        {
                            t = Reader(sr);
                        }
                    }
                }
            }
            return t;
        }

        /// <summary>
        /// PreAction runs once, after the command executes and before the first ReadAsync, while
        /// the reader sits before the first row. There it can inspect FieldCount, column names or
        /// ordinals, but reading column values would throw. It runs even when the result has no
        /// rows, in which case Reader is never called.
        /// </summary>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    await conn.OpenAsync();
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        PreAction(sr);
                        // Each row is awaited separately and passed to Reader. Nothing is
                        // returned, so results leave only through the delegates' side effects.
                        while (await sr.ReadAsync())
                        {
                            Reader(sr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same PreAction-then-rows sequence, with the parameter array added before opening.
        /// </summary>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText, DbParameter[] commandParameters)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.Parameters.AddRange(commandParameters);
                    await conn.OpenAsync();
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        PreAction(sr);
                        while (await sr.ReadAsync())
                        {
                            Reader(sr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same PreAction-then-rows sequence, with a single parameter.
        /// </summary>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText, DbParameter commandParameters)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.Parameters.Add(commandParameters);
                    await conn.OpenAsync();
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        PreAction(sr);
                        while (await sr.ReadAsync())
                        {
                            Reader(sr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Streams every row of the first result set to Reader without a setup callback. Zero rows
        /// means Reader is never invoked.
        /// </summary>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> Reader, string commandText)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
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
        }

        /// <summary>
        /// Row-streaming form with a parameter array. Any exception from Reader stops the loop and
        /// propagates after disposal.
        /// </summary>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> Reader, string commandText
            , DbParameter[] commandParameters)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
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
        }

        /// <summary>
        /// Row-streaming form with a single parameter.
        /// </summary>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> Reader
            , string commandText, DbParameter commandParameters)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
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
        }

        /// <summary>
        /// Async counterpart of ExecuteReader&lt;T&gt;: every row overwrites entity, so the last
        /// row's value or default(T) is returned.
        /// </summary>
        public static async Task<T> ExecuteReaderAsync<T>(string connString, Func<DbDataReader, T> Reader, string commandText)
        {
            T entity = default(T);
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    await conn.OpenAsync();
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        while (await sr.ReadAsync())
                        {
                            entity = Reader(sr);
                        }
                    }
                }
            }
            return entity;
        }

        /// <summary>
        /// Same last-row-wins async semantics, with a parameter array.
        /// </summary>
        public static async Task<T> ExecuteReaderAsync<T>(string connString, Func<DbDataReader, T> Reader
            , string commandText, DbParameter[] commandParameters)
        {
            T entity = default(T);
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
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
            }
            return entity;
        }

        /// <summary>
        /// Same last-row-wins async semantics, with a single parameter.
        /// </summary>
        public static async Task<T> ExecuteReaderAsync<T>(string connString, Func<DbDataReader, T> Reader
            , string commandText, DbParameter commandParameters)
        {
            T entity = default(T);
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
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
            }
            return entity;
        }


        /// <summary>
        /// Collects one element per row, in the order the reader returns them, so the list length
        /// equals the row count. An empty result gives an empty list, never null. Every value
        /// Reader returns is stored as is, so a delegate that reuses one object per call would fill
        /// the list with the same reference.
        /// </summary>
        public static List<T> ExecuteReaderList<T>(string connString, Func<DbDataReader, T> Reader, string commandText)
        {
            List<T> list = new List<T>();
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    conn.Open();
                    using (var sr = cmd.ExecuteReader())
                    {
                        while (sr.Read())
                        {
                            list.Add(Reader(sr));
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// List form with a parameter array, added before the connection opens.
        /// </summary>
        public static List<T> ExecuteReaderList<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            List<T> list = new List<T>();
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.Parameters.AddRange(commandParameters);
                    conn.Open();
                    using (var sr = cmd.ExecuteReader())
                    {
                        while (sr.Read())
                        {
                            list.Add(Reader(sr));
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// List form with a single SqlParameter.
        /// </summary>
        public static List<T> ExecuteReaderList<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            List<T> list = new List<T>();
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.Parameters.Add(commandParameters);
                    conn.Open();
                    using (var sr = cmd.ExecuteReader())
                    {
                        while (sr.Read())
                        {
                            list.Add(Reader(sr));
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Async list form; each awaited row adds one element, so three rows give a three-element
        /// list.
        /// </summary>
        public static async Task<List<T>> ExecuteReaderListAsync<T>(string connString, Func<DbDataReader, T> Reader, string commandText)
        {
            List<T> list = new List<T>();
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    await conn.OpenAsync();
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        while (await sr.ReadAsync())
                        {
                            list.Add(Reader(sr));
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Async list form with a parameter array. The list exists only inside this call and is
        /// returned once all rows are read.
        /// </summary>
        public static async Task<List<T>> ExecuteReaderListAsync<T>(string connString, Func<DbDataReader, T> Reader
            , string commandText, DbParameter[] commandParameters)
        {
            List<T> list = new List<T>();
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.Parameters.AddRange(commandParameters);
                    await conn.OpenAsync();
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        while (await sr.ReadAsync())
                        {
                            list.Add(Reader(sr));
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Async list form with a single parameter, ending with the same dispose-then-return
        /// sequence as the other overloads.
        /// </summary>
        public static async Task<List<T>> ExecuteReaderListAsync<T>(string connString, Func<DbDataReader, T> Reader
            , string commandText, DbParameter commandParameters)
        {
            List<T> list = new List<T>();
            using (SqlConnection conn = new SqlConnection(connString))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.Parameters.Add(commandParameters);
                    await conn.OpenAsync();
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        while (await sr.ReadAsync())
                        {
                            list.Add(Reader(sr));
                        }
                    }
                }
            }
            return list;
        }


    }
}
