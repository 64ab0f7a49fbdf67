/*
 * Contract for running several commands over one connection. A current command is exposed through
 * GetCommand, CommandText and Parameters. The overloads take either explicit SQL text or no text
 * at all.
 */
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace FrameSDK.Help
{
    /// <summary>
    /// Several commands on one connection, in one transaction once it is begun; shared by
    /// BatchPGDBHelp, BatchMSDBHelp and BatchODBCHelp.
    /// </summary>
    public interface IBatchDBHelp : IDisposable
    {
        DbCommand CreateNewCommand();
        DbCommand GetCommand();
        string CommandText { get; set; }

        DbTransaction BeginTransaction();
        Task<DbTransaction> BeginTransactionAsync();
        void Commit();
        Task CommitAsync();
        void Rollback();
        Task RollbackAsync();

        DbParameterCollection Parameters { get; }
        void AddParameter(string name, SqlDbType dbtype);
        /// <summary>
        /// Both SqlDbType and NpgsqlDbType overloads are on the one interface, so the caller picks
        /// the one that matches the database the batch was opened on.
        /// </summary>
        void AddParameter(string name, NpgsqlDbType dbtype);
        void AddParameter(string name, NpgsqlDbType dbtype, object value);
        void AddParameter(DbParameter param);
        void AddParameter(DbParameter[] parameters);
        void ClearParameters();

        object ExecuteScalar();
        Task<object> ExecuteScalarAsync();
        /// <summary>
        /// The parameterless overloads take no text, so they depend on CommandText and Parameters
        /// being set beforehand.
        /// </summary>
        object ExecuteScalar(string sql);
        Task<object> ExecuteScalarAsync(string sql);
        int ExecuteNonQuery(string sql);
        Task<int> ExecuteNonQueryAsync(string sql);
        int ExecuteNonQuery();
        Task<int> ExecuteNonQueryAsync();

        /// <summary>
        /// Returns T? so the result may be default. The List forms collect the callback's results
        /// into a list.
        /// </summary>
        T? ExecuteReader<T>(Func<DbDataReader, T> Reader);
        Task<T?> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader);
        T? ExecuteReader<T>(Func<DbDataReader, T> Reader, string commandText);
        Task<T?> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, string commandText);
        List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader);
        Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader);
        List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader, string commandText);
        Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, string commandText);

        /// <summary>
        /// This is a plain method, not IAsyncDisposable, so await using does not call it; callers
        /// must await it themselves.
        /// </summary>
        Task DisposeAsync();
    }
}
