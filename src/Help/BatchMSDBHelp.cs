/*
 * Wraps one SqlConnection and one lazily created SqlCommand so a caller can set command text and
 * parameters, then run scalar, non-query or reader calls, optionally inside a single transaction.
 * Each execute method opens the connection only if it is Closed and closes it again afterwards; it
 * leaves a connection in any other state as it is. Because BeginTransaction opens the connection,
 * every later call runs on that same open connection and transaction. Extra commands from
 * CreateNewCommand share the connection and receive the transaction. Dispose or DisposeAsync
 * releases the command, transaction, extra commands and connection together.
 */
using FrameSDK.Configs;
using Microsoft.Data.SqlClient;

using NpgsqlTypes;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace FrameSDK.Help;
/// <summary>
/// Sql DB批量执行功能
/// </summary>
public class BatchMSDBHelp : IBatchDBHelp, IDisposable
{
    /// <summary>
    /// Fixed at construction and read only when Connection first builds conn.
    /// </summary>
    private readonly string connStr;
    /// <summary>
    /// Created on the first read of Connection and reused for the life of the object, so its open
    /// or closed state carries over from one call to the next.
    /// </summary>
    private SqlConnection conn;
    /// <summary>
    /// The main command, created on the first read of Command; CommandText, Parameters, the
    /// AddParameter overloads and every Execute method act on it.
    /// </summary>
    private SqlCommand cmd;
    /// <summary>
    /// Null until BeginTransaction or BeginTransactionAsync runs; while it is null, Commit,
    /// Rollback and their async forms do nothing.
    /// </summary>
    private SqlTransaction trans;

    //其他的Command
    private List<DbCommand> others = null;

    /// <summary>
    /// FrameConfig.DefaultConnectionString is read once here, so a later change to it does not
    /// reach this instance.
    /// </summary>
    public BatchMSDBHelp()
    {
        connStr = FrameConfig.DefaultConnectionString;
    }

    /// <summary>
    /// The string is stored as given and is not parsed until Connection constructs the
    /// SqlConnection from it.
    /// </summary>
    public BatchMSDBHelp(string connectionString)
    {
        connStr = connectionString;
    }


    /// <summary>
    /// 关联的数据库连接
    /// </summary>
    public SqlConnection Connection
    {
        get
        {
            // Built only once, so every command created by this object points at the same
            // connection instance.
            if (conn == null)
            {
                //获取连接字符串
                conn = new SqlConnection(connStr);
            }

            return conn;
        }
    }

    /// <summary>
    /// 命令
    /// </summary>
    public SqlCommand Command
    {
        get
        {
            if (cmd == null)
            {
                cmd = new SqlCommand();
            }

            // This is checked on every read, not only at creation, so a command whose Connection
            // was cleared through GetCommand is reattached to this object's connection.
            if (cmd.Connection == null)
            {
                cmd.Connection = Connection;
            }

            return cmd;
        }
    }

    /// <inheritdoc/>
    public DbCommand CreateNewCommand()
    {
        if (others == null)
        {
            others = new List<DbCommand>();
        }

        // A command made before any transaction gets a null Transaction here, and BeginTransaction
        // later assigns the new one by looping over others; a command made after BeginTransaction
        // receives trans directly.
        var cmd = new SqlCommand()
        {
            Connection = Connection,
            Transaction = trans
        };

        // Kept in others so that BeginTransaction can update its Transaction and Dispose can
        // release it.
        others.Add(cmd);

        return cmd;
    }

    /// <inheritdoc/>
    public DbCommand GetCommand()
    {
        // Returns the shared main command, not a copy, so changes made through it are seen by
        // CommandText, Parameters and the Execute methods.
        return Command;
    }

    /// <inheritdoc/>
    public string CommandText
    {
        get
        {
            return Command.CommandText;
        }

        set
        {
            Command.CommandText = value;
        }
    }

    /// <inheritdoc/>
    public DbTransaction BeginTransaction()
    {
        // Only a Closed connection is opened; the Execute methods then find it open and leave it
        // open for the rest of the transaction.
        if (Connection.State == ConnectionState.Closed)
        {
            Connection.Open();
        }

        trans = Connection.BeginTransaction();
        // SqlClient refuses to run a command that lacks the pending transaction on that
        // transaction's connection, so the main command must carry it.
        Command.Transaction = trans;

        //其它命令事务设置
        if (others != null && others.Count > 0)
        {
            foreach (var other in others)
            {
                other.Transaction = trans;
            }
        }

        return trans;
    }

    /// <inheritdoc/>
    public async Task<DbTransaction> BeginTransactionAsync()
    {
        // Same order of steps as BeginTransaction; only the opening is awaited, and the
        // transaction itself starts synchronously.
        if (Connection.State == ConnectionState.Closed)
        {
            await Connection.OpenAsync();
        }
        trans = Connection.BeginTransaction();
        Command.Transaction = trans;

        //其它命令事务设置
        if (others != null && others.Count > 0)
        {
            foreach (var other in others)
            {
                other.Transaction = trans;
            }
        }

        return trans;
    }


    /// <inheritdoc/>
    public void Commit()
    {
        // Without an earlier BeginTransaction this is a no-op, so statements that were already
        // auto-committed are unaffected.
        if (trans != null)
        {
            trans.Commit();
        }
    }

    /// <inheritdoc/>
    public async Task CommitAsync()
    {
        if (trans != null)
        {
            await trans.CommitAsync();
        }
    }

    /// <inheritdoc/>
    public void Rollback()
    {
        // Does nothing when no transaction was started.
        if (trans != null)
        {
            trans.Rollback();
        }
    }

    /// <inheritdoc/>
    public async Task RollbackAsync()
    {
        if (trans != null)
        {
            await trans.RollbackAsync();
        }
    }

    /// <inheritdoc/>
    public DbParameterCollection Parameters => Command.Parameters;

    /// <inheritdoc/>
    public void AddParameter(string name, SqlDbType dbtype)
    {
        // The value is set to DBNull.Value, so the parameter sends a database NULL until the
        // caller assigns a Value.
        Command.Parameters.Add(name, dbtype).Value = DBNull.Value;
    }

    /// <summary>
    /// The body is empty, so nothing is added to the command; the Obsolete attribute makes the
    /// compiler warn each caller.
    /// </summary>
    [Obsolete("SqlServer无该方法")]
    public void AddParameter(string name, NpgsqlDbType dbtype)
    {

    }

    [Obsolete("SqlServer无该方法")]
    public void AddParameter(string name, NpgsqlDbType dbtype, object value)
    {

    }

    public void AddParameter(DbParameter param)
    {
        // Adds only to the main command, not to commands created by CreateNewCommand.
        Command.Parameters.Add(param);
    }

    public void AddParameter(DbParameter[] parameters)
    {
        // Elements are added in array order; a null array throws as soon as the foreach starts.
        foreach (var item in parameters)
        {
            Command.Parameters.Add(item);
        }
    }

    public void ClearParameters()
    {
        // The main command is reused between statements, so parameters from an earlier call stay
        // attached until they are cleared here.
        Command.Parameters.Clear();
    }

    /// <inheritdoc/>
    public object ExecuteScalar()
    {
        // Reading CommandText runs the Command getter, which creates cmd and, while cmd has no
        // Connection, attaches Connection and so creates conn before conn.State is read. Null or
        // empty text returns null without any database call.
        if (CommandText != null && !string.IsNullOrEmpty(CommandText))
        {
            // A Closed connection is opened just for this call and closed in finally, even when
            // execution throws; an open connection, such as one inside a transaction, is used as
            // it is and left open.
            if (conn.State == ConnectionState.Closed)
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
                return Command.ExecuteScalar();
            }
        }

        return null;
    }

    /// <inheritdoc/>
    public async Task<object> ExecuteScalarAsync()
    {
        // Follows the same open-or-reuse rule as ExecuteScalar, awaiting each step.
        if (CommandText != null && !string.IsNullOrEmpty(CommandText))
        {
            if (conn.State == ConnectionState.Closed)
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


    /// <inheritdoc/>
    public object ExecuteScalar(string sql)
    {
        // A null sql keeps the previous CommandText, so the earlier statement runs again. An empty
        // string is assigned, and ExecuteScalar then returns null.
        if (sql != null)
        {
            Command.CommandText = sql;
        }

        return ExecuteScalar();
    }

    /// <inheritdoc/>
    public async Task<object> ExecuteScalarAsync(string sql)
    {
        if (sql != null)
        {
            Command.CommandText = sql;
        }

        return await ExecuteScalarAsync();
    }

    /// <inheritdoc/>
    public int ExecuteNonQuery(string sql)
    {
        // Unlike the ExecuteScalar overload, the text is assigned even when it is null.
        CommandText = sql;
        return ExecuteNonQuery();
    }

    /// <inheritdoc/>
    public async Task<int> ExecuteNonQueryAsync(string sql)
    {
        CommandText = sql;
        return await ExecuteNonQueryAsync();
    }

    /// <inheritdoc/>
    public int ExecuteNonQuery()
    {
        // Null or empty text returns 0 without running anything, so a 0 result can also mean the
        // statement was skipped.
        if (CommandText != null && !string.IsNullOrEmpty(CommandText))
        {
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
                try
                {
                    return Command.ExecuteNonQuery();
                }
                finally
                {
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

    /// <inheritdoc/>
    public async Task<int> ExecuteNonQueryAsync()
    {
        if (CommandText != null && !string.IsNullOrEmpty(CommandText))
        {
            if (conn.State == ConnectionState.Closed)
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

    /// <inheritdoc/>
    public T? ExecuteReader<T>(Func<DbDataReader, T> Reader)
    {
        // Stays default(T) when the text is empty or the query returns no rows.
        T? entity = default;
        if (CommandText != null && !string.IsNullOrEmpty(CommandText))
        {
            if (Connection.State == ConnectionState.Closed)
            {
                conn.Open();

                try
                {
                    using (var sqlReader = Command.ExecuteReader())
                    {
                        // Each row overwrites entity. With three rows, the callback runs three
                        // times and the third result is returned.
                        while (sqlReader.Read())
                        {
                            entity = Reader.Invoke(sqlReader);
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
            else //当前连接正在使用时，直接读取
            {
                using (var sqlReader = Command.ExecuteReader())
                {
                    while (sqlReader.Read())
                    {
                        entity = Reader.Invoke(sqlReader);
                    }
                }
            }
        }

        return entity;
    }

    /// <inheritdoc/>
    public async Task<T?> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader)
    {
        // Async form of the single-result reader; as in the sync form, only the result from the
        // last row read is kept.
        T? entity = default;
        if (CommandText != null && !string.IsNullOrEmpty(CommandText))
        {
            if (Connection.State == ConnectionState.Closed)
            {
                await conn.OpenAsync();

                try
                {
                    using (var sqlReader = await Command.ExecuteReaderAsync())
                    {
                        while (await sqlReader.ReadAsync())
                        {
                            entity = Reader.Invoke(sqlReader);
                        }
                    }
                }
                finally
                {
                    await conn.CloseAsync();
                }
            }
            else //当前连接正在使用时，直接读取
            {
                using (var sqlReader = await Command.ExecuteReaderAsync())
                {
                    while (await sqlReader.ReadAsync())
                    {
                        entity = Reader.Invoke(sqlReader);
                    }
                }
            }
        }

        return entity;
    }

    /// <inheritdoc/>
    public T? ExecuteReader<T>(Func<DbDataReader, T> Reader, string commandText)
    {
        // The main command keeps this text, so later calls that take no text run it again.
        CommandText = commandText;
        return ExecuteReader(Reader);
    }

    /// <inheritdoc/>
    public async Task<T?> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, string commandText)
    {
        CommandText = commandText;
        return await ExecuteReaderAsync(Reader);
    }

    /// <inheritdoc/>
    public List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader)
    {
        // The method returns this empty list, never null, when the text is empty or no rows come
        // back.
        List<T> list = new List<T>();
        if (CommandText != null && !string.IsNullOrEmpty(CommandText))
        {
            if (Connection.State == ConnectionState.Closed)
            {
                conn.Open();

                try
                {
                    // The field cmd is used directly because the CommandText check above has
                    // already created it through the Command getter.
                    using (var sqlReader = cmd.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            // Adds one element per row in reader order: three rows give three
                            // callback calls and a list of three results.
                            list.Add(Reader.Invoke(sqlReader));
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
            else //当前连接正在使用时，直接读取
            {
                using (var sqlReader = cmd.ExecuteReader())
                {
                    while (sqlReader.Read())
                    {
                        list.Add(Reader.Invoke(sqlReader));
                    }
                }
            }
        }

        return list;
    }

    /// <inheritdoc/>
    public async Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader)
    {
        // Async form of the list reader, with the same empty-list result for empty text or no
        // rows.
        List<T> list = new List<T>();
        if (CommandText != null && !string.IsNullOrEmpty(CommandText))
        {
            if (Connection.State == ConnectionState.Closed)
            {
                await conn.OpenAsync();

                try
                {
                    using (var sqlReader = await cmd.ExecuteReaderAsync())
                    {
                        while (await sqlReader.ReadAsync())
                        {
                            list.Add(Reader.Invoke(sqlReader));
                        }
                    }
                }
                finally
                {
                    await conn.CloseAsync();
                }
            }
            else //当前连接正在使用时，直接读取
            {
                using (var sqlReader = await cmd.ExecuteReaderAsync())
                {
                    while (await sqlReader.ReadAsync())
                    {
                        list.Add(Reader.Invoke(sqlReader));
                    }
                }
            }
        }

        return list;
    }

    /// <inheritdoc/>
    public List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader, string commandText)
    {
        CommandText = commandText;
        return ExecuteReaderList(Reader);
    }

    /// <inheritdoc/>
    public async Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, string commandText)
    {
        CommandText = commandText;
        return await ExecuteReaderListAsync(Reader);
    }

    #region 释放

    /// <summary>
    /// Releases the main command, the transaction, every command from CreateNewCommand and then the
    /// connection. The fields keep their references, so Connection and Command afterwards return
    /// the disposed objects.
    /// </summary>
    public void Dispose()
    {
        if (cmd != null)
        {
            cmd.Dispose();
        }

        // In SqlClient, disposing a transaction that was not committed rolls it back.
        trans?.Dispose();
        others?.ForEach(other => other.Dispose());

        if (conn != null)
        {
            // The connection is closed only when it is Open, and disposed in any state.
            if (conn.State == ConnectionState.Open)
            {
                conn.Close();
            }

            conn.Dispose();
        }
    }

    /// <summary>
    /// Awaits disposal of the command, transaction and connection, but the extra commands are
    /// disposed synchronously through ForEach.
    /// </summary>
    public async Task DisposeAsync()
    {
        if (cmd != null)
        {
            await cmd.DisposeAsync();
        }

        if (trans != null)
        {
            await trans.DisposeAsync();
        }

        others?.ForEach(other => other.Dispose());

        if (conn != null)
        {
            // An open connection is closed before it is disposed; a connection in any other state
            // is disposed directly.
            if (conn.State == ConnectionState.Open)
            {
                await conn.CloseAsync();
            }

            await conn.DisposeAsync();
        }
    }
    #endregion

}
