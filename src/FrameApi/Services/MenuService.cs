/*
 * Data service for menus and their rights over UserInfoContext. Reads send raw SQL through DBS:
 * one builds a menu with its rights as JSON inside PostgreSQL, another calls the get_menu
 * function. An edit goes through the EF context, deleting every right of the menu and inserting
 * the posted ones inside one transaction. Client init data also carries the defaultRights
 * parameter values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using FrameSDK.Controllers;
using FrameSDK.Extensions;
using FrameSDK.FrameApi.Contexts;
using FrameSDK.FrameApi.Models;
using FrameSDK.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace FrameSDK.FrameApi.Services
{
    public class MenuService : BaseService<MenuModel>
    {
        public MenuService(IServiceProvider provider, UserInfoContext context) : base(provider, context) { }

        public async override Task<Array> GetList() => await DataModel().ToArrayAsync();

        public async override Task<IActionResult> ModelDetailAsync(string id)
        {
            // The id is a JSON array of strings: element 0 is the system number and element 1 the
            // menu name, e.g. ["S1","Home"] selects menu Home of system S1.
            var val = JsonSerializer.Deserialize<List<string>>(id);
            string strSql =
                @"select array_to_json(array_agg(row_to_json(a))) 
  from (select m.autoid, m.seq, m.fseq, m.""menuName"", m.link, m.""iconName"", m.sort, m.""systemNo"", m.""systemName"", (select array_to_json(array_agg(row_to_json(r))) from public.rights r where  ""systemNo""=@system and ""menuName""=@name) rights 
  from public.menu m where  m.""systemNo""=@system and m.""menuName""=@name) a";

            // The query folds the matching menu rows into one JSON array, each row holding a
            // nested rights array, and ExecuteScalarAsync returns that single value.
            var str =
                (await DBS.ExecuteScalarAsync(strSql,
                    new NpgsqlParameter("system", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = val[0] },
                    new NpgsqlParameter("name", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = val[1] })).ToString();
            return Controller.FrameJson(str);
        }

        public async Task<string> GetAllMenu(string systemNo)
        {
            // Calls get_menu with the system number and 0; the cast expects the scalar to be text.
            return
                (string)
                await
                    DBS.ExecuteScalarAsync("select x from public.get_menu(@sno::varchar,0::integer) x",
                        new NpgsqlParameter("sno", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = systemNo });
        }

        /// <summary>
        /// Replaces all rights of a menu with md.rights; returns 1 on success or the 500 status
        /// code on any failure, which keeps the old rights.
        /// </summary>
        public async Task<int> EditMenuAsync(MenuModel? md)
        {
            try
            {
                // The delete and the save run in one transaction of the context, so a failure
                // rolls both back.
                await using var transaction = await DB.Database.BeginTransactionAsync();
                await DB.Database.ExecuteSqlRawAsync("delete from public.rights where \"systemNo\"=@sno and \"menuName\"=@name",
                    new NpgsqlParameter("name", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = md!.menuName },
                    new NpgsqlParameter("sno", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = md.systemNo });
                DB.RemoveRange(DB.Set<RightsModel>().Where(s => s.menuName == md!.menuName && s.systemNo == md.systemNo)!);
                // The menu row is saved as an update of all its columns.
                DB.Entry(md!).State = EntityState.Modified;
                // Each posted right is tied to this menu by copying menuName and systemNo, then
                // inserted; a null md or rights list throws and yields 500.
                foreach (var r in md.rights!)
                {
                    r.menuName = md.menuName;
                    r.systemNo = md.systemNo;
                    DB.Entry(r).State = EntityState.Added;
                }
                await DB.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return Microsoft.AspNetCore.Http.StatusCodes.Status500InternalServerError;
            }

            return 1;
        }

        public async override Task AddCustomDataAsync()
        {
            // Collects every defaultRights parameter value ordered by paramNumber and publishes
            // the array under the same key.
            var val = await DB.Set<ParameterModel>().Where(s => s.key == "defaultRights").OrderBy(s => s.paramNumber)
                .Select(s => s.value).ToArrayAsync();
            AddInitData("defaultRights", val);
        }
    }
}
