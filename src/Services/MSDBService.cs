/*
 * Gives SQL Server access through IDBService by pairing one stored connection string with static
 * MSDBHelp calls. Nearly every public method forwards its arguments plus that string, so MSDBHelp
 * does the opening of connections and the running of commands. The string is fixed at
 * construction, so calls from one instance target the same database, while GetBatchDB(string) lets
 * a caller reach another one. The last two regions build application calls on top of these
 * wrappers: scalar functions whose names are a prefix plus a caller value, and stored procedures
 * whose output parameters are read back after the awaited call has finished.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using FrameSDK.Configs;
using FrameSDK.Help;
using FrameSDK.Results;

namespace FrameSDK.Services
{
    public class MSDBService : IDBService
    {
        /// <summary>
        /// Set once in the constructor and passed to every MSDBHelp call, so it alone decides which
        /// database this instance talks to.
        /// </summary>
        private readonly string _connStr;
        public string DBType { get { return "MSSQL"; } }
        public string ConnectionString { get { return _connStr; } }
        /// <summary>
        /// Each read builds a fresh, unopened SqlConnection from _connStr, so two reads give two
        /// separate connections, and the caller must open and dispose whichever one it takes.
        /// </summary>
        public DbConnection NewDefaultConnection { get { return new SqlConnection(_connStr); } }

        public MSDBService(string connectionString)
        {
            // Only a null argument falls back to FrameConfig.DefaultConnectionString; an empty
            // string is kept as given.
            _connStr = connectionString ?? FrameConfig.DefaultConnectionString;
        }

        public IBatchDBHelp GetBatchDB()
        {
            // The batch helper gets this instance's connection string, so batched work runs
            // against the same database as the single calls below.
            return new BatchMSDBHelp(_connStr);
        }

        public IBatchDBHelp GetBatchDB(string connectionString)
        {
            // Unlike the overload above, the batch helper targets the given string and ignores
            // _connStr.
            return new BatchMSDBHelp(connectionString);
        }

        public Exception TestDB()
        {
            // Hands the check to MSDBHelp.Test with the instance's string and returns its
            // Exception result unchanged.
            return MSDBHelp.Test(_connStr);
        }

        #region "ExecuteNonQuery"
        /// <summary>
        /// Each overload in this region forwards to the matching MSDBHelp method with _connStr
        /// added in front; the int returned is whatever the helper reports.
        /// </summary>
        public int ExecuteNonQuery(string commandText)
        {
            return MSDBHelp.ExecuteNonQuery(_connStr, commandText);
        }

        public int ExecuteNonQuery(string commandText, DbParameter[] commandParameters)
        {
            return MSDBHelp.ExecuteNonQuery(_connStr, commandText, commandParameters);
        }

        public int ExecuteNonQuery(string commandText, DbParameter commandParameter)
        {
            return MSDBHelp.ExecuteNonQuery(_connStr, commandText, commandParameter);
        }

        public async Task<int> ExecuteNonQueryAsync(string commandText)
        {
            return await MSDBHelp.ExecuteNonQueryAsync(_connStr, commandText);
        }

        /// <summary>
        /// Because of params, callers may list parameters inline or pass none at all.
        /// </summary>
        public async Task<int> ExecuteNonQueryAsync(string commandText, params DbParameter[] commandParameters)
        {
            return await MSDBHelp.ExecuteNonQueryAsync(_connStr, commandText, commandParameters);
        }

        /// <summary>
        /// The CommandType lets a caller run a stored procedure by name instead of SQL text; the
        /// reference methods below call the same helper overload with CommandType.StoredProcedure.
        /// </summary>
        public async Task<int> ExecuteNonQueryAsync(string commandText, DbParameter[] commandParameters, CommandType xtype)
        {
            return await MSDBHelp.ExecuteNonQueryAsync(_connStr, commandText, commandParameters, xtype);
        }

        /// <summary>
        /// The timeout is passed to the helper together with the command type.
        /// </summary>
        public async Task<int> ExecuteNonQueryAsync(string commandText, DbParameter[] commandParameters, CommandType xtype, int timeout)
        {
            return await MSDBHelp.ExecuteNonQueryAsync(_connStr, commandText, commandParameters, xtype, timeout);
        }

        public async Task<int> ExecuteNonQueryAsync(string commandText, DbParameter commandParameter)
        {
            return await MSDBHelp.ExecuteNonQueryAsync(_connStr, commandText, commandParameter);
        }
        #endregion

        #region "ExecuteScalar"
        /// <summary>
        /// Scalar calls return the helper's object as it is, so a SQL NULL can arrive as
        /// DBNull.Value, and callers check for it, as the system and reference methods below do.
        /// </summary>
        public object ExecuteScalar(string commandText)
        {
            return MSDBHelp.ExecuteScalar(_connStr, commandText);
        }
        
        public object ExecuteScalar(string commandText, DbParameter[] commandParameters)
        {
            return MSDBHelp.ExecuteScalar(_connStr, commandText, commandParameters);
        }

        public object ExecuteScalar(string commandText, DbParameter commandParameters)
        {
            return MSDBHelp.ExecuteScalar(_connStr, commandText, commandParameters);
        }

        public async Task<object> ExecuteScalarAsync(string commandText)
        {
            // The command is built without a connection; MSDBHelp receives _connStr alongside it.
            return await MSDBHelp.ExecuteScalarAsync(_connStr, new SqlCommand(commandText));
        }

        public async Task<object> ExecuteScalarAsync(string commandText, int timeout)
        {
            // CommandTimeout is counted in seconds and is set on the command itself before it is
            // handed over.
            return await MSDBHelp.ExecuteScalarAsync(_connStr, new SqlCommand(commandText) { CommandTimeout = timeout });
        }

        public async Task<object> ExecuteScalarAsync(string commandText, params DbParameter[] commandParameters)
        {
            // The parameter-array and single-parameter overloads that take no timeout pass -1 to
            // the helper in its place.
            return await MSDBHelp.ExecuteScalarAsync(_connStr, commandText, commandParameters, -1);
        }

        public async Task<object> ExecuteScalarAsync(string commandText, DbParameter[] commandParameters, int timeout)
        {
            return await MSDBHelp.ExecuteScalarAsync(_connStr, commandText, commandParameters, timeout);
        }

        public async Task<object> ExecuteScalarAsync(string commandText, DbParameter commandParameters)
        {
            return await MSDBHelp.ExecuteScalarAsync(_connStr, commandText, commandParameters, -1);
        }

        public async Task<object> ExecuteScalarAsync(string commandText, DbParameter commandParameters, int timeout)
        {
            return await MSDBHelp.ExecuteScalarAsync(_connStr, commandText, commandParameters, timeout);
        }

        /// <summary>
        /// The caller's command is passed through untouched, so any timeout, type or parameters
        /// already set on it still apply.
        /// </summary>
        public async Task<object> ExecuteScalarAsync(DbCommand cmd)
        {
            return await MSDBHelp.ExecuteScalarAsync(_connStr, cmd);
        }
        #endregion

        #region "ExecuteReader - Action"
        /// <summary>
        /// Reader is handed the data reader, and its return value becomes this method's result.
        /// </summary>
        public T ExecuteReader<T>(Func<DbDataReader, T> Reader, string commandText)
        {
            return MSDBHelp.ExecuteReader(_connStr, Reader, commandText);
        }

        public T ExecuteReader<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            return MSDBHelp.ExecuteReader(_connStr, Reader, commandText, commandParameters);
        }

        public T ExecuteReader<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            return MSDBHelp.ExecuteReader(_connStr, Reader, commandText, commandParameters);
        }

        /// <summary>
        /// Both callbacks go to MSDBHelp, which decides when each one runs against the reader.
        /// </summary>
        public async Task ExecuteReaderAsync(Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText)
        {
            await MSDBHelp.ExecuteReaderAsync(_connStr, PreAction, Reader, commandText);
        }

        public async Task ExecuteReaderAsync(Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText, DbParameter[] commandParameters)
        {
            await MSDBHelp.ExecuteReaderAsync(_connStr, PreAction, Reader, commandText, commandParameters);
        }

        public async Task ExecuteReaderAsync(Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText, DbParameter commandParameters)
        {
            await MSDBHelp.ExecuteReaderAsync(_connStr, PreAction, Reader, commandText, commandParameters);
        }

        public async Task ExecuteReaderAsync(Action<DbDataReader> Reader, DbCommand cmd)
        {
        }

        public async Task ExecuteReaderAsync(Action<DbDataReader> Reader, string commandText)
        {
            await MSDBHelp.ExecuteReaderAsync(_connStr, Reader, commandText);
        }

        public async Task ExecuteReaderAsync(Action<DbDataReader> Reader, string commandText, DbParameter[] commandParameters)
        {
            await MSDBHelp.ExecuteReaderAsync(_connStr, Reader, commandText, commandParameters);
        }

        public async Task ExecuteReaderAsync(Action<DbDataReader> Reader, string commandText, DbParameter commandParameters)
        {
            await MSDBHelp.ExecuteReaderAsync(_connStr, Reader, commandText, commandParameters);
        }
        #endregion

        #region "ExecuteReader - Func"
        public Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, DbCommand cmd)
        {
            return null;
        }

        public async Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, string commandText)
        {
            return await MSDBHelp.ExecuteReaderAsync(_connStr, Reader, commandText);
        }

        public async Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            return await MSDBHelp.ExecuteReaderAsync(_connStr, Reader, commandText, commandParameters);
        }

        public async Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            return await MSDBHelp.ExecuteReaderAsync(_connStr, Reader, commandText, commandParameters);
        }

        /// <summary>
        /// The helper builds the List&lt;T&gt; from Reader's results; this wrapper only supplies
        /// the connection string.
        /// </summary>
        public List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader, string commandText)
        {
            return MSDBHelp.ExecuteReaderList(_connStr, Reader, commandText);
        }

        public List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            return MSDBHelp.ExecuteReaderList(_connStr, Reader, commandText, commandParameters);
        }

        public List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            return MSDBHelp.ExecuteReaderList(_connStr, Reader, commandText, commandParameters);
        }

        public Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, DbCommand cmd)
        {
            return null;
        }

        public async Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, string commandText)
        {
            return await MSDBHelp.ExecuteReaderListAsync(_connStr, Reader, commandText);
        }

        public async Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            return await MSDBHelp.ExecuteReaderListAsync(_connStr, Reader, commandText, commandParameters);
        }

        public async Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            return await MSDBHelp.ExecuteReaderListAsync(_connStr, Reader, commandText, commandParameters);
        }

        #endregion

        #region "SYSTEM FUNCTION"

        public async Task<string> GetPageInitAsync(string userNo, string serviceName)
        {
            // The function name is dbo.[i_ + serviceName + ], with each ] doubled so the value
            // cannot close the bracketed name early; for example, a]b gives dbo.[i_a]]b]. A null
            // serviceName gives dbo.[i_].
            var xcmd = "select dbo.[i_" + serviceName?.Replace("]", "]]") + "](@user_no)";
            // The user number travels as a parameter rather than as text, so only serviceName
            // shapes the SQL.
            var ps = new SqlParameter[] { new SqlParameter("@user_no", SqlDbType.NVarChar) { Value = userNo } };
            var rs = await ExecuteScalarAsync(xcmd, ps);
            // A SQL NULL becomes null; any other value is cast to string, so the function has to
            // return a character type.
            return rs == DBNull.Value ? null : (string)rs;
        }

        public async Task<string> GetRightsAsync(string AppNo, string UserNo, string ServiceName)
        {
            // Unlike GetPageInitAsync, the function name is fixed and all three inputs travel as
            // parameters.
            var xcmd = "select dbo.get_user_page_rights(@app_no, @user_no, @menu_name)";
            var ps = new SqlParameter[] { new SqlParameter("@app_no", SqlDbType.NVarChar) { Value = AppNo },
                                          new SqlParameter("@user_no", SqlDbType.NVarChar) { Value = UserNo },
                                          new SqlParameter("@menu_name", SqlDbType.NVarChar) { Value = ServiceName }};
            var rs = await ExecuteScalarAsync(xcmd, ps);
            return rs == DBNull.Value ? null : (string)rs;
        }

        #endregion

        #region "REFERENCE"

        public async Task<string> SearchAsync(string UserNo, string Searcher, string Filter)
        {
            // @rs is an output parameter of up to 8000 characters, kept in a variable so its value
            // can be read after the procedure has run.
            var param = new SqlParameter("@rs", SqlDbType.NVarChar, 8000) { Direction = ParameterDirection.Output, Value = DBNull.Value };
            // The procedure name is search_ followed by Searcher as given, with no bracketing, and
            // it is run as CommandType.StoredProcedure.
            var xcmd = "search_" + Searcher;
            var ps = new SqlParameter[] { new SqlParameter("@uno", SqlDbType.NVarChar) { Value = UserNo },
                                          new SqlParameter("@filter", SqlDbType.NVarChar) { Value = Filter },
                                          param };

            await MSDBHelp.ExecuteNonQueryAsync(_connStr, xcmd, ps, CommandType.StoredProcedure);

            // Output values are filled in only after execution has completed, so this read must
            // follow the awaited call; DBNull becomes null.
            return param.Value == DBNull.Value ? null : (string)param.Value;
        }

        public async Task<string> DetailAsync(string UserNo, string Table, int actionType, string data)
        {
            // Builds dbo.[d_ + Table + ] the same way as GetPageInitAsync, doubling any ] in
            // Table; the user, action and data go in as parameters.
            string xcmd = "select dbo.[d_" + Table?.Replace("]", "]]") + "](@xuser, @xaction, @xdt) ";
            var ps = new SqlParameter[] { new SqlParameter("@xuser", SqlDbType.NVarChar) { Value = UserNo },
                                          new SqlParameter("@xaction", SqlDbType.Int) { Value = actionType },
                                          new SqlParameter("@xdt", SqlDbType.NVarChar) { Value = data } };
            var rs = await ExecuteScalarAsync(xcmd, ps);
            return (rs == DBNull.Value ? null : (string)rs);
        }

        public async Task<SaveResult> SaveAsync(string UserNo, string UserName, string Table, int actionType, string data)
        {
            // Both result parameters start as DBNull and are InputOutput, so the procedure
            // receives NULL and may overwrite them.
            var param = new SqlParameter("@rs", SqlDbType.Int) { Value = DBNull.Value, Direction = ParameterDirection.InputOutput };
            var param1 = new SqlParameter("@rs1", SqlDbType.NVarChar, 5000) { Value = DBNull.Value, Direction = ParameterDirection.InputOutput };
            var xcmd = "s_" + Table;
            var ps = new SqlParameter[] { new SqlParameter("@uno", SqlDbType.NVarChar) { Value = UserNo },
                                          new SqlParameter("@uname", SqlDbType.NVarChar) { Value = UserName },
                                          new SqlParameter("@action", SqlDbType.Int) { Value = actionType },
                                          new SqlParameter("@sdata", SqlDbType.NVarChar) { Value = data },
                                          param, param1 };
            await MSDBHelp.ExecuteNonQueryAsync(_connStr, xcmd, ps, CommandType.StoredProcedure);
            // @rs is unboxed straight to int, so the procedure has to set it; @rs1 may come back
            // NULL, and then it becomes null in the SaveResult.
            return new SaveResult((int)param.Value, param1.Value == DBNull.Value ? null : (string)param1.Value);
        }

        public async Task<string> DeleteAsync(string UserNo, string UserName, string table, string searcher, string data)
        {
            var param = new SqlParameter("@rs", SqlDbType.NVarChar, 8000) { Value = DBNull.Value, Direction = ParameterDirection.InputOutput };
            // One fixed procedure serves every table: the table name goes in as @tbl and the data
            // goes in as @filter.
            var xcmd = "delete_and_search";
            var ps = new SqlParameter[] { new SqlParameter("@uno", SqlDbType.NVarChar) { Value = UserNo },
                                          new SqlParameter("@uname", SqlDbType.NVarChar) { Value = UserName },
                                          new SqlParameter("@tbl", SqlDbType.NVarChar) { Value = table },
                                          new SqlParameter("@filter", SqlDbType.NVarChar) { Value = data },
                                          param };

            await MSDBHelp.ExecuteNonQueryAsync(_connStr, xcmd, ps, CommandType.StoredProcedure);

            // Unlike SearchAsync there is no DBNull check here, so the procedure must set @rs;
            // casting DBNull.Value to string throws InvalidCastException.
            return (string)param.Value;
        }

        #endregion
    }
}
