/*
 * Runs one application's user, page and permission queries against SQL Server, keyed by the
 * application number fixed at construction. Most methods pass the stored connection string and
 * that number to MSDBHelp, call a scalar function or a stored procedure, and map SQL NULL to null
 * or to a default. CheckPermission instead clones a lazily built template command and opens its
 * own connection. InitPermissActions loads the whole action map into PermissActions in one call.
 * Login reads six output parameters of one procedure into its out values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Data.Common;
using FrameSDK.Help;
using FrameSDK.Results;
using FrameSDK.Authorizes;
using FrameSDK.StatusCodes;
using System.Text.Json;
using System.Collections;

namespace FrameSDK.Services
{
    public class MSUserService : IUserDBService
    {
        /// <summary>
        /// Connection string handed to each database call; the calls open their own connections
        /// from it.
        /// </summary>
        public readonly string _conn;
        public readonly string _appNo;
        public string DBType { get => "MSSQL"; }
        public string ConnectionString { get => _conn; }

        public MSUserService(string userDbConnection, string AppNo)
        {
            _conn = userDbConnection;
            _appNo = AppNo;
        }

        /// <summary>
        /// Asks i_page_rights for the rights text of one user on one page of this application.
        /// </summary>
        public async Task<string> GetPageInitAsync(string UserNo, string ServiceName)
        {
            string sql = $"select dbo.i_page_rights(@app_no, @user_no, @menu_name)";
            object ret = await MSDBHelp.ExecuteScalarAsync(_conn, sql
                , new SqlParameter("@app_no", SqlDbType.VarChar) { Value = _appNo }
                , new SqlParameter("@user_no", SqlDbType.VarChar) { Value = UserNo }
                , new SqlParameter("@menu_name", SqlDbType.VarChar) { Value = ServiceName });
            // SQL NULL maps to null; any other result is cast to the rights string.
            return ret == DBNull.Value ? null : (string)ret;
        }

        /// <summary>
        /// Calls the procedure by name with named parameters, so SqlClient binds them by name and
        /// not by order. A null setting is sent as DBNull, so the procedure gets SQL NULL. The
        /// result is the count that ExecuteNonQueryAsync reports.
        /// </summary>
        public async Task<int> SavePageSettingAsync(string UserNo, string ServiceName, string setting)
        {
            string sql = @"dbo.s_page_setting";
            return await MSDBHelp.ExecuteNonQueryAsync(_conn, sql,
                new SqlParameter[] {
                    new SqlParameter("@uno", SqlDbType.VarChar) { Value = UserNo },
                    new SqlParameter("@sno", SqlDbType.VarChar) { Value = _appNo },
                    new SqlParameter("@nname", SqlDbType.VarChar) { Value = ServiceName },
                    new SqlParameter("@st", SqlDbType.Text) { Value = setting ?? (object)DBNull.Value }
                },
                CommandType.StoredProcedure
            );
        }

        /// <summary>
        /// Built once; every CheckPermission call runs a clone of it, with its own connection and
        /// values for the last three parameters.
        /// </summary>
        SqlCommand _checkCMD = null;
        public SqlCommand CheckCmd
        {
            get
            {
                if (_checkCMD == null)
                {
                    _checkCMD = new SqlCommand("select dbo.check_user_permission(@sno, @uno, @cname, @aname)");
                    _checkCMD.Parameters.Add("@sno", SqlDbType.VarChar).Value = _appNo;
                    _checkCMD.Parameters.Add("@uno", SqlDbType.VarChar);
                    _checkCMD.Parameters.Add("@cname", SqlDbType.VarChar);
                    _checkCMD.Parameters.Add("@aname", SqlDbType.VarChar);
                }
                return _checkCMD;
            }
        }
        /// <summary>
        /// Returns the function's int result, or 0 when executing or casting fails. A NULL result
        /// is one such case, because the (int) cast of DBNull throws and the catch absorbs it. Open
        /// sits outside the try, so a failed connect propagates to the caller.
        /// </summary>
        public int CheckPermission(string userNo, string controllerName, string actionName)
        {
            using SqlCommand cmd = CheckCmd.Clone();
            // Parameters are set by position and follow the Add order in CheckCmd: 0 is @sno, 1 is
            // @uno, 2 is @cname and 3 is @aname.
            cmd.Parameters[1].Value = userNo;
            cmd.Parameters[2].Value = controllerName;
            cmd.Parameters[3].Value = actionName;
            using (SqlConnection conn = new SqlConnection(_conn))
            {
                // The clone is this call's own, so overlapping calls on one instance share nothing.
                cmd.Connection = conn;
                conn.Open();
                int ret = 0;
                try
                {
                    ret = (int)cmd.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    Console.Write(ex);
                }
                conn.Close();
                return ret;
            }
        }

        public async Task<HashSet<string>> GetPageRightsAsync(string roleName, string pageName)
        {
            string sql = $"select dbo.get_pages_rights(@sno, @rno, @page)";
            object ret = await MSDBHelp.ExecuteScalarAsync(_conn, sql
                , new SqlParameter("sno", SqlDbType.VarChar) { Value = _appNo }
                , new SqlParameter("rno", SqlDbType.VarChar) { Value = roleName }
                , new SqlParameter("page", SqlDbType.VarChar) { Value = pageName });
            // A comma list becomes a set, so "add,edit,add" gives {add, edit}. A NULL result gives
            // null rather than an empty set, so callers must check for null.
            if (ret != null && ret != DBNull.Value)
                return new HashSet<string>(((string)ret).Split(","));
            return null;
        }
        /// <summary>
        /// The JSON must be an object mapping names to string arrays, such as
        /// {"Order":["Save","Delete"]}. A NULL result skips Init. A null result makes Deserialize
        /// throw ArgumentNullException; that and any query or parse error are printed and
        /// swallowed, leaving PermissActions as it was.
        /// </summary>
        public void InitPermissActions()
        {
            var sql = $"select [dbo].[get_permiss_actions](@sno)";
            try
            {
                object ret = MSDBHelp.ExecuteScalar(_conn, sql
                    , new SqlParameter("@sno", SqlDbType.VarChar) { Value = _appNo });
                if (ret != DBNull.Value)
                {
                    string json = ret as string;
                    PermissActions.Init(JsonSerializer.Deserialize<IDictionary<string, HashSet<string>>>(json));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public int Login(string json, string ip, string proxy, out string userNo, out string userName, out string language, out string role, out string data)
        {
            // @uno is InputOutput and starts as NULL, so the procedure can read it and also hand
            // back the user number. The sizes 50 and 4000 set how much text each output can carry
            // back.
            SqlParameter pno = new SqlParameter("@uno", SqlDbType.VarChar, 50) { Value = DBNull.Value, Direction = ParameterDirection.InputOutput };
            SqlParameter pname = new SqlParameter("@uname", SqlDbType.VarChar, 50) { Value = DBNull.Value, Direction = ParameterDirection.Output };
            SqlParameter lanname = new SqlParameter("@lan", SqlDbType.VarChar, 50) { Value = DBNull.Value, Direction = ParameterDirection.Output };
            SqlParameter rname = new SqlParameter("@rname", SqlDbType.VarChar, 50) { Value = DBNull.Value, Direction = ParameterDirection.Output };
            SqlParameter rs = new SqlParameter("@rs", SqlDbType.Int) { Value = DBNull.Value, Direction = ParameterDirection.Output };
            SqlParameter rd = new SqlParameter("@rd", SqlDbType.VarChar, 4000) { Value = DBNull.Value, Direction = ParameterDirection.Output };
            try
            {
                MSDBHelp.ExecuteNonQuery(_conn, @"[dbo].[user_login]",
                    new SqlParameter[] {
                        new SqlParameter("@sno", SqlDbType.VarChar) { Value = _appNo },
                        new SqlParameter("@sdata", SqlDbType.VarChar) { Value = json },
                        new SqlParameter("@ip", SqlDbType.VarChar) { Value = ip },
                        pno, pname, lanname, rname, rs, rd },
                    CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            // NameOrPwdError (461) is returned when the procedure did not set @rs, including when
            // the call threw; every out value except role is then null.
            int ret = FrameHttpCode.NameOrPwdError;
            // When @rs is set, its value becomes the result. NULL outputs then fall back as
            // follows: userNo and role become "", language becomes "en", and data and userName
            // stay null.
            if (rs.Value != null && rs.Value != DBNull.Value)
            {
                ret = (int)rs.Value;
                data = rd.Value == DBNull.Value ? null : (string)rd.Value;
                userNo = pno.Value == DBNull.Value ? "" : (string)pno.Value;
                userName = pname.Value == DBNull.Value ? null : (string)pname.Value;
                language = lanname.Value == DBNull.Value ? "en" : (string)lanname.Value;
                role = rname.Value == DBNull.Value ? "" : (string)rname.Value;
            }
            else
            {
                data = null;
                userNo = null;
                userName = null;
                language = null;
                role = "";
            }
            return ret; 
        }

        public async Task<string> GetUserLoginInfoAsync(string uno)
        {
            string sql =
                @"select [dbo].[get_user_login](@sno, @uno)";
            // A NULL result gives null, as DBNull is no string.
            return await MSDBHelp.ExecuteScalarAsync(_conn, sql,
                new SqlParameter("@sno", SqlDbType.VarChar) { Value = _appNo },
                new SqlParameter("@uno", SqlDbType.VarChar) { Value = uno }
                ) as string;
        }

        /// <summary>
        /// Sends the themes text, the app number and the user number to save_user_themes, and
        /// returns the count that ExecuteNonQueryAsync reports.
        /// </summary>
        public async Task<int> UpdateThemesAsync(string themes, string userNo)
        {
            SqlParameter crs = new SqlParameter("@rs", SqlDbType.Int) { Value = DBNull.Value, Direction = ParameterDirection.InputOutput };
            return await MSDBHelp.ExecuteNonQueryAsync(_conn, "save_user_themes",
                new SqlParameter[] {
                    new SqlParameter("@uno", SqlDbType.NVarChar, 50) { Value = userNo },
                    new SqlParameter("@sno", SqlDbType.NVarChar, 20) { Value = _appNo },
                    new SqlParameter("@sdata", SqlDbType.NVarChar, 5000) { Value = themes },
                    crs },
                CommandType.StoredProcedure
                );
        }
        public async Task<string> GetAllSystem()
        {
            return null;
        }

        public async Task<string> GetAllCompany()
        {
            return null;
        }

        /// <summary>
        /// Runs get_role with the given system number, not this instance's application number, and
        /// returns the scalar as a string.
        /// </summary>
        public async Task<string> GetMenusForRoles(string systemNo)
        {
            return (string)(await MSDBHelp.ExecuteScalarAsync(_conn, "select * from public.get_role(@sno, null, 0) x"
                , new SqlParameter("sno", SqlDbType.NVarChar) { Value = systemNo }));
        }
    }
}
