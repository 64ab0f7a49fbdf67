/*
 * Abstract controller for role data over a TRolesXService, whose concrete type decides how the SQL
 * is sent. The menu GETs return JSON strings built by database functions. Edit and add read the
 * raw request JSON, log it at debug level, and hand it to the service, which builds the response.
 */
using System;
using System.Threading.Tasks;
using FrameSDK.Configs;
using FrameSDK.Controllers;
using FrameSDK.FrameApi.Models;
using FrameSDK.FrameApi.Services;
using Microsoft.AspNetCore.Mvc;

namespace FrameSDK.FrameApi.Controllers
{
    public abstract class RolesXController : BaseControllerX<TRolesXService>
    {
        public RolesXController(TRolesXService service)
            : base(service)
        {
        }

        [HttpGet("menu/{systemNo}/{roleName}")]
        public async Task<IActionResult> GetMenu(string systemNo, string roleName)
        {
            // A roleName of "0" in the route means no role: it becomes null, which the role
            // services send as SQL NULL.
            roleName = roleName == "0" ? null! : roleName;
            // 0 is passed as fseq to GetMenu.
            string menu = await Service.GetMenu(systemNo, 0, roleName);
            return this.FrameJson(menu);
        }

        [HttpGet("menu/{systemNo}")]
        public async Task<IActionResult> GetMenus(string systemNo)
        {
            string menu = await Service.GetMenus(systemNo);
            return this.FrameJson(menu);
        }

        [HttpPost("{id}")]
        public override async Task<IActionResult> EditAsync(string id)
        {
            var jsonDoc = await this.GetJsonDataAsync();
            Logger.Debug(jsonDoc);
            return await Service.EditAsync(id, jsonDoc);
        }

        [HttpPost]
        public override async Task<IActionResult> AddAsync()
        {
            var jsonDoc = await this.GetJsonDataAsync();
            Logger.Debug(jsonDoc);
            return await Service.AddAsync(jsonDoc);
        }
    }
}
