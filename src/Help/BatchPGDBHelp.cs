/*
 * Wraps one PostgreSQL connection, one shared command and an optional transaction, so a caller can
 * run a series of SQL statements through a single object. The connection and the shared command
 * are created lazily on first use. Every Execute method runs the shared command's current text and
 * parameters. If the connection is closed, an Execute method opens it just for that call; if it is
 * already open, it leaves it open. BeginTransaction opens the connection and binds the new
 * transaction to the shared command and to every extra command from CreateNewCommand, so later
 * statements run inside it until Commit or Rollback. Dispose releases the commands, the
 * transaction and the connection.
 */
using FrameSDK.Configs;
using NpgsqlTypes;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace FrameSDK.Help
{
    /// <summary>
    /// 批量数据库操作Helper
    /// </summary>
    public class BatchPGDBHelp : IBatchDBHelp, IDisposable
    {
        /// <summary>
        /// Fixed at construction; every connection this instance creates uses this string.
        /// </summary>
        private readonly string connStr;

        /// <summary>
        /// 数据库连接对象
        /// </summary>
        private NpgsqlConnection conn;
        /// <summary>
        /// 数据库操作对象
        /// </summary>
        private NpgsqlCommand cmd;
        /// <summary>
        /// 事务对象
        /// </summary>
        private NpgsqlTransaction trans;
        /// <summary>
        /// 其余操作对象列表
        /// </summary>
        private List<DbCommand> others;
        /// <summary>
        /// 构造函数
        /// </summary>
        public BatchPGDBHelp()
        {
            // Falls back to the framework-wide default connection string when none is given.
            connStr = FrameConfig.DefaultConnectionString;
        }

        public BatchPGDBHelp(string connectionString)
        {
            connStr = connectionString;
        }
        #region 成员

        /// <summary>
        /// 数据库连接对象
        /// </summary>
        public NpgsqlConnection Connection
        {
            get
            {
                // Created on first access but not opened; each Execute method or BeginTransaction
                // opens it when needed.
                if (conn == null)
                {
                    conn = new NpgsqlConnection(this.connStr);
                }
                return conn;
            }
        }

        /// <summary>
        /// 数据库操作对象
        /// </summary>
        public NpgsqlCommand Command
        {
            get
            {
                // One command object is reused by every call, so its text and parameters carry
                // over between statements until they are changed or cleared.
                if (cmd == null)
                {
                    cmd = new NpgsqlCommand();
                }
                // Getting the command also forces the connection to be created. Each Execute
                // method depends on this: its CommandText check runs first, so the conn field is
                // already set when its State is read.
                if (cmd.Connection == null)
                {
                    cmd.Connection = Connection;
                }
                return cmd;
            }
        }

        /// <summary>
        /// 创建一个新的操作Command，自动设置事务及数据连接，可用于执行简单查询
        /// </summary>
        /// <returns></returns>
        public DbCommand CreateNewCommand()
        {
            // Extra commands are tracked so BeginTransaction can attach them to a transaction
            // later and Dispose can release them.
            if (others == null)
            {
                others = new List<DbCommand>();
            }
            NpgsqlCommand command = new NpgsqlCommand();
            command.Connection = Connection;
            // Gets the current transaction, or null if none has started; BeginTransaction later
            // rebinds commands created before it.
            command.Transaction = trans;
            others.Add(command);
            return command;
        }
        /// <summary>
        /// 获取操作Command
        /// </summary>
        /// <returns></returns>
        public DbCommand GetCommand()
        {
            // Returns the same shared command each time, not a fresh one, so parameters added
            // through it affect the next Execute call.
            return Command;
        }
        /// <summary>
        /// Reads or replaces the shared command's SQL; every Execute overload without a SQL
        /// argument runs whatever was last set here.
        /// </summary>
        public string CommandText
        {
            get { return Command.CommandText; }
            set { Command.CommandText = value; }
        }
        #endregion

        #region 基础数据库操作

        #region 事务处理

        /// <summary>
        /// 启用事务
        /// </summary>
        public DbTransaction BeginTransaction()
        {
            // The connection must be open before a transaction can start. Because it stays open
            // afterwards, later Execute calls take their branch that leaves the connection open.
            if (Connection.State == ConnectionState.Closed)
                Connection.Open();
            trans = Connection.BeginTransaction();
            // Without this, the shared command would run outside the transaction that was just
            // started.
            Command.Transaction = trans;
            // Extra commands created earlier still hold the previous transaction value (possibly
            // null), so each one is rebound to the new transaction.
            if (others != null && others.Count > 0)
            {
                foreach (var item in others)
                {
                    item.Transaction = trans;
                }
            }
            return trans;
        }

        /// <summary>
        /// 启用事务
        /// </summary>
        /// <returns></returns>
        public async Task<DbTransaction> BeginTransactionAsync()
        {
            // Same steps as BeginTransaction, using the asynchronous open and begin calls.
            if (Connection.State == ConnectionState.Closed)
                await Connection.OpenAsync();
            trans = await Connection.BeginTransactionAsync();
            Command.Transaction = trans;
            if (others != null && others.Count > 0)
            {
                foreach (var item in others)
                {
                    item.Transaction = trans;
                }
            }
            return trans;
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        public void Commit()
        {
            // Calling this before any transaction has started does nothing, as do Rollback and the
            // async variants.
            if (trans != null)
                trans.Commit();
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        /// <returns></returns>
        public async Task CommitAsync()
        {
            if (trans != null)
                await trans.CommitAsync();
        }

        /// <summary>
        /// 回滚事务
        /// </summary>
        public void Rollback()
        {
            if (trans != null)
                trans.Rollback();
        }

        /// <summary>
        /// 回滚事务
        /// </summary>
        /// <returns></returns>
        public async Task RollbackAsync()
        {
            if (trans != null)
                await trans.RollbackAsync();
        }
        #endregion

        #region 参数

        /// <summary>
        /// 获取SqlCommand参数集
        /// </summary>
        public DbParameterCollection Parameters
        {
            // Exposes the shared command's parameter collection directly; anything added here goes
            // with the next Execute call.
            get
            {
                return Command.Parameters;
            }
        }
        /// <summary>
        /// 添加指定类型的空参数
        /// </summary>
        [Obsolete]
        public void AddParameter(string name, SqlDbType dbtype)
        {
        }
        /// <summary>
        /// 添加指定类型的空参数
        /// </summary>
        public void AddParameter(string name, NpgsqlDbType dbtype)
        {

            // Adds the parameter with a database NULL value, so it can be declared now and given a
            // value later through Parameters.
            this.Command.Parameters.Add(name, dbtype).Value = DBNull.Value;
        }
        /// <summary>
        /// 添加指定类型，带指定值的参数
        /// </summary>
        public void AddParameter(string name, NpgsqlDbType dbtype, object value)
        {
            // Parameters.Add returns the new parameter, so its Value is set in the same statement.
            this.Command.Parameters.Add(name, dbtype).Value = value;
        }

        /// <summary>
        /// 添加指定的参数
        /// </summary>
        public void AddParameter(DbParameter param)
        {
            this.Command.Parameters.Add(param);
        }

        /// <summary>
        /// 添加指定的参数集
        /// </summary>
        public void AddParameter(DbParameter[] parameters)
        {
            // Each parameter is added to the shared command in array order; a parameter name that
            // is already present is not checked here.
            foreach (DbParameter param in parameters)
            {
                this.Command.Parameters.Add(param);
            }
        }

        /// <summary>
        /// 清空Paramets集合
        /// </summary>
        public void ClearParameters()
        {
            // Parameters otherwise accumulate on the shared command, so call this between
            // statements that use different parameter sets.
            this.Command.Parameters.Clear();
        }
        #endregion

        #region 执行Sql部分

        /// <summary>
        /// 执行SQL，返回首个查询结果
        /// </summary>
        /// <returns></returns>
        public object ExecuteScalar()
        {
            // An empty or null command text skips the database entirely, and this method returns
            // null.
            if (!string.IsNullOrEmpty(this.CommandText))
            {
                // If the connection was closed (no transaction in progress), it is opened only for
                // this call and closed again in the finally block, even if the query throws.
                if (conn.State == System.Data.ConnectionState.Closed)
                {
                    conn.Open();
                    try
                    {
                        return Command.ExecuteScalar();
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
                else
                {
                    // Connection already open, usually because BeginTransaction opened it, so it
                    // is left open for later statements in the same transaction.
                    return Command.ExecuteScalar();
                }
            }
            return null;
        }

        /// <summary>
        /// 执行SQL，返回首个查询结果
        /// </summary>
        /// <returns></returns>
        public async Task<object> ExecuteScalarAsync()
        {
            // Asynchronous form of ExecuteScalar, with the same empty-text rule and the same
            // open-then-close handling.
            if (!string.IsNullOrEmpty(this.CommandText))
            {
                if (conn.State == System.Data.ConnectionState.Closed)
                {
                    await conn.OpenAsync();
                    try
                    {
                        return await Command.ExecuteScalarAsync();
                    }
                    finally
                    {
                        await conn.CloseAsync();
                    }
                }
                else
                {
                    return await Command.ExecuteScalarAsync();
                }
            }
            return null;
        }
        /// <summary>
        /// 执行SQL，返回首个查询结果
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public object ExecuteScalar(string sql)
        {
            // A null argument keeps the command text that is already set, so this can also re-run
            // the previous statement.
            if (sql != null)
                this.Command.CommandText = sql;
            return ExecuteScalar();
        }

        /// <summary>
        /// 执行SQL，返回首个查询结果
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public async Task<object> ExecuteScalarAsync(string sql)
        {
            if (sql != null)
                this.Command.CommandText = sql;
            return await ExecuteScalarAsync();
        }

        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="sql">Sql</param>
        /// <returns></returns>
        public int ExecuteNonQuery(string sql)
        {
            // Unlike ExecuteScalar(string), this assigns the argument even when it is null.
            this.CommandText = sql;
            return ExecuteNonQuery();
        }
        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="sql">Sql</param>
        /// <returns></returns>
        public async Task<int> ExecuteNonQueryAsync(string sql)
        {
            this.CommandText = sql;
            return await ExecuteNonQueryAsync();
        }

        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <returns>受影响行数</returns>
        public int ExecuteNonQuery()
        {
            // Returns 0 when no command text is set, so 0 can mean either that nothing ran or that
            // no rows were affected.
            if (!string.IsNullOrEmpty(this.CommandText))
            {
                if (conn.State == System.Data.ConnectionState.Closed)
                {
                    conn.Open();
                    try
                    {
                        return Command.ExecuteNonQuery();
                    }
                    finally
                    {
                        // Closes only a connection this call opened itself; a connection that was
                        // already open is left as it was.
                        conn.Close();
                    }
                }
                else
                {
                    return Command.ExecuteNonQuery();
                }
            }
            return 0;
        }
        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <returns>受影响行数</returns>
        public async Task<int> ExecuteNonQueryAsync()
        {
            // Asynchronous form of ExecuteNonQuery, with the same empty-text and open-then-close
            // handling.
            if (!string.IsNullOrEmpty(this.CommandText))
            {
                if (conn.State == System.Data.ConnectionState.Closed)
                {
                    await conn.OpenAsync();
                    try
                    {
                        return await Command.ExecuteNonQueryAsync();
                    }
                    finally
                    {
                        await conn.CloseAsync();
                    }
                }
                else
                {
                    return await Command.ExecuteNonQueryAsync();
                }
            }
            return 0;
        }


        /// <summary>
        /// 执行SQL，并通过DbDataReader获取对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="Reader">数据行处理方法</param>
        /// <returns></returns>
        public T ExecuteReader<T>(Func<DbDataReader, T> Reader)
        {
            // Each row overwrites the previous value, so the result comes from the last row. For
            // example, three rows give the mapping of the third row, and zero rows or empty
            // command text give default(T).
            T entity = default(T);
            if (!string.IsNullOrEmpty(this.CommandText))
            {
                if (conn.State == System.Data.ConnectionState.Closed)
                {
                    // Opened for this call only; the reader is disposed by the using block before
                    // the finally block closes the connection.
                    conn.Open();
                    try
                    {
                        using (DbDataReader sr = this.Command.ExecuteReader(CommandBehavior.Default))
                        {
                            while (sr.Read())
                            {
                                // The caller's delegate reads the current row's columns and builds
                                // the value.
                                entity = Reader.Invoke(sr); //進一步解耦合
                            }
                        }
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
                else
                {
                    using (DbDataReader sr = this.Command.ExecuteReader(CommandBehavior.Default))
                    {
                        while (sr.Read())
                        {
                            entity = Reader.Invoke(sr); //進一步解耦合
                        }
                    }
                }
            }
            return entity;
        }

        /// <summary>
        /// 执行SQL，并通过DbDataReader获取对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="Reader">数据行处理方法</param>
        /// <returns></returns>
        public async Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader)
        {
            // Same rules as ExecuteReader: the last row wins, and default(T) is returned when
            // there are no rows.
            T entity = default(T);
            if (!string.IsNullOrEmpty(this.CommandText))
            {
                if (conn.State == System.Data.ConnectionState.Closed)
                {
                    await conn.OpenAsync();
                    try
                    {
                        using (DbDataReader sr = await this.Command.ExecuteReaderAsync())
                        {
                            while (await sr.ReadAsync())
                            {
                                entity = Reader.Invoke(sr); //進一步解耦合
                            }
                        }
                    }
                    finally
                    {
                        await conn.CloseAsync();
                    }
                }
                else
                {
                    using (DbDataReader sr = await this.Command.ExecuteReaderAsync())
                    {
                        while (await sr.ReadAsync())
                        {
                            entity = Reader.Invoke(sr); //進一步解耦合
                        }
                    }
                }
            }
            return entity;
        }

        /// <summary>
        /// 执行SQL，并通过DbDataReader获取对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="Reader">数据行处理方法</param>
        /// <param name="commandText">Sql</param>
        /// <returns></returns>
        public T ExecuteReader<T>(Func<DbDataReader, T> Reader, string commandText)
        {
            // Replaces the shared command text, then runs it with the existing parameters.
            this.CommandText = commandText;
            return ExecuteReader(Reader);
        }

        /// <summary>
        /// 执行SQL，并通过DbDataReader获取对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="Reader">数据行处理方法</param>
        /// <param name="commandText">Sql</param>
        /// <returns></returns>
        public async Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, string commandText)
        {
            this.CommandText = commandText;
            return await ExecuteReaderAsync(Reader);
        }

        /// <summary>
        /// 执行SQL，并通过DbDataReader获取对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="Reader">数据行处理方法</param>
        /// <returns></returns>
        public List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader)
        {
            // Always returns a list, never null; it stays empty when no command text is set or no
            // rows come back.
            List<T> entityList = new List<T>();
            if (!string.IsNullOrEmpty(this.CommandText))
            {
                if (conn.State == System.Data.ConnectionState.Closed)
                {
                    conn.Open();
                    try
                    {
                        // Uses the cmd field directly; it is not null here because the CommandText
                        // check above already went through the Command getter.
                        using (DbDataReader sr = cmd.ExecuteReader(CommandBehavior.Default))
                        {
                            while (sr.Read())
                            {
                                // One element per row, in the order the reader returns them; for
                                // example, three rows give a list of three.
                                entityList.Add(Reader.Invoke(sr)); //進一步解耦合
                            }
                        }
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
                else
                {
                    using (DbDataReader sr = cmd.ExecuteReader(CommandBehavior.Default))
                    {
                        while (sr.Read())
                        {
                            entityList.Add(Reader.Invoke(sr)); //進一步解耦合
                        }
                    }
                }
            }
            return entityList;
        }

        /// <summary>
        /// 执行SQL，并通过DbDataReader获取对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="Reader">数据行处理方法</param>
        /// <returns></returns>
        public async Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader)
        {
            // Asynchronous form of ExecuteReaderList, with the same rules for empty lists and
            // connection handling.
            List<T> list = new List<T>();
            if (!string.IsNullOrEmpty(this.CommandText))
            {
                if (conn.State == System.Data.ConnectionState.Closed)
                {
                    await conn.OpenAsync();
                    try
                    {
                        using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                        {
                            while (await sr.ReadAsync())
                            {
                                list.Add(Reader.Invoke(sr)); //進一步解耦合
                            }
                        }
                    }
                    finally
                    {
                        await conn.CloseAsync();
                    }
                }
                else
                {
                    using (DbDataReader sr = await cmd.ExecuteReaderAsync())
                    {
                        while (await sr.ReadAsync())
                        {
                            list.Add(Reader.Invoke(sr)); //進一步解耦合
                        }
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// 执行SQL，并通过DbDataReader获取对象集
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="Reader">数据行处理方法</param>
        /// <param name="commandText">Sql</param>
        /// <returns></returns>
        public List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader, string commandText)
        {
            // Replaces the shared command text, then collects every row using the existing
            // parameters.
            this.CommandText = commandText;
            return ExecuteReaderList(Reader);
        }
        /// <summary>
        /// 执行SQL，并通过DbDataReader获取对象集
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="Reader">数据行处理方法</param>
        /// <param name="commandText">Sql</param>
        /// <returns></returns>
        public async Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, string commandText)
        {
            this.CommandText = commandText;
            return await ExecuteReaderListAsync(Reader);
        }
        #endregion

        #region 释放方法
        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            // Releases the shared command first, then the transaction, then the extra commands,
            // and finally the connection.
            if (cmd != null)
                cmd.Dispose();
            trans?.Dispose();
            others?.ForEach(other => other.Dispose());
            // Closes an open connection before disposing it, including one left open by
            // BeginTransaction.
            if (conn != null && conn.State == System.Data.ConnectionState.Open)
            {
                conn.Close();
            }
            conn?.Dispose();
        }

        /// <summary>
        /// 异步释放
        /// </summary>
        /// <returns></returns>
        public async Task DisposeAsync()
        {
            // Asynchronous release in the same order as Dispose.
            if (cmd != null)
                await cmd.DisposeAsync();
            if (trans != null)
                await trans.DisposeAsync();
            // The extra commands are disposed synchronously even in this asynchronous path.
            others?.ForEach(other => other.Dispose());
            if (conn != null && conn.State == System.Data.ConnectionState.Open)
            {
                await conn.CloseAsync();
            }
            if (conn != null)
                await conn.DisposeAsync();
        }
        #endregion

        #endregion
    }
}
