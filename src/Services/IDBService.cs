/*
 * Database access contract, with a PostgreSQL or SQL Server implementation chosen in AddFrameSDK.
 * It runs raw SQL in scalar, non-query, reader and list forms, each with overloads for no, one or
 * many parameters. It also calls database routines keyed by user and table name for page init,
 * search, detail, save and delete. ILogDBService is registered separately for the log database, so
 * both can be injected side by side. IODBCService declares no members of its own.
 */
using FrameSDK.Help;
using FrameSDK.Results;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace FrameSDK.Services
{
    /// <summary>
    /// SQL access to one database, shared by PGDBService, MSDBService and ODBCService.
    /// </summary>
    public interface IDBService
    {
        string DBType { get; }
        string ConnectionString { get; }
        DbConnection NewDefaultConnection { get; }

        /// <summary>
        /// The overload that takes a connection string lets a batch run against a database other
        /// than this service's own ConnectionString.
        /// </summary>
        IBatchDBHelp GetBatchDB();
        IBatchDBHelp GetBatchDB(string connectionString);
        /// <summary>
        /// The outcome is an Exception value, so the caller inspects what is returned.
        /// </summary>
        Exception TestDB();

        int ExecuteNonQuery(string commandText);
        int ExecuteNonQuery(string commandText, DbParameter[] commandParameters);
        int ExecuteNonQuery(string commandText, DbParameter commandParameter);
        Task<int> ExecuteNonQueryAsync(string commandText);
        /// <summary>
        /// With a single DbParameter argument, C# picks the overload that takes one DbParameter
        /// over this params form, because the non-expanded form wins the tie.
        /// </summary>
        Task<int> ExecuteNonQueryAsync(string commandText, params DbParameter[] commandParameters);
        /// <summary>
        /// CommandType lets commandText name a stored procedure instead of SQL text.
        /// </summary>
        Task<int> ExecuteNonQueryAsync(string commandText, DbParameter[] commandParameters, CommandType xtype);
        Task<int> ExecuteNonQueryAsync(string commandText, DbParameter[] commandParameters, CommandType xtype, int timeout);
        Task<int> ExecuteNonQueryAsync(string commandText, DbParameter commandParameter);

        object ExecuteScalar(string commandText);
        object ExecuteScalar(string commandText, DbParameter[] commandParameters);
        object ExecuteScalar(string commandText, DbParameter commandParameters);
        Task<object> ExecuteScalarAsync(string commandText);
        /// <summary>
        /// The timeout overloads set the command's time limit for that call only.
        /// </summary>
        Task<object> ExecuteScalarAsync(string commandText, int timeout);
        Task<object> ExecuteScalarAsync(string commandText, params DbParameter[] commandParameters);
        Task<object> ExecuteScalarAsync(string commandText, DbParameter[] commandParameters, int timeout);
        Task<object> ExecuteScalarAsync(string commandText, DbParameter commandParameters);
        Task<object> ExecuteScalarAsync(string commandText, DbParameter commandParameters, int timeout);
        Task<object> ExecuteScalarAsync(DbCommand cmd);

        T ExecuteReader<T>(Func<DbDataReader, T> Reader, string commandText);
        T ExecuteReader<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters);
        T ExecuteReader<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters);
        Task ExecuteReaderAsync(Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText);
        Task ExecuteReaderAsync(Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText, DbParameter[] commandParameters);
        Task ExecuteReaderAsync(Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText, DbParameter commandParameters);
        /// <summary>
        /// Overloads that take a DbCommand run a command the caller built, with its own text and
        /// parameters.
        /// </summary>
        Task ExecuteReaderAsync(Action<DbDataReader> Reader, DbCommand cmd);
        Task ExecuteReaderAsync(Action<DbDataReader> Reader, string commandText);
        Task ExecuteReaderAsync(Action<DbDataReader> Reader, string commandText, DbParameter[] commandParameters);
        Task ExecuteReaderAsync(Action<DbDataReader> Reader, string commandText, DbParameter commandParameters);
        Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, DbCommand cmd);
        Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, string commandText);
        Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters);
        Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters);

        List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader, string commandText);
        List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters);
        List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters);
        Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, DbCommand cmd);
        Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, string commandText);
        Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters);
        Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters);

        /// <summary>
        /// These calls pass user numbers, names and JSON text to the database's own routines and
        /// return their text. The exception is SaveAsync, which returns a SaveResult.
        /// </summary>
        Task<string> GetPageInitAsync(string userNo, string serviceName);
        Task<string> SearchAsync(string UserNo, string Searcher, string Filter);
        Task<string> DetailAsync(string UserNo, string Table, int actionType, string data);
        /// <summary>
        /// BaseServiceX passes _serviceName, or the request's controller name, as Table. It passes
        /// (int)ActionType as actionType, then returns the SaveResult through ToJsonResult.
        /// </summary>
        Task<SaveResult> SaveAsync(string UserNo, string UserName, string Table, int actionType, string data);
        Task<string> DeleteAsync(string UserNo, string UserName, string table, string searcher, string data);
    }

    /// <summary>
    /// Marks the IDBService of the log database.
    /// </summary>
    public interface ILogDBService : IDBService
    {
    }

    /// <summary>
    /// Marks the IDBService that reaches its database over ODBC.
    /// </summary>
    public interface IODBCService
    {
    }
}
