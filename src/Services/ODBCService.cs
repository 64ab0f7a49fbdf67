/*
 * Adapts the generic database-service contract to an ODBC connection string. Most Execute members
 * are one-line forwards that add the stored connection string and pass their arguments to the
 * static ODBCHelp methods, which handle the connection work. The business methods build SQL text
 * or a procedure name from a caller's page, searcher or table name. They bind values to positional
 * ? markers or procedure parameters and turn SQL NULL results or outputs into null. The connection
 * string is the only state kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Threading.Tasks;
using FrameSDK.Configs;
using FrameSDK.Help;
using FrameSDK.Results;

namespace FrameSDK.Services
{
    public class ODBCService : IODBCService, IDBService
    {
        /// <summary>
        /// Set once in the constructor. Every forward and business call uses it, except the
        /// overload that takes its own connection string.
        /// </summary>
        private readonly string _connStr;

        /// <summary>
        /// Reports "MSSQL", the same value MSUserService gives, even though access goes through
        /// ODBC.
        /// </summary>
        public string DBType => "MSSQL";
        public string ConnectionString => _connStr;
        /// <summary>
        /// Each read creates a new, unopened OdbcConnection that is not stored. The caller owns it
        /// and must open and dispose it.
        /// </summary>
        public DbConnection NewDefaultConnection => new OdbcConnection(_connStr);

        public ODBCService(string connectionString)
        {
            // A null argument falls back to FrameConfig.DefaultConnectionString; an empty string
            // is kept as given.
            _connStr = connectionString ?? FrameConfig.DefaultConnectionString;
        }

        // ----------------------------------------------------------------
        // Batch DB
        // ----------------------------------------------------------------
        public IBatchDBHelp GetBatchDB() => new BatchODBCHelp(_connStr);
        /// <summary>
        /// Each call returns a fresh BatchODBCHelp. This overload targets the given connection
        /// string instead of the stored one.
        /// </summary>
        public IBatchDBHelp GetBatchDB(string connectionString) => new BatchODBCHelp(connectionString);

        // ----------------------------------------------------------------
        // Test / basic execute
        // ----------------------------------------------------------------
        public Exception TestDB() => ODBCHelp.Test(_connStr);

        public int ExecuteNonQuery(string commandText)
            => ODBCHelp.ExecuteNonQuery(_connStr, commandText);

        /// <summary>
        /// The array and single-parameter forms reach separate ODBCHelp overloads. ODBC matches ?
        /// markers by position, not by name, so parameters must be listed in marker order.
        /// </summary>
        public int ExecuteNonQuery(string commandText, DbParameter[] commandParameters)
            => ODBCHelp.ExecuteNonQuery(_connStr, commandText, commandParameters);

        public int ExecuteNonQuery(string commandText, DbParameter commandParameter)
            => ODBCHelp.ExecuteNonQuery(_connStr, commandText, commandParameter);

        // ----------------------------------------------------------------
        // Async execute
        // ----------------------------------------------------------------
        public async Task<int> ExecuteNonQueryAsync(string commandText)
            => await ODBCHelp.ExecuteNonQueryAsync(_connStr, commandText);

        /// <summary>
        /// params lets callers list parameters inline. With none given, the array is empty rather
        /// than null.
        /// </summary>
        public async Task<int> ExecuteNonQueryAsync(string commandText, params DbParameter[] commandParameters)
            => await ODBCHelp.ExecuteNonQueryAsync(_connStr, commandText, commandParameters);

        /// <summary>
        /// xtype picks plain text or a stored procedure call. The overload after it also passes a
        /// timeout through unchanged.
        /// </summary>
        public async Task<int> ExecuteNonQueryAsync(string commandText, DbParameter[] commandParameters, CommandType xtype)
            => await ODBCHelp.ExecuteNonQueryAsync(_connStr, commandText, commandParameters, xtype);

        public async Task<int> ExecuteNonQueryAsync(string commandText, DbParameter[] commandParameters, CommandType xtype, int timeout)
            => await ODBCHelp.ExecuteNonQueryAsync(_connStr, commandText, commandParameters, xtype, timeout);

        public async Task<int> ExecuteNonQueryAsync(string commandText, DbParameter commandParameter)
            => await ODBCHelp.ExecuteNonQueryAsync(_connStr, commandText, commandParameter);

        // ----------------------------------------------------------------
        // Scalar
        // ----------------------------------------------------------------
        public object ExecuteScalar(string commandText)
            => ODBCHelp.ExecuteScalar(_connStr, commandText);

        public object ExecuteScalar(string commandText, DbParameter[] commandParameters)
            => ODBCHelp.ExecuteScalar(_connStr, commandText, commandParameters);

        public object ExecuteScalar(string commandText, DbParameter commandParameters)
            => ODBCHelp.ExecuteScalar(_connStr, commandText, commandParameters);

        /// <summary>
        /// Wraps the text in a new OdbcCommand and uses the command overload, so no parameters are
        /// attached.
        /// </summary>
        public async Task<object> ExecuteScalarAsync(string commandText)
            => await ODBCHelp.ExecuteScalarAsync(_connStr, new OdbcCommand(commandText));

        /// <summary>
        /// Takes the same route, with the timeout set on the command's CommandTimeout, which counts
        /// seconds.
        /// </summary>
        public async Task<object> ExecuteScalarAsync(string commandText, int timeout)
            => await ODBCHelp.ExecuteScalarAsync(_connStr, new OdbcCommand(commandText) { CommandTimeout = timeout });

        /// <summary>
        /// Passes -1 for the timeout, as the single-parameter overload without a timeout also does.
        /// Only the timeout overloads pass a caller's value.
        /// </summary>
        public async Task<object> ExecuteScalarAsync(string commandText, params DbParameter[] commandParameters)
            => await ODBCHelp.ExecuteScalarAsync(_connStr, commandText, commandParameters, -1);

        public async Task<object> ExecuteScalarAsync(string commandText, DbParameter[] commandParameters, int timeout)
            => await ODBCHelp.ExecuteScalarAsync(_connStr, commandText, commandParameters, timeout);

        public async Task<object> ExecuteScalarAsync(string commandText, DbParameter commandParameters)
            => await ODBCHelp.ExecuteScalarAsync(_connStr, commandText, commandParameters, -1);

        public async Task<object> ExecuteScalarAsync(string commandText, DbParameter commandParameters, int timeout)
            => await ODBCHelp.ExecuteScalarAsync(_connStr, commandText, commandParameters, timeout);

        /// <summary>
        /// Hands a command the caller built, with whatever text, parameters and timeout it holds,
        /// to ODBCHelp together with the stored connection string.
        /// </summary>
        public async Task<object> ExecuteScalarAsync(DbCommand cmd)
            => await ODBCHelp.ExecuteScalarAsync(_connStr, cmd);

        // ----------------------------------------------------------------
        // Reader (sync)
        // ----------------------------------------------------------------
        public T ExecuteReader<T>(Func<DbDataReader, T> Reader, string commandText)
            => ODBCHelp.ExecuteReader(_connStr, Reader, commandText);

        public T ExecuteReader<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
            => ODBCHelp.ExecuteReader(_connStr, Reader, commandText, commandParameters);

        public T ExecuteReader<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
            => ODBCHelp.ExecuteReader(_connStr, Reader, commandText, commandParameters);

        // ----------------------------------------------------------------
        // ExecuteReaderAsync - void overloads
        // ----------------------------------------------------------------
        public async Task ExecuteReaderAsync(Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText)
            => await ODBCHelp.ExecuteReaderAsync(_connStr, PreAction, Reader, commandText);

        public async Task ExecuteReaderAsync(Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText, DbParameter[] commandParameters)
            => await ODBCHelp.ExecuteReaderAsync(_connStr, PreAction, Reader, commandText, commandParameters);

        public async Task ExecuteReaderAsync(Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText, DbParameter commandParameters)
            => await ODBCHelp.ExecuteReaderAsync(_connStr, PreAction, Reader, commandText, commandParameters);

        public async Task ExecuteReaderAsync(Action<DbDataReader> Reader, DbCommand cmd)
            => await Task.CompletedTask;

        public async Task ExecuteReaderAsync(Action<DbDataReader> Reader, string commandText)
            => await ODBCHelp.ExecuteReaderAsync(_connStr, Reader, commandText);

        public async Task ExecuteReaderAsync(Action<DbDataReader> Reader, string commandText, DbParameter[] commandParameters)
            => await ODBCHelp.ExecuteReaderAsync(_connStr, Reader, commandText, commandParameters);

        public async Task ExecuteReaderAsync(Action<DbDataReader> Reader, string commandText, DbParameter commandParameters)
            => await ODBCHelp.ExecuteReaderAsync(_connStr, Reader, commandText, commandParameters);

        // ----------------------------------------------------------------
        // ExecuteReaderAsync<T>
        // ----------------------------------------------------------------
        public Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, DbCommand cmd)
            => null;

        public async Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, string commandText)
            => await ODBCHelp.ExecuteReaderAsync(_connStr, Reader, commandText);

        public async Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
            => await ODBCHelp.ExecuteReaderAsync(_connStr, Reader, commandText, commandParameters);

        public async Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
            => await ODBCHelp.ExecuteReaderAsync(_connStr, Reader, commandText, commandParameters);

        // ----------------------------------------------------------------
        // ExecuteReaderList<T>
        // ----------------------------------------------------------------
        public List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader, string commandText)
            => ODBCHelp.ExecuteReaderList(_connStr, Reader, commandText);

        public List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
            => ODBCHelp.ExecuteReaderList(_connStr, Reader, commandText, commandParameters);

        public List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
            => ODBCHelp.ExecuteReaderList(_connStr, Reader, commandText, commandParameters);

        public Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, DbCommand cmd)
            => null;

        public async Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, string commandText)
            => await ODBCHelp.ExecuteReaderListAsync(_connStr, Reader, commandText);

        public async Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
            => await ODBCHelp.ExecuteReaderListAsync(_connStr, Reader, commandText, commandParameters);

        public async Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
            => await ODBCHelp.ExecuteReaderListAsync(_connStr, Reader, commandText, commandParameters);

        // ----------------------------------------------------------------
        // Business methods
        // ----------------------------------------------------------------
        public async Task<string> GetPageInitAsync(string userNo, string serviceName)
        {
            // The function name is built from serviceName, with each ] doubled so the name stays
            // inside the brackets. For example, "orders" gives select dbo.[i_orders](?) and "a]b"
            // gives dbo.[i_a]]b](?). A null serviceName gives dbo.[i_](?). Only the user number is
            // bound, to the single ? marker; unlike MSUserService, no app number is sent.
            string sql = $"select dbo.[i_{serviceName?.Replace("]", "]]")}](?)";
            object ret = await ExecuteScalarAsync(sql,
                new OdbcParameter("@user_no", OdbcType.NVarChar) { Value = userNo });
            // SQL NULL becomes null; any other value is cast to string.
            return ret == DBNull.Value ? null : (string)ret;
        }

        public async Task<string> GetRightsAsync(string AppNo, string UserNo, string ServiceName)
        {
            // The markers are filled in array order: app number, user number, page name. Under
            // ODBC the names such as @app_no are only labels.
            string sql = "select dbo.get_user_page_rights(?, ?, ?)";
            object ret = await ExecuteScalarAsync(sql, new OdbcParameter[] {
                new OdbcParameter("@app_no", OdbcType.NVarChar) { Value = AppNo },
                new OdbcParameter("@user_no", OdbcType.NVarChar) { Value = UserNo },
                new OdbcParameter("@menu_name", OdbcType.NVarChar) { Value = ServiceName } });
            return ret == DBNull.Value ? null : (string)ret;
        }

        public async Task<string> SearchAsync(string UserNo, string Searcher, string Filter)
        {
            // The output is sized 8000, so the procedure can return up to that many characters of
            // search result. It starts as DBNull, and a NULL result comes back as null.
            OdbcParameter rs = new OdbcParameter("@rs", OdbcType.NVarChar, 8000)
            { Direction = ParameterDirection.Output, Value = DBNull.Value };
            // The procedure is chosen per searcher, with ] doubled as above, so "user" runs
            // [search_user]. Only the user number, the filter and the output are passed; no app
            // number is sent.
            await ODBCHelp.ExecuteNonQueryAsync(_connStr, "[search_" + Searcher?.Replace("]", "]]") + "]", new OdbcParameter[] {
                new OdbcParameter("@uno", OdbcType.NVarChar) { Value = UserNo },
                new OdbcParameter("@filter", OdbcType.NVarChar) { Value = Filter }, rs },
                CommandType.StoredProcedure);
            return rs.Value == DBNull.Value ? null : (string)rs.Value;
        }

        public async Task<string> DetailAsync(string UserNo, string Table, int actionType, string data)
        {
            // Calls a per-table detail function; for example, Table "order" gives select
            // dbo.[detail_order](?, ?, ?). The three values bind in array order, with actionType
            // sent as an Int.
            string sql = "select dbo.[detail_" + Table?.Replace("]", "]]") + "](?, ?, ?) ";
            object ret = await ExecuteScalarAsync(sql, new OdbcParameter[] {
                new OdbcParameter("@xuser", OdbcType.NVarChar) { Value = UserNo },
                new OdbcParameter("@xaction", OdbcType.Int) { Value = actionType },
                new OdbcParameter("@xdt", OdbcType.NVarChar) { Value = data } });
            return ret == DBNull.Value ? null : (string)ret;
        }

        public async Task<SaveResult> SaveAsync(string UserNo, string UserName, string Table, int actionType, string data)
        {
            // Both outputs are InputOutput and start as NULL. @rs carries the status code and @rs1
            // carries optional text. The procedure must set @rs, because the (int) cast at the end
            // throws on DBNull.
            OdbcParameter param = new OdbcParameter("@rs", OdbcType.Int) { Value = DBNull.Value, Direction = ParameterDirection.InputOutput };
            OdbcParameter param1 = new OdbcParameter("@rs1", OdbcType.NVarChar, 8000) { Value = DBNull.Value, Direction = ParameterDirection.InputOutput };
            await ODBCHelp.ExecuteNonQueryAsync(_connStr, "[save_" + Table?.Replace("]", "]]") + "]", new OdbcParameter[] {
                new OdbcParameter("@uno", OdbcType.NVarChar) { Value = UserNo },
                new OdbcParameter("@uname", OdbcType.NVarChar) { Value = UserName },
                new OdbcParameter("@xaction", OdbcType.Int) { Value = actionType },
                new OdbcParameter("@sdata", OdbcType.NVarChar) { Value = data }, param, param1 },
                CommandType.StoredProcedure);
            // A NULL @rs1 becomes a null message in the SaveResult.
            return new SaveResult((int)param.Value, param1.Value == DBNull.Value ? null : (string)param1.Value);
        }

        public async Task<string> DeleteAsync(string UserNo, string UserName, string table, string searcher, string data)
        {
            OdbcParameter param = new OdbcParameter("@rs", OdbcType.NVarChar, 8000)
            { Value = DBNull.Value, Direction = ParameterDirection.InputOutput };
            // Unlike search and save, this procedure name is fixed and the table is passed as the
            // @tbl value, so one procedure serves every table. The data argument goes into
            // @filter.
            await ODBCHelp.ExecuteNonQueryAsync(_connStr, "delete_and_search", new OdbcParameter[] {
                new OdbcParameter("@uno", OdbcType.NVarChar) { Value = UserNo },
                new OdbcParameter("@uname", OdbcType.NVarChar) { Value = UserName },
                new OdbcParameter("@tbl", OdbcType.NVarChar) { Value = table },
                new OdbcParameter("@filter", OdbcType.NVarChar) { Value = data },
                param },
                CommandType.StoredProcedure);
            // Returns the @rs text as it is. There is no DBNull mapping here, unlike SearchAsync,
            // so the procedure must set @rs or the cast throws.
            return (string)param.Value;
        }
    }
}
