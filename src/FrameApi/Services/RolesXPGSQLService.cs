/*
 * TRolesXService whose GetMenu always uses the PostgreSQL form of get_menu, while GetMenus still
 * switches on FrameConfig.DbType between System.Data.SqlClient parameters for "MSSQL" and Npgsql
 * parameters with casts for any other value.
 */
using System;
using System.Threading.Tasks;
using FrameSDK.Configs;
using Npgsql;

namespace FrameSDK.FrameApi.Services
{
    public class RolesXPGSQLService : TRolesXService
    {
        /// <summary>
        /// No DbContext is handed to the base; both methods send raw SQL through DBS.
        /// </summary>
        public RolesXPGSQLService(IServiceProvider provider) : base(provider, null!) { }

        public override async Task<string> GetMenus(string systemNo)
        {
            return FrameConfig.DbType == "MSSQL" ?
                (string)await DBS.ExecuteScalarAsync("select * from public.get_role(@sno, null, 0) x",
                    new System.Data.SqlClient.SqlParameter("sno", System.Data.SqlDbType.NVarChar) { Value = systemNo })
            : (string)await DBS.ExecuteScalarAsync("select x from public.get_role(@sno::varchar, null, 0::smallint) x",
                new NpgsqlParameter("sno", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = systemNo });
        }

        public override async Task<string> GetMenu(string systemNo, int fseq, string roleName)
        {
            // A null roleName is sent as SQL NULL through DBNull.Value, and the casts give each
            // argument the type get_menu is called with.
            return (string)
                await
                    DBS.ExecuteScalarAsync("select x from public.get_menu(@sno::varchar, @seq::integer, @no::varchar) x",
                        new NpgsqlParameter("seq", NpgsqlTypes.NpgsqlDbType.Integer) { Value = fseq },
                        new NpgsqlParameter("no", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = (object)roleName ?? DBNull.Value },
                        new NpgsqlParameter("sno", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = systemNo });
        }
    }
}
