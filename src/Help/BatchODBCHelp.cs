/*
 * Wraps one OdbcConnection and one lazily created OdbcCommand so a caller can set command text and
 * parameters and run scalar, non-query or reader calls through an ODBC driver, optionally inside
 * one transaction. Each execute method opens the connection only when it is Closed and closes it
 * afterwards; a connection in any other state is reused and left as it is. BeginTransaction opens
 * the connection, so later calls share it and its transaction until Commit or Rollback. Commands
 * from CreateNewCommand share the connection and receive the transaction. Dispose or DisposeAsync
 * releases all of these objects together.
 */
using FrameSDK.Configs;

using NpgsqlTypes;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Threading.Tasks;

namespace FrameSDK.Help;
/// <summary>
/// Odbc DB相关
/// </summary>
public class BatchODBCHelp : IBatchDBHelp, IDisposable
{
    /// <summary>
    /// Set once at construction; read only when Connection first builds conn.
    /// </summary>
    private readonly string connStr;
    /// <summary>
    /// Created on the first read of Connection and then reused, so its open state persists across
    /// calls and every command here shares it.
    /// </summary>
    private OdbcConnection conn;
    /// <summary>
    /// The main command, created on the first read of Command; the text, parameter and Execute
    /// members all work on it.
    /// </summary>
    private OdbcCommand cmd;
    /// <summary>
    /// Assigned by BeginTransaction or BeginTransactionAsync; while it is null, Commit and Rollback
    /// in both forms do nothing.
    /// </summary>
    private OdbcTransaction trans;

    //其他的Command
    private List<DbCommand> others = null;
    /// <summary>
    /// 构造函数
    /// </summary>
    public BatchODBCHelp()
    {
        // FrameConfig.DefaultOdbcConnectionString is read once here, so a later change to that
        // setting does not affect this instance.
        connStr = FrameConfig.DefaultOdbcConnectionString;
    }

    /// <summary>
    /// Stored as given; the string is first used when Connection constructs the OdbcConnection.
    /// </summary>
    public BatchODBCHelp(string connectionString)
    {
        connStr = connectionString;
    }


    /// <summary>
    /// 关联的数据库连接
    /// </summary>
    public OdbcConnection Connection
    {
        get
        {
            // Built only once, so repeated reads return the same instance.
            if (conn == null)
            {
                //获取连接字符串
                conn = new OdbcConnection(connStr);
            }

            return conn;
        }
    }

    /// <summary>
    /// 命令
    /// </summary>
    public OdbcCommand Command
    {
        get
        {
            if (cmd == null)
            {
                cmd = new OdbcCommand();
            }

            // This check runs on every read, so a command whose Connection was cleared through
            // GetCommand is attached to this object's connection again.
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


        // Before any transaction, trans is null here and BeginTransaction assigns the real one
        // later through others; after BeginTransaction, the current trans is set at creation.
        var cmd = new OdbcCommand()
        {
            Connection = Connection,
            Transaction = trans
        };

        // Tracked so that BeginTransaction can set its Transaction and Dispose can release it.
        others.Add(cmd);

        return cmd;
    }

    /// <inheritdoc/>
    public DbCommand GetCommand()
    {
        // Returns the shared main command itself, so changes made through it affect later Execute
        // calls.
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
        // Only a Closed connection is opened; afterwards the Execute methods see it open and do
        // not close it, which keeps the transaction alive between statements.
        if (Connection.State == ConnectionState.Closed)
        {
            Connection.Open();
        }

        trans = Connection.BeginTransaction();
        // Assigned so that the main command runs inside the transaction just started.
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
        // Same steps as BeginTransaction, with only the opening awaited.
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
        // A no-op when BeginTransaction was never called.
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
        // Does nothing when no transaction exists.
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
        // The value is set to DBNull.Value right after adding, so the parameter holds a database
        // NULL until the caller sets one.
        Command.Parameters.Add(name, dbtype).Value = DBNull.Value;
    }

    /// <summary>
    /// The body is empty, so no parameter is added; the Obsolete attribute makes the compiler warn
    /// at each call.
    /// </summary>
    [Obsolete("ODBC无该方法")]
    public void AddParameter(string name, NpgsqlDbType dbtype)
    {

    }

    [Obsolete("ODBC无该方法")]
    public void AddParameter(string name, NpgsqlDbType dbtype, object value)
    {

    }

    public void AddParameter(DbParameter param)
    {
        // Goes to the main command only; commands from CreateNewCommand keep their own parameters.
        Command.Parameters.Add(param);
    }

    public void AddParameter(DbParameter[] parameters)
    {
        // Adds the elements in array order; a null array throws when the loop starts.
        foreach (var item in parameters)
        {
            Command.Parameters.Add(item);
        }
    }

    public void ClearParameters()
    {
        // Parameters stay on the reused main command across statements until they are cleared
        // here.
        Command.Parameters.Clear();
    }

    /// <inheritdoc/>
    public object ExecuteScalar()
    {
        // Reading CommandText goes through the Command getter, which creates cmd and, while cmd
        // has no Connection, attaches Connection and so creates conn before conn.State is read.
        // Null or empty text returns null without any database call.
        if (CommandText != null && !string.IsNullOrEmpty(CommandText))
        {
            // When the connection is Closed, it is opened for this call only and closed in
            // finally, even on an exception; any other state is reused and left unchanged.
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
        // Async version with the same rules: empty text gives null, and a Closed connection is
        // opened and then closed again.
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
        // A null sql leaves the earlier CommandText in place, which then runs again; an empty
        // string is assigned and leads to a null result.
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
        // The text is assigned unconditionally, including null, unlike the ExecuteScalar overload.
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
        // Empty or null text yields 0 without execution, so 0 does not by itself show that a
        // statement ran.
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
        // Remains default(T) when the text is empty or the result has no rows.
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
                        // Every row replaces entity. For rows A, B and C, the callback runs three
                        // times and the result for C is returned.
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
        // Async form; only the result built from the last row read is returned.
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
        // The text stays on the main command for later calls that take no text.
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
        // Returned empty, never null, when the text is empty or no rows are read.
        List<T> list = new List<T>();
        if (CommandText != null && !string.IsNullOrEmpty(CommandText))
        {
            if (Connection.State == ConnectionState.Closed)
            {
                conn.Open();

                try
                {
                    // Reads the field cmd directly; the CommandText check above has already
                    // created it through the Command getter.
                    using (var sqlReader = cmd.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            // Adds one element per row in reader order, so two rows give a list of
                            // two results.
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
        // Async list reader with the same empty-list outcome for empty text or no rows.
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
    /// Disposes the main command, the transaction, each command from CreateNewCommand and finally
    /// the connection. The fields are not reset, so Connection and Command afterwards return the
    /// disposed objects.
    /// </summary>
    public void Dispose()
    {
        if (cmd != null)
        {
            cmd.Dispose();
        }

        trans?.Dispose();
        others?.ForEach(other => other.Dispose());

        if (conn != null)
        {
            // The connection is closed only while it is Open, and disposed in any state.
            if (conn.State == ConnectionState.Open)
            {
                conn.Close();
            }

            conn.Dispose();
        }
    }

    /// <summary>
    /// Awaits disposal of the command, transaction and connection, while the extra commands are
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
            // Closed first only when open; the connection is then disposed whatever its state.
            if (conn.State == ConnectionState.Open)
            {
                await conn.CloseAsync();
            }

            await conn.DisposeAsync();
        }
    }
    #endregion
}
