/*
 * Runs SQL against PostgreSQL through Npgsql. Most methods build a new connection from the given
 * connection string, build a command on it, optionally attach one parameter or an array, then
 * open, execute and dispose everything when the scope ends, so no state is shared between calls
 * and no call order is needed. Reader methods pass each row to a caller delegate: the
 * single-result forms keep only the value from the last row, the list forms keep one item per row,
 * and the render forms return whether the result had rows. Methods taking a DbCommand run the
 * caller's command, which they do not dispose.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace FrameSDK.Help
{
    /// <summary>
    /// PostgreSQL 数据库操作帮助类
    /// </summary>
    public static class PGDBHelp
    {
        /// <summary>
        /// 测试数据库连接
        /// </summary>
        /// <param name="connStr">连接字符串</param>
        /// <returns>返回数据库连接异常，如果连接正常则返回 null</returns>
        public static Exception Test(string connStr)
        {
            // Construction and Open both sit inside the try, so a failure in either step comes
            // back as the returned exception instead of being thrown; callers tell success from
            // failure by checking the result for null.
            try
            {
                // The using declaration disposes the connection at the end of the try block, which
                // also happens before the catch runs if Open fails, so the test never leaves a
                // connection open.
                using var conn = new NpgsqlConnection(connStr);
                // Opening is the whole test: no command is sent, so success only shows that a
                // session could be established with this connection string.
                conn.Open();
                // Null is the success signal; the connection is disposed as the method returns.
                return null;
            }
            catch (Exception ex)
            {
                // Every exception type is caught, including ones that are not database errors, and
                // handed back without being thrown, so the caller decides whether to rethrow, log
                // or report it.
                return ex;
            }
        }

        /// <summary>
        /// 执行无返回结果的 SQL 命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <returns>受影响的行数</returns>
        public static int ExecuteNonQuery(string connString, string commandText)
        {
            // Each call builds its own connection from the string, so nothing is shared between
            // calls; Npgsql pools physical connections by default, so opening per call normally
            // reuses one rather than making a new network session.
            using var conn = new NpgsqlConnection(connString);
            // The using declarations dispose the command and then the connection, in reverse
            // order, at method exit; this also happens when Open or execution throws, so an
            // exception reaches the caller with nothing left open.
            using var cmd = new NpgsqlCommand(commandText, conn);
            // Opening after the command is built is fine because nothing is sent until execution,
            // but the connection must be open before ExecuteNonQuery runs or that call throws.
            conn.Open();
            // Returns the affected-row count reported by the server; for example, an UPDATE that
            // changed three rows gives 3.
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 执行带参数的无返回结果 SQL 命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数数组</param>
        /// <returns>受影响的行数</returns>
        public static int ExecuteNonQuery(string connString, string commandText, DbParameter[] commandParameters)
        {
            // As in the parameterless overload, the connection lives only for this call and is
            // disposed by the using declaration at exit.
            using var conn = new NpgsqlConnection(connString);
            using var cmd = new NpgsqlCommand(commandText, conn);
            // AddRange adds each element in array order; the names or positions must match the
            // placeholders in commandText for the values to bind.
            cmd.Parameters.AddRange(commandParameters);
            // Opening after the parameters are attached does not affect binding, because values
            // travel with the statement only at execution.
            conn.Open();
            // A statement that matches no rows returns 0 rather than throwing, so callers check
            // the count to see whether anything changed.
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 执行带单个参数的无返回结果 SQL 命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameter">SQL 命令参数</param>
        /// <returns>受影响的行数</returns>
        public static int ExecuteNonQuery(string connString, string commandText, DbParameter commandParameter)
        {
            using var conn = new NpgsqlConnection(connString);
            using var cmd = new NpgsqlCommand(commandText, conn);
            // Add attaches just this one parameter, so this overload fits a statement with exactly
            // one placeholder; a statement with more placeholders needs the array overload.
            cmd.Parameters.Add(commandParameter);
            conn.Open();
            // Returns the affected-row count; for example, a DELETE that removed one row gives 1.
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 异步执行无返回结果的 SQL 命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <returns>受影响的行数</returns>
        public static async Task<int> ExecuteNonQueryAsync(string connString, string commandText)
        {
            // 创建数据库连接
            using (var conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (var cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 打开数据库连接
                    await conn.OpenAsync();
                    // 执行数据库命令
                    return await cmd.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// 异步执行带参数的无返回结果 SQL 命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数数组</param>
        /// <returns>受影响的行数</returns>
        public static async Task<int> ExecuteNonQueryAsync(string connString, string commandText, DbParameter[] commandParameters)
        {
            // 创建数据库连接
            using (var conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (var cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 为命令添加参数
                    cmd.Parameters.AddRange(commandParameters);
                    // 打开数据库连接
                    await conn.OpenAsync();
                    // 执行数据库命令
                    return await cmd.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// 异步执行带参数和命令类型的无返回结果 SQL 命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数数组</param>
        /// <param name="xtype">命令类型</param>
        /// <returns>受影响的行数</returns>
        public static async Task<int> ExecuteNonQueryAsync(string connString, string commandText, DbParameter[] commandParameters, CommandType xtype)
        {
            // 创建数据库连接
            using (var conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (var cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 为命令添加参数
                    cmd.Parameters.AddRange(commandParameters);
                    // 设置命令类型
                    cmd.CommandType = xtype;
                    // 打开数据库连接
                    await conn.OpenAsync();
                    // 执行数据库命令
                    return await cmd.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// 异步执行带参数、命令类型和超时时间的无返回结果 SQL 命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数数组</param>
        /// <param name="xtype">命令类型</param>
        /// <param name="timeout">命令超时时间（秒）</param>
        /// <returns>受影响的行数</returns>
        public static async Task<int> ExecuteNonQueryAsync(string connString, string commandText, DbParameter[] commandParameters, CommandType xtype, int timeout)
        {
            // 创建数据库连接
            using (var conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (var cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 为命令添加参数
                    cmd.Parameters.AddRange(commandParameters);
                    // 设置命令类型
                    cmd.CommandType = xtype;
                    // 设置命令超时时间
                    cmd.CommandTimeout = timeout;
                    // 打开数据库连接
                    await conn.OpenAsync();
                    // 执行数据库命令
                    return await cmd.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// 异步执行带单个参数的无返回结果 SQL 命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameter">SQL 命令参数</param>
        /// <returns>受影响的行数</returns>
        public static async Task<int> ExecuteNonQueryAsync(string connString, string commandText, DbParameter commandParameter)
        {
            // 创建数据库连接
            using (var conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (var cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 为命令添加参数
                    cmd.Parameters.Add(commandParameter);
                    // 打开数据库连接
                    await conn.OpenAsync();
                    // 执行数据库命令
                    return await cmd.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// 执行返回首行首列结果的 SQL 命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <returns>首行首列的结果</returns>
        public static object ExecuteScalar(string connString, string commandText)
        {
            // A fresh connection is opened just for this scalar read and is disposed as the method
            // exits, after the value has already been obtained.
            using var conn = new NpgsqlConnection(connString);
            using var cmd = new NpgsqlCommand(commandText, conn);
            conn.Open();
            // ExecuteScalar yields the first column of the first row. With no rows it returns
            // null, and a SQL NULL value comes back as DBNull.Value, so callers must handle both
            // cases.
            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// 执行带参数的返回首行首列结果的 SQL 命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数数组</param>
        /// <returns>首行首列的结果</returns>
        public static object ExecuteScalar(string connString, string commandText, DbParameter[] commandParameters)
        {
            using var conn = new NpgsqlConnection(connString);
            using var cmd = new NpgsqlCommand(commandText, conn);
            // The parameters are attached before Open, but the order does not matter, since
            // nothing is sent until ExecuteScalar.
            cmd.Parameters.AddRange(commandParameters);
            conn.Open();
            // Only the first column of the first row is returned; any further rows and columns in
            // the result are ignored.
            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// 执行带单个参数的返回首行首列结果的 SQL 命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数</param>
        /// <returns>首行首列的结果</returns>
        public static object ExecuteScalar(string connString, string commandText, DbParameter commandParameters)
        {
            using var conn = new NpgsqlConnection(connString);
            using var cmd = new NpgsqlCommand(commandText, conn);
            // Despite the plural name, commandParameters here is a single DbParameter, so it goes
            // through Add rather than AddRange.
            cmd.Parameters.Add(commandParameters);
            conn.Open();
            // The returned object is the provider's boxed value, so callers cast or convert it;
            // for example, a count(*) result arrives as a long.
            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// 异步执行返回首行首列结果的 SQL 命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <returns>首行首列的结果</returns>
        public static async Task<object> ExecuteScalarAsync(string connString, string commandText)
        {
            // -1 means no timeout override: the called overload applies the value only when it is
            // greater than zero, so here the command keeps its default timeout.
            return await ExecuteScalarAsync(connString, commandText, -1);
        }

        /// <summary>
        /// 异步执行带超时时间的返回首行首列结果的 SQL 命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="timeout">命令超时时间（秒）</param>
        /// <returns>首行首列的结果</returns>
        public static async Task<object> ExecuteScalarAsync(string connString, string commandText, int timeout)
        {
            // 创建数据库连接
            using (var conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (var cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 如果设置了超时时间，则应用超时
                    if (timeout > 0)
                    {
                        // Only positive values are applied: 30 sets a 30-second limit, while 0 or
                        // -1 leave the command's default timeout in place.
                        cmd.CommandTimeout = timeout;
                    }
                    // 打开数据库连接
                    await conn.OpenAsync();
                    // 执行数据库命令
                    return await cmd.ExecuteScalarAsync();
                }
            }
        }

        /// <summary>
        /// 异步执行带参数的返回首行首列结果的 SQL 命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数数组</param>
        /// <returns>首行首列的结果</returns>
        public static async Task<object> ExecuteScalarAsync(string connString, string commandText, DbParameter[] commandParameters)
        {
            // Forwards with -1 so that the parameter-array overload leaves the default timeout
            // untouched.
            return await ExecuteScalarAsync(connString, commandText, commandParameters, -1);
        }

        /// <summary>
        /// 异步执行带参数和超时时间的返回首行首列结果的 SQL 命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数数组</param>
        /// <param name="timeout">命令超时时间（秒）</param>
        /// <returns>首行首列的结果</returns>
        public static async Task<object> ExecuteScalarAsync(string connString, string commandText, DbParameter[] commandParameters, int timeout)
        {
            // 创建数据库连接
            using (var conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (var cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 如果设置了超时时间，则应用超时
                    if (timeout > 0)
                    {
                        // The timeout is set before the parameters and before Open; the order of
                        // these steps does not matter, because the timeout only takes effect when
                        // the command executes.
                        cmd.CommandTimeout = timeout;
                    }
                    // 为命令添加参数
                    cmd.Parameters.AddRange(commandParameters);
                    // 打开数据库连接
                    await conn.OpenAsync();
                    // 执行数据库命令
                    return await cmd.ExecuteScalarAsync();
                }
            }
        }

        /// <summary>
        /// 异步执行带单个参数的返回首行首列结果的 SQL 命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数</param>
        /// <returns>首行首列的结果</returns>
        public static async Task<object> ExecuteScalarAsync(string connString, string commandText, DbParameter commandParameters)
        {
            // Overload resolution picks the single-parameter timeout overload here because
            // commandParameters is a DbParameter, not an array; -1 again means the default timeout
            // is kept.
            return await ExecuteScalarAsync(connString, commandText, commandParameters, -1);
        }

        /// <summary>
        /// 异步执行带单个参数和超时时间的返回首行首列结果的 SQL 命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数</param>
        /// <param name="timeout">命令超时时间（秒）</param>
        /// <returns>首行首列的结果</returns>
        public static async Task<object> ExecuteScalarAsync(string connString, string commandText, DbParameter commandParameters, int timeout)
        {
            // 创建数据库连接
            using (var conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (var cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 如果设置了超时时间，则应用超时
                    if (timeout > 0)
                    {
                        // The same positive-only rule as the other timeout overloads applies: 5
                        // sets a 5-second limit, and anything below 1 is ignored.
                        cmd.CommandTimeout = timeout;
                    }
                    // 为命令添加参数
                    cmd.Parameters.Add(commandParameters);
                    // 打开数据库连接
                    await conn.OpenAsync();
                    // 执行数据库命令
                    return await cmd.ExecuteScalarAsync();
                }
            }
        }

        /// <summary>
        /// 异步执行自定义的数据库命令
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="cmd">自定义的数据库命令对象</param>
        /// <returns>首行首列的结果</returns>
        public static async Task<object> ExecuteScalarAsync(string connString, DbCommand cmd)
        {
            // 创建数据库连接
            using (var conn = new NpgsqlConnection(connString))
            {
                // 打开数据库连接
                await conn.OpenAsync();
                // 将连接设置到命令对象中
                cmd.Connection = conn;
                // 执行数据库命令并返回首行首列的结果
                return await cmd.ExecuteScalarAsync();
            }
        }

        /// <summary>
        /// 执行 SQL 查询并使用数据读取器（DataReader）处理结果
        /// </summary>
        /// <typeparam name="T">读取结果后转换的目标类型</typeparam>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Reader">读取器，用于将数据行转换为指定类型</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <returns>查询结果中的最后一个对象，如果没有结果则返回默认值</returns>
        public static T ExecuteReader<T>(string connString, Func<DbDataReader, T> Reader, string commandText)
        {
            // 用于存储读取结果的变量
            T reval = default(T);
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 打开数据库连接
                    conn.Open();
                    // 执行查询并获取数据读取器
                    using (NpgsqlDataReader sr = cmd.ExecuteReader())
                    {
                        // 逐行读取数据
                        while (sr.Read())
                        {
                            // 使用传入的读取函数处理当前行数据
                            reval = Reader(sr);
                        }
                    }
                }
            }
            // 返回处理后的结果
            return reval;
        }

        /// <summary>
        /// 执行带参数的 SQL 查询并使用数据读取器（DataReader）处理结果
        /// </summary>
        /// <typeparam name="T">读取结果后转换的目标类型</typeparam>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Reader">读取器，用于将数据行转换为指定类型</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数数组</param>
        /// <returns>查询结果中的最后一个对象，如果没有结果则返回默认值</returns>
        public static T ExecuteReader<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            // 用于存储读取结果的变量
            T reval = default(T);
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 为命令添加参数
                    cmd.Parameters.AddRange(commandParameters);
                    // 打开数据库连接
                    conn.Open();
                    // 执行查询并获取数据读取器
                    using (NpgsqlDataReader sr = cmd.ExecuteReader())
                    {
                        // 逐行读取数据
                        while (sr.Read())
                        {
                            // 使用传入的读取函数处理当前行数据
                            reval = Reader(sr);
                        }
                    }
                }
            }
            // 返回处理后的结果
            return reval;
        }

        /// <summary>
        /// 执行带单个参数的 SQL 查询并使用数据读取器（DataReader）处理结果
        /// </summary>
        /// <typeparam name="T">读取结果后转换的目标类型</typeparam>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Reader">读取器，用于将数据行转换为指定类型</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数</param>
        /// <returns>查询结果中的最后一个对象，如果没有结果则返回默认值</returns>
        public static T ExecuteReader<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            // 用于存储读取结果的变量
            T reval = default(T);
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 为命令添加参数
                    cmd.Parameters.Add(commandParameters);
                    // 打开数据库连接
                    conn.Open();
                    // 执行查询并获取数据读取器
                    using (NpgsqlDataReader sr = cmd.ExecuteReader())
                    {
                        // 逐行读取数据
                        while (sr.Read())
                        {
                            // 使用传入的读取函数处理当前行数据
                            reval = Reader(sr);
                        }
                    }
                }
            }
            // 返回处理后的结果
            return reval;
        }

        /// <summary>
        /// 异步执行 SQL 查询，并使用预处理函数和数据读取器处理结果
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="PreAction">预处理函数，在读取结果前执行，用于初始化或验证结果集</param>
        /// <param name="Reader">读取器，用于处理每一行数据</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <returns>异步任务对象</returns>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText)
        {
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 打开数据库连接
                    await conn.OpenAsync();
                    // 执行数据库查询并获取数据读取器
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        // 执行预处理函数
                        PreAction(sr);
                        // 逐行异步读取数据
                        while (await sr.ReadAsync())
                        {
                            // 使用传入的读取函数处理当前行数据
                            Reader(sr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 异步执行带参数的 SQL 查询，并使用预处理函数和数据读取器处理结果
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="PreAction">预处理函数，在读取结果前执行，用于初始化或验证结果集</param>
        /// <param name="Reader">读取器，用于处理每一行数据</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数数组</param>
        /// <returns>异步任务对象</returns>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText, DbParameter[] commandParameters)
        {
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 为命令添加参数
                    cmd.Parameters.AddRange(commandParameters);
                    // 打开数据库连接
                    await conn.OpenAsync();
                    // 执行数据库查询并获取数据读取器
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        // 执行预处理函数
                        PreAction(sr);
                        // 逐行异步读取数据
                        while (await sr.ReadAsync())
                        {
                            // 使用传入的读取函数处理当前行数据
                            Reader(sr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 异步执行带单个参数的 SQL 查询，并使用预处理函数和数据读取器处理结果
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="PreAction">预处理函数，在读取结果前执行，用于初始化或验证结果集</param>
        /// <param name="Reader">读取器，用于处理每一行数据</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数</param>
        /// <returns>异步任务对象</returns>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText, DbParameter commandParameters)
        {
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 为命令添加参数
                    cmd.Parameters.Add(commandParameters);
                    // 打开数据库连接
                    await conn.OpenAsync();
                    // 执行数据库查询并获取数据读取器
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        // 执行预处理函数
                        PreAction(sr);
                        // 逐行异步读取数据
                        while (await sr.ReadAsync())
                        {
                            // 使用传入的读取函数处理当前行数据
                            Reader(sr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 异步执行自定义的数据库命令并使用数据读取器处理结果
        /// </summary>
        /// <param name="Reader">读取器，用于处理每一行数据</param>
        /// <param name="cmd">自定义的数据库命令对象</param>
        /// <returns>异步任务对象</returns>
        public static async Task ExecuteReaderAsync(Action<DbDataReader> Reader, DbCommand cmd)
        {
            // 检查连接是否为空，为空则抛出异常
            if (cmd.Connection == null)
            {
                // This method never creates a connection of its own, so a command without one is
                // rejected before anything is opened; the plain Exception type carries no database
                // error code.
                throw new Exception("There are no available database connections.");
            }
            // 标识是否需要自动关闭数据库连接的标志
            bool autoOpen = false;
            // 如果数据库连接已关闭，则自动打开
            if (cmd.Connection.State == ConnectionState.Closed)
            {
                // Only a Closed connection is opened here; an already open connection, for example
                // one inside a caller's transaction, is used as it is and left open afterwards.
                await cmd.Connection.OpenAsync();
                // Records that this call performed the open, so the finally block closes the
                // connection only in that case and a caller-opened connection keeps its state.
                autoOpen = true;
            }

            // The try begins only after the open has succeeded, so a failed OpenAsync throws
            // straight to the caller without reaching the close; the command object itself is
            // never disposed here and stays with the caller.
            try
            {
                // 使用数据读取器逐行读取数据
                using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                {
                    // 逐行异步读取数据
                    while (await sr.ReadAsync())
                    {
                        // 使用传入的读取函数处理当前行数据
                        Reader(sr);
                    }
                }
            }
            finally
            {
                // 如果是自动打开的连接，则关闭连接
                if (autoOpen)
                {
                    // The connection is closed after the reader is disposed, also when the query
                    // or Reader throws.
                    await cmd.Connection.CloseAsync();
                }
            }
        }

        /// <summary>
        /// 异步执行指定数据库连接字符串的 SQL 查询，并使用数据读取器处理结果
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Reader">读取器，用于处理每一行数据</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <returns>异步任务对象</returns>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> Reader, string commandText)
        {
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 打开数据库连接
                    await conn.OpenAsync();

                    // 执行查询并获取数据读取器
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        // 逐行异步读取数据
                        while (await sr.ReadAsync())
                        {
                            // 使用传入的读取函数处理当前行数据
                            Reader(sr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 异步执行带参数的 SQL 查询，并使用数据读取器处理结果
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Reader">读取器，用于处理每一行数据</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数数组</param>
        /// <returns>异步任务对象</returns>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> Reader, string commandText, DbParameter[] commandParameters)
        {
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 为命令添加参数
                    cmd.Parameters.AddRange(commandParameters);
                    // 打开数据库连接
                    await conn.OpenAsync();

                    // 使用数据读取器逐行读取数据
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        // 逐行异步读取数据
                        while (await sr.ReadAsync())
                        {
                            // 使用传入的读取函数处理当前行数据
                            Reader(sr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 异步执行带单个参数的 SQL 查询，并使用数据读取器处理结果
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Reader">读取器，用于处理每一行数据</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数</param>
        /// <returns>异步任务对象</returns>
        public static async Task ExecuteReaderAsync(string connString, Action<DbDataReader> Reader, string commandText, DbParameter commandParameters)
        {
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 为命令添加参数
                    cmd.Parameters.Add(commandParameters);
                    // 打开数据库连接
                    await conn.OpenAsync();

                    // 使用数据读取器逐行读取数据
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        // 逐行异步读取数据
                        while (await sr.ReadAsync())
                        {
                            // 使用传入的读取函数处理当前行数据
                            Reader(sr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 异步执行自定义的数据库命令并使用数据读取器处理结果
        /// </summary>
        /// <param name="Reader">读取器，用于将数据行转换为指定类型</param>
        /// <param name="cmd">自定义的数据库命令对象</param>
        /// <returns>包含查询结果的异步任务对象</returns>
        public static async Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, DbCommand cmd)
        {
            // The caller supplies the connection through the command; without one there is nothing
            // to run on, so the method throws before it creates a reader.
            if (cmd.Connection == null)
            {
                // This is thrown as a plain Exception, not a database-specific type, so callers
                // that catch only DbException will not catch it.
                throw new Exception("There are no available database connections.");
            }

            // It stays false for a connection the caller already opened, and that connection is
            // then neither reopened nor closed by this method.
            bool autoOpen = false;
            // Any state other than Closed skips the open, so the connection's lifecycle stays with
            // whoever opened it.
            if (cmd.Connection.State == ConnectionState.Closed)
            {
                // The connection is opened before the try: if this open fails there is nothing to
                // close, and the exception propagates unchanged.
                await cmd.Connection.OpenAsync();
                // The flag is set only after OpenAsync completes, so it is true exactly when this
                // call changed the connection from Closed to Open.
                autoOpen = true;
            }

            // It stays default(T), for example null for a reference type or 0 for int, when the
            // query returns no rows, and that value is then what the method returns.
            T entity = default(T);
            try
            {
                // No CommandBehavior is passed, so the reader does not close the connection by
                // itself when disposed; the finally block is the only place that closes it.
                using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                {
                    // All rows are read and mapped even though only the final value is kept, so
                    // Reader runs once per row and any side effects it has happen for every row.
                    while (await sr.ReadAsync())
                    {
                        // Each assignment overwrites the previous one: with rows A, B and C, the
                        // method returns Reader's result for C.
                        entity = Reader(sr);
                    }
                }
            }
            finally
            {
                // This check runs also when the query or Reader throws.
                if (autoOpen)
                {
                    // The connection is closed after the reader is disposed.
                    await cmd.Connection.CloseAsync();
                }
            }

            // This is reached only when no exception escaped the try; on failure, the finally
            // closes an auto-opened connection and the exception propagates instead.
            return entity;
        }

        /// <summary>
        /// 异步执行指定数据库连接字符串的 SQL 查询并使用数据读取器处理结果，返回指定类型的结果
        /// </summary>
        /// <typeparam name="T">读取结果后转换的目标类型</typeparam>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Reader">读取器，用于将数据行转换为指定类型</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <returns>查询结果中处理后的对象，如果没有结果则返回默认值</returns>
        public static async Task<T> ExecuteReaderAsync<T>(string connString, Func<DbDataReader, T> Reader, string commandText)
        {
            // 用于存储读取结果的变量
            T entity = default(T);
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 打开数据库连接
                    await conn.OpenAsync();
                    // 执行数据库查询并获取数据读取器
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        // 逐行异步读取数据
                        while (await sr.ReadAsync())
                        {
                            // 使用传入的读取函数处理当前行数据
                            entity = Reader(sr);
                        }
                    }
                }
            }
            // 返回查询结果
            return entity;
        }

        /// <summary>
        /// 异步执行指定数据库连接字符串的 SQL 查询并使用数据读取器处理结果，返回指定类型的结果
        /// </summary>
        /// <typeparam name="T">读取结果后转换的目标类型</typeparam>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Reader">读取器，用于将数据行转换为指定类型</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数数组</param>
        /// <returns>查询结果中处理后的对象，如果没有结果则返回默认值</returns>
        public static async Task<T> ExecuteReaderAsync<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            // 用于存储读取结果的变量
            T entity = default(T);
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 为命令添加参数
                    cmd.Parameters.AddRange(commandParameters);
                    // 打开数据库连接
                    await conn.OpenAsync();
                    // 执行数据库查询并获取数据读取器
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        // 逐行异步读取数据
                        while (await sr.ReadAsync())
                        {
                            // 使用传入的读取函数处理当前行数据
                            entity = Reader(sr);
                        }
                    }
                }
            }
            // 返回查询结果
            return entity;
        }

        /// <summary>
        /// 异步执行指定数据库连接字符串的 SQL 查询并使用数据读取器处理结果，返回指定类型的结果
        /// </summary>
        /// <typeparam name="T">读取结果后转换的目标类型</typeparam>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Reader">读取器，用于将数据行转换为指定类型</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数</param>
        /// <returns>查询结果中处理后的对象，如果没有结果则返回默认值</returns>
        public static async Task<T> ExecuteReaderAsync<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            // 用于存储读取结果的变量
            T entity = default(T);
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 为命令添加参数
                    cmd.Parameters.Add(commandParameters);
                    // 打开数据库连接
                    await conn.OpenAsync();
                    // 执行数据库查询并获取数据读取器
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        // 逐行异步读取数据
                        while (await sr.ReadAsync())
                        {
                            // 使用传入的读取函数处理当前行数据
                            entity = Reader(sr);
                        }
                    }
                }
            }
            // 返回查询结果
            return entity;
        }

        /// <summary>
        /// 异步执行带参数的 SQL 查询，并使用渲染函数处理查询结果
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Render">渲染函数，用于处理每一行数据</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <returns>表示查询是否有结果的布尔值</returns>
        public static async Task<bool> ExecuteRenderAsync(string connString, Action<DbDataReader> Render, string commandText)
        {
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 打开数据库连接
                    await conn.OpenAsync();
                    // 执行数据库查询并获取数据读取器
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        // 检查是否有数据行
                        if (!sr.HasRows)
                        {
                            // Returning from inside the using blocks still disposes the reader,
                            // the command and the connection in turn; false here means the result
                            // set was empty and Render was never called.
                            return false;
                        }

                        // 逐行异步读取数据并使用渲染函数处理
                        while (await sr.ReadAsync())
                        {
                            // Render receives the live reader positioned on the current row and
                            // must read what it needs before returning, since the next ReadAsync
                            // moves on; for a 3-row result, Render runs 3 times and the method
                            // returns true.
                            Render(sr);
                        }
                    }
                }
            }

            // 返回查询是否有结果
            return true;
        }

        /// <summary>
        /// 异步执行带参数的 SQL 查询，并使用渲染函数处理查询结果
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Render">渲染函数，用于处理每一行数据</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数数组</param>
        /// <returns>表示查询是否有结果的布尔值</returns>
        public static async Task<bool> ExecuteRenderAsync(string connString, Action<DbDataReader> Render, string commandText, DbParameter[] commandParameters)
        {
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 添加命令参数
                    cmd.Parameters.AddRange(commandParameters);
                    // 打开数据库连接
                    await conn.OpenAsync();
                    // 执行数据库查询并获取数据读取器
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        // 检查是否有数据行
                        if (!sr.HasRows)
                        {
                            // HasRows is checked before any ReadAsync call, so an empty result
                            // returns false without Render ever being invoked.
                            return false;
                        }

                        // 逐行异步读取数据并使用渲染函数处理
                        while (await sr.ReadAsync())
                        {
                            // True is returned only after every row has been rendered; if Render
                            // throws, the exception propagates and no bool is returned.
                            Render(sr);
                        }
                    }
                }
            }

            // 返回查询是否有结果
            return true;
        }

        /// <summary>
        /// 异步执行带参数的 SQL 查询，并使用渲染函数处理查询结果
        /// </summary>
        /// <typeparam name="T">参数类型，暂无意义</typeparam>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Render">渲染函数，用于处理每一行数据</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数</param>
        /// <returns>表示查询是否有结果的布尔值</returns>
        public static async Task<bool> ExecuteRenderAsync<T>(string connString, Action<DbDataReader> Render, string commandText, DbParameter commandParameters)
        {
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 添加命令参数
                    cmd.Parameters.Add(commandParameters);
                    // 打开数据库连接
                    await conn.OpenAsync();
                    // 执行数据库查询并获取数据读取器
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        // 检查是否有数据行
                        if (!sr.HasRows)
                        {
                            // The same empty-result rule applies with a single parameter: false
                            // means no row matched the bound value.
                            return false;
                        }

                        // 逐行异步读取数据并使用渲染函数处理
                        while (await sr.ReadAsync())
                        {
                            // This loop only moves the reader forward one row per iteration; what
                            // happens to each row's data is decided entirely by Render.
                            Render(sr);
                        }
                    }
                }
            }

            // 返回查询是否有结果
            return true;
        }

        /// <summary>
        /// 执行 SQL 查询并将结果转换为列表
        /// </summary>
        /// <typeparam name="T">目标类型</typeparam>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Reader">用于从数据读取器中提取数据并转换为对象的函数</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <returns>包含查询结果的列表</returns>
        public static List<T> ExecuteReaderList<T>(string connString, Func<DbDataReader, T> Reader, string commandText)
        {
            // 初始化结果列表
            List<T> reval = new List<T>();
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 打开数据库连接
                    conn.Open();
                    // 执行查询并获取数据读取器
                    using (NpgsqlDataReader sr = cmd.ExecuteReader())
                    {
                        // 逐行读取数据
                        while (sr.Read())
                        {
                            // 使用传入的函数将数据读取并添加到结果列表中
                            reval.Add(Reader(sr));
                        }
                    }
                }
            }

            // 返回查询结果列表
            return reval;
        }

        /// <summary>
        /// 执行带参数的 SQL 查询并将结果转换为列表
        /// </summary>
        /// <typeparam name="T">目标类型</typeparam>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Reader">用于从数据读取器中提取数据并转换为对象的函数</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数数组</param>
        /// <returns>包含查询结果的列表</returns>
        public static List<T> ExecuteReaderList<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            // 初始化结果列表
            List<T> reval = new List<T>();
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 添加命令参数
                    cmd.Parameters.AddRange(commandParameters);
                    // 打开数据库连接
                    conn.Open();
                    // 执行查询并获取数据读取器
                    using (NpgsqlDataReader sr = cmd.ExecuteReader())
                    {
                        // 逐行读取数据
                        while (sr.Read())
                        {
                            // 使用传入的函数将数据读取并添加到结果列表中
                            reval.Add(Reader(sr));
                        }
                    }
                }
            }

            // 返回查询结果列表
            return reval;
        }

        /// <summary>
        /// 执行带单个参数的 SQL 查询并将结果转换为列表
        /// </summary>
        /// <typeparam name="T">目标类型</typeparam>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Reader">用于从数据读取器中提取数据并转换为对象的函数</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数</param>
        /// <returns>包含查询结果的列表</returns>
        public static List<T> ExecuteReaderList<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            // 初始化结果列表
            List<T> reval = new List<T>();
            // 创建数据库连接
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // 创建数据库命令
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // 添加命令参数
                    cmd.Parameters.Add(commandParameters);
                    // 打开数据库连接
                    conn.Open();
                    // 执行查询并获取数据读取器
                    using (NpgsqlDataReader sr = cmd.ExecuteReader())
                    {
                        // 逐行读取数据
                        while (sr.Read())
                        {
                            // 使用传入的函数将数据读取并添加到结果列表中
                            reval.Add(Reader(sr));
                        }
                    }
                }
            }

            // 返回查询结果列表
            return reval;
        }

        /// <summary>
        /// 异步执行自定义的数据库命令并将结果转换为列表
        /// </summary>
        /// <typeparam name="T">目标类型</typeparam>
        /// <param name="Reader">用于从数据读取器中提取数据并转换为对象的函数</param>
        /// <param name="cmd">自定义的数据库命令对象</param>
        /// <returns>包含查询结果的列表</returns>
        public static async Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, DbCommand cmd)
        {
            // The list is created before the connection check, so a command without a connection
            // throws and the list is discarded; an empty result set instead returns this empty
            // list, never null.
            List<T> list = new List<T>();
            // This is the same precondition as the other DbCommand overloads: the caller must
            // attach a connection to the command before calling.
            if (cmd.Connection == null)
            {
                // Nothing has been opened yet, so throwing here leaves no connection to clean up.
                throw new Exception("There are no available database connections.");
            }

            // This tracks whether this call performed the open, so a connection that arrived
            // already open, for example enlisted in a caller's transaction, is not closed
            // underneath the caller.
            bool autoOpen = false;
            // Closed is the only state this method takes over; an Open connection is used and left
            // as it was found.
            if (cmd.Connection.State == ConnectionState.Closed)
            {
                // The open is awaited before the try, so if it fails, autoOpen is still false and
                // no finally block runs for it.
                await cmd.Connection.OpenAsync();
                // The flag is set only after a successful open, so the finally block closes
                // exactly the connection this call opened.
                autoOpen = true;
            }

            try
            {
                // The caller's command text, parameters, timeout and command type are used exactly
                // as set on cmd; this method changes none of them.
                using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                {
                    // Rows are appended in the order the server returns them, so any ordering must
                    // come from an ORDER BY in the command.
                    while (await sr.ReadAsync())
                    {
                        // If Reader throws midway, the partly filled list is lost, because the
                        // exception leaves the method before the return.
                        list.Add(Reader(sr));
                    }
                }
            }
            finally
            {
                // This check runs also when the query or Reader throws.
                if (autoOpen)
                {
                    // The connection is closed after the reader is disposed.
                    await cmd.Connection.CloseAsync();
                }
            }

            // The list holds one element per row: a 4-row result gives Count 4, and zero rows
            // gives an empty list.
            return list;
        }

        /// <summary>
        /// 异步执行指定数据库连接字符串的 SQL 查询并将结果转换为列表
        /// </summary>
        /// <typeparam name="T">目标类型</typeparam>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Reader">用于从数据读取器中提取数据并转换为对象的函数</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <returns>包含查询结果的列表</returns>
        public static async Task<List<T>> ExecuteReaderListAsync<T>(string connString, Func<DbDataReader, T> Reader, string commandText)
        {
            // Starting from an empty list means the result is never null; with no matching rows,
            // the caller gets Count 0.
            List<T> list = new List<T>();
            // This method owns and disposes both the connection and the command, unlike the
            // DbCommand overload, so no open or close bookkeeping is needed.
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                // The command keeps its default timeout and CommandType.Text, since neither is set
                // here.
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // The connection is opened after the command is created but before execution;
                    // that is the only order the execution call requires.
                    await conn.OpenAsync();
                    // The nested using blocks dispose the reader first, then the command, then the
                    // connection, which matches the order in which each one depends on the next.
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        // ReadAsync returns false after the last row, which ends the loop; for an
                        // empty result, Reader is never called.
                        while (await sr.ReadAsync())
                        {
                            // Reader must return a value built from the current row, not the
                            // reader itself, because the reader is disposed once this method
                            // returns.
                            list.Add(Reader(sr));
                        }
                    }
                }
            }

            // The list is returned after all using blocks have closed the reader and the
            // connection, so it holds only values already materialized.
            return list;
        }

        /// <summary>
        /// 异步执行带参数的 SQL 查询并将结果转换为列表
        /// </summary>
        /// <typeparam name="T">目标类型</typeparam>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Reader">用于从数据读取器中提取数据并转换为对象的函数</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数数组</param>
        /// <returns>包含查询结果的列表</returns>
        public static async Task<List<T>> ExecuteReaderListAsync<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            // As in the other list overloads, the list is created before any database work and is
            // returned even when it is empty.
            List<T> list = new List<T>();
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // The array's parameters are bound before opening; an empty array adds
                    // nothing, and the statement then runs without parameters.
                    cmd.Parameters.AddRange(commandParameters);
                    await conn.OpenAsync();
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        while (await sr.ReadAsync())
                        {
                            // Each mapped row is added in read order; when the parameters match
                            // nothing, the loop body never runs.
                            list.Add(Reader(sr));
                        }
                    }
                }
            }

            // The caller receives a list it fully owns, with no reader or connection state
            // attached to it.
            return list;
        }

        /// <summary>
        /// 异步执行带单个参数的 SQL 查询并将结果转换为列表
        /// </summary>
        /// <typeparam name="T">目标类型</typeparam>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="Reader">用于从数据读取器中提取数据并转换为对象的函数</param>
        /// <param name="commandText">SQL 命令文本</param>
        /// <param name="commandParameters">SQL 命令参数</param>
        /// <returns>包含查询结果的列表</returns>
        public static async Task<List<T>> ExecuteReaderListAsync<T>(string connString, Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            List<T> list = new List<T>();
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                using (NpgsqlCommand cmd = new NpgsqlCommand(commandText, conn))
                {
                    // A single DbParameter is added with Add, so this overload fits statements
                    // with exactly one placeholder.
                    cmd.Parameters.Add(commandParameters);
                    await conn.OpenAsync();
                    // Execution comes after the open above; calling ExecuteReaderAsync on a closed
                    // connection would throw.
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        while (await sr.ReadAsync())
                        {
                            // Reader runs synchronously for each row inside the async loop, so a
                            // slow Reader delays the next ReadAsync.
                            list.Add(Reader(sr));
                        }
                    }
                }
            }

            // Count 0 means the query returned no rows; the result is never null.
            return list;
        }
    }
}
