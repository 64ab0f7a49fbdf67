/*
 * Abstract controller over menu records that adds a GET returning a system's menu JSON from
 * MenuService.GetAllMenu and a POST saving a menu together with its rights.
 */
using System.Threading.Tasks;
using FrameSDK.Controllers;
using FrameSDK.FrameApi.Models;
using FrameSDK.FrameApi.Services;
using FrameSDK.Results;
using Microsoft.AspNetCore.Mvc;

namespace FrameSDK.FrameApi.Controllers
{
    public abstract class PageController : BaseController<MenuService, MenuModel>
    {
        public PageController(MenuService service) : base(service) { }

        [HttpGet("menu/{systemNo}")]
        public async Task<IActionResult> GetMenuDetail(string systemNo)
        {
            return new FrameJsonResult(await Service.GetAllMenu(systemNo));
        }

        [HttpPost("edit")]
        public async Task<IActionResult> PostEdit(MenuModel md)
        {
            var val = await Service.EditMenuAsync(md);
            // EditMenuAsync returns 1 on success and 500 on failure, so a failure code passes
            // straight through as the HTTP status.
            if (val == 1)
                return Ok();
            return StatusCode(val);
        }
    }
}
