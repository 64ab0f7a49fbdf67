/*
 * Gives the program a PostgreSQL-backed IDBService that keeps one connection string, chosen at
 * construction, and passes it with each call to the static PGDBHelp methods, so most members here
 * only forward their arguments. The remaining methods build SQL text for database functions and
 * procedures. Their names are a fixed prefix plus a caller-supplied name, which CheckName
 * restricts before it is concatenated, while user data goes in as typed Npgsql parameters. Results
 * that come back as DBNull are returned to callers as null strings.
 */
using FrameSDK.Configs;
using FrameSDK.Help;
using FrameSDK.Results;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace FrameSDK.Services
{
    public class PGDBService : IDBService
    {
        /// <summary>
        /// Fixed at construction and reused by every forwarding call and by the parameterless
        /// GetBatchDB, so one instance always talks to one database.
        /// </summary>
        private readonly string _connStr;
        public string DBType { get { return "PGSQL"; } }
        public string ConnectionString { get { return _connStr; } }
        /// <summary>
        /// Each read creates a new, unopened connection that the caller owns and must open and
        /// dispose; reading the property twice gives two separate connections.
        /// </summary>
        public DbConnection NewDefaultConnection { get { return new NpgsqlConnection(_connStr); } }

        public PGDBService(string connectionString)
        {
            // A null argument falls back to FrameConfig.DefaultConnectionString, so new
            // PGDBService(null) targets the configured default database.
            _connStr = connectionString ?? FrameConfig.DefaultConnectionString;
        }

        /// <summary>
        /// Returns the name unchanged when every character is a letter, digit or underscore, and
        /// throws ArgumentException otherwise; null is returned unchanged without checking.
        /// char.IsLetterOrDigit accepts Unicode letters and digits, not only ASCII. Example:
        /// "order_list" comes back as is, while "x;drop" throws at the semicolon. Callers need it
        /// because the name is joined straight into SQL text, where a parameter cannot stand in for
        /// an identifier.
        /// </summary>
        private static string CheckName(string name)
        {
            if (name != null)
            {
                foreach (var ch in name)
                {
                    if (!(char.IsLetterOrDigit(ch) || ch == '_'))
                    {
                        throw new ArgumentException("Invalid object name.", nameof(name));
                    }
                }
            }
            return name;
        }

        public IBatchDBHelp GetBatchDB()
        {
            return new BatchPGDBHelp(_connStr);
        }

        /// <summary>
        /// Uses the given string as is, with no fallback to the default when it is null, unlike the
        /// constructor.
        /// </summary>
        public IBatchDBHelp GetBatchDB(string connectionString)
        {
            return new BatchPGDBHelp(connectionString);
        }

        public Exception TestDB()
        {
            return PGDBHelp.Test(_connStr);
        }

        public int ExecuteNonQuery(string commandText)
        {
            return PGDBHelp.ExecuteNonQuery(_connStr, commandText);
        }

        public int ExecuteNonQuery(string commandText, DbParameter[] commandParameters)
        {
            return PGDBHelp.ExecuteNonQuery(_connStr, commandText, commandParameters);
        }

        public int ExecuteNonQuery(string commandText, DbParameter commandParameter)
        {
            return PGDBHelp.ExecuteNonQuery(_connStr, commandText, commandParameter);
        }

        public async Task<int> ExecuteNonQueryAsync(string commandText)
        {
            return await PGDBHelp.ExecuteNonQueryAsync(_connStr, commandText);
        }

        /// <summary>
        /// The params form lets callers list parameters inline; a single DbParameter argument still
        /// binds to the single-parameter overload below, since C# prefers a method applicable in
        /// normal form over one needing params expansion.
        /// </summary>
        public async Task<int> ExecuteNonQueryAsync(string commandText, params DbParameter[] commandParameters)
        {
            return await PGDBHelp.ExecuteNonQueryAsync(_connStr, commandText, commandParameters);
        }

        public async Task<int> ExecuteNonQueryAsync(string commandText, DbParameter[] commandParameters, CommandType xtype)
        {
            return await PGDBHelp.ExecuteNonQueryAsync(_connStr, commandText, commandParameters, xtype);
        }

        public async Task<int> ExecuteNonQueryAsync(string commandText, DbParameter[] commandParameters, CommandType xtype, int timeout)
        {
            return await PGDBHelp.ExecuteNonQueryAsync(_connStr, commandText, commandParameters, xtype, timeout);
        }

        public async Task<int> ExecuteNonQueryAsync(string commandText, DbParameter commandParameter)
        {
            return await PGDBHelp.ExecuteNonQueryAsync(_connStr, commandText, commandParameter);
        }

        public object ExecuteScalar(string commandText)
        {
            return PGDBHelp.ExecuteScalar(_connStr, commandText);
        }

        public object ExecuteScalar(string commandText, DbParameter[] commandParameters)
        {
            return PGDBHelp.ExecuteScalar(_connStr, commandText, commandParameters);
        }

        public object ExecuteScalar(string commandText, DbParameter commandParameters)
        {
            return PGDBHelp.ExecuteScalar(_connStr, commandText, commandParameters);
        }

        public async Task<object> ExecuteScalarAsync(string commandText)
        {
            return await PGDBHelp.ExecuteScalarAsync(_connStr, commandText);
        }

        /// <summary>
        /// An int second argument binds here as a timeout, not as a parameter, so
        /// ExecuteScalarAsync(sql, 30) passes a timeout of 30 and sends no parameters.
        /// </summary>
        public async Task<object> ExecuteScalarAsync(string commandText, int timeout)
        {
            return await PGDBHelp.ExecuteScalarAsync(_connStr, commandText, timeout);
        }

        public async Task<object> ExecuteScalarAsync(string commandText, params DbParameter[] commandParameters)
        {
            return await PGDBHelp.ExecuteScalarAsync(_connStr, commandText, commandParameters);
        }

        public async Task<object> ExecuteScalarAsync(string commandText, DbParameter[] commandParameters, int timeout)
        {
            return await PGDBHelp.ExecuteScalarAsync(_connStr, commandText, commandParameters, timeout);
        }

        public async Task<object> ExecuteScalarAsync(string commandText, DbParameter commandParameters)
        {
            return await PGDBHelp.ExecuteScalarAsync(_connStr, commandText, commandParameters);
        }

        public async Task<object> ExecuteScalarAsync(string commandText, DbParameter commandParameters, int timeout)
        {
            return await PGDBHelp.ExecuteScalarAsync(_connStr, commandText, commandParameters, timeout);
        }

        /// <summary>
        /// Unlike the DbCommand overloads of ExecuteReaderAsync and ExecuteReaderListAsync, this
        /// one still hands _connStr to the helper along with the prepared command.
        /// </summary>
        public async Task<object> ExecuteScalarAsync(DbCommand cmd)
        {
            return await PGDBHelp.ExecuteScalarAsync(_connStr, cmd);
        }

        public T ExecuteReader<T>(Func<DbDataReader, T> Reader, string commandText)
        {
            return PGDBHelp.ExecuteReader(_connStr, Reader, commandText);
        }

        public T ExecuteReader<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            return PGDBHelp.ExecuteReader(_connStr, Reader, commandText, commandParameters);
        }

        public T ExecuteReader<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            return PGDBHelp.ExecuteReader(_connStr, Reader, commandText, commandParameters);
        }

        public async Task ExecuteReaderAsync(Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText)
        {
            await PGDBHelp.ExecuteReaderAsync(_connStr, PreAction, Reader, commandText);
        }

        public async Task ExecuteReaderAsync(Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText, DbParameter[] commandParameters)
        {
            await PGDBHelp.ExecuteReaderAsync(_connStr, PreAction, Reader, commandText, commandParameters);
        }

        public async Task ExecuteReaderAsync(Action<DbDataReader> PreAction, Action<DbDataReader> Reader, string commandText, DbParameter commandParameters)
        {
            await PGDBHelp.ExecuteReaderAsync(_connStr, PreAction, Reader, commandText, commandParameters);
        }

        /// <summary>
        /// This and the other DbCommand reader overloads pass no connection string, so the command
        /// is forwarded on its own.
        /// </summary>
        public async Task ExecuteReaderAsync(Action<DbDataReader> Reader, DbCommand cmd)
        {
            await PGDBHelp.ExecuteReaderAsync(Reader, cmd);
        }

        public async Task ExecuteReaderAsync(Action<DbDataReader> Reader, string commandText)
        {
            await PGDBHelp.ExecuteReaderAsync(_connStr, Reader, commandText);
        }

        public async Task ExecuteReaderAsync(Action<DbDataReader> Reader, string commandText, DbParameter[] commandParameters)
        {
            await PGDBHelp.ExecuteReaderAsync(_connStr, Reader, commandText, commandParameters);
        }

        public async Task ExecuteReaderAsync(Action<DbDataReader> Reader, string commandText, DbParameter commandParameters)
        {
            await PGDBHelp.ExecuteReaderAsync(_connStr, Reader, commandText, commandParameters);
        }

        public async Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, DbCommand cmd)
        {
            return await PGDBHelp.ExecuteReaderAsync(Reader, cmd);
        }

        public async Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, string commandText)
        {
            return await PGDBHelp.ExecuteReaderAsync(_connStr, Reader, commandText);
        }

        public async Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            return await PGDBHelp.ExecuteReaderAsync(_connStr, Reader, commandText, commandParameters);
        }

        public async Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            return await PGDBHelp.ExecuteReaderAsync(_connStr, Reader, commandText, commandParameters);
        }

        public List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader, string commandText)
        {
            return PGDBHelp.ExecuteReaderList(_connStr, Reader, commandText);
        }

        public List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            return PGDBHelp.ExecuteReaderList(_connStr, Reader, commandText, commandParameters);
        }

        public List<T> ExecuteReaderList<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            return PGDBHelp.ExecuteReaderList(_connStr, Reader, commandText, commandParameters);
        }

        public async Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, DbCommand cmd)
        {
            return await PGDBHelp.ExecuteReaderListAsync(Reader, cmd);
        }

        public async Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, string commandText)
        {
            return await PGDBHelp.ExecuteReaderListAsync(_connStr, Reader, commandText);
        }

        public async Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter[] commandParameters)
        {
            return await PGDBHelp.ExecuteReaderListAsync(_connStr, Reader, commandText, commandParameters);
        }

        public async Task<List<T>> ExecuteReaderListAsync<T>(Func<DbDataReader, T> Reader, string commandText, DbParameter commandParameters)
        {
            return await PGDBHelp.ExecuteReaderListAsync(_connStr, Reader, commandText, commandParameters);
        }

        public async Task<string> GetPageInitAsync(string userNo, string serviceName)
        {
            var sqlText = "select i_" + CheckName(serviceName) + "(@user_no)";
            var paramUser = new NpgsqlParameter("user_no", NpgsqlDbType.Varchar) { Value = userNo };
            var rt = await ExecuteScalarAsync(sqlText, paramUser);
            return rt == DBNull.Value ? null : (string)rt;
        }

        public async Task<string> SearchAsync(string UserNo, string Searcher, string Filter)
        {
            // Selecting x from the function call aliased x returns the function's result as one
            // column. Searcher "customer" gives "select x from
            // public.search_customer(@uno,@filter) x", and the scalar call keeps the first column
            // of the first row.
            var sqlText = "select x from public.search_" + CheckName(Searcher) + "(@uno,@filter) x";
            var paramUno = new NpgsqlParameter("uno", NpgsqlDbType.Varchar) { Value = UserNo };
            // Typed Jsonb, so Filter must be valid JSON text; the server rejects anything else
            // before the function runs.
            var paramFilter = new NpgsqlParameter("filter", NpgsqlDbType.Jsonb) { Value = Filter };
            var rt = await ExecuteScalarAsync(sqlText, new DbParameter[] { paramUno, paramFilter });
            return rt == DBNull.Value ? null : (string)rt;
        }

        public async Task<string> DetailAsync(string UserNo, string Table, int actionType, string data)
        {
            // Same pattern as SearchAsync with the prefix d_, but the payload goes as Varchar
            // rather than Jsonb, so the function receives plain text and parses it itself.
            var sqlText = "select x from public.d_" + CheckName(Table) + "(@xuser, @xaction, @xdt) x";
            var paramUno = new NpgsqlParameter("xuser", NpgsqlDbType.Varchar) { Value = UserNo };
            var paramAction = new NpgsqlParameter("xaction", NpgsqlDbType.Integer) { Value = actionType };
            var paramData = new NpgsqlParameter("xdt", NpgsqlDbType.Varchar) { Value = data };
            var rt = await ExecuteScalarAsync(sqlText, new DbParameter[] { paramUno, paramAction, paramData });
            return rt == DBNull.Value ? null : (string)rt;
        }

        public async Task<SaveResult> SaveAsync(string UserNo, string UserName, string Table, int actionType, string data)
        {
            // Both result slots start as DBNull and are InputOutput, so they are sent as null
            // arguments for the procedure's rs and rs1 and their Value is read back after the call
            // completes.
            var outRs = new NpgsqlParameter("rs", NpgsqlDbType.Integer) { Value = DBNull.Value, Direction = ParameterDirection.InputOutput };
            var outRs1 = new NpgsqlParameter("rs1", NpgsqlDbType.Json) { Value = DBNull.Value, Direction = ParameterDirection.InputOutput };
            // A procedure is run with call rather than select, so results arrive only through the
            // InputOutput parameters and the return of ExecuteNonQueryAsync is ignored.
            var sqlText = "call public.s_" + CheckName(Table) + "(@uno, @uname, @xaction, @sdata, @rs, @rs1);";
            DbParameter[] parms = { new NpgsqlParameter("uno", NpgsqlDbType.Varchar) { Value = UserNo }, new NpgsqlParameter("uname", NpgsqlDbType.Varchar) { Value = UserName }, new NpgsqlParameter("xaction", NpgsqlDbType.Integer) { Value = actionType }, new NpgsqlParameter("sdata", NpgsqlDbType.Jsonb) { Value = data }, outRs, outRs1 };
            await ExecuteNonQueryAsync(sqlText, parms);
            // The procedure has to set rs to an integer, because a DBNull left there makes the
            // (int) unboxing throw InvalidCastException. rs1 may stay null, which is passed to
            // SaveResult as a null string.
            return new SaveResult((int)outRs.Value, outRs1.Value == DBNull.Value ? null : (string)outRs1.Value);
        }

        public async Task<string> DeleteAsync(string UserNo, string UserName, string table, string searcher, string data)
        {
            var outRs = new NpgsqlParameter("rs", NpgsqlDbType.Json) { Value = DBNull.Value, Direction = ParameterDirection.InputOutput };
            // The procedure name is fixed, and table and searcher travel as Varchar parameter
            // values rather than being spliced into the text, so CheckName is not applied to them
            // here.
            var sqlText = "call public.delete_and_search(@uno, @uname, @tbl, @searcher, @filter, @rs);";
            DbParameter[] parms = { new NpgsqlParameter("uno", NpgsqlDbType.Varchar) { Value = UserNo }, new NpgsqlParameter("uname", NpgsqlDbType.Varchar) { Value = UserName }, new NpgsqlParameter("tbl", NpgsqlDbType.Varchar) { Value = table }, new NpgsqlParameter("searcher", NpgsqlDbType.Varchar) { Value = searcher }, new NpgsqlParameter("filter", NpgsqlDbType.Jsonb) { Value = data }, outRs };
            await ExecuteNonQueryAsync(sqlText, parms);
            // The single InputOutput json slot is the whole result: DBNull becomes null, otherwise
            // its text is returned.
            return outRs.Value == DBNull.Value ? null : (string)outRs.Value;
        }
    }
}
