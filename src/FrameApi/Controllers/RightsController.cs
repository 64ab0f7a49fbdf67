/*
 * Abstract controller over rights records that adds one GET, passing the route's system number to
 * RightsService.GetModule and returning its array as the response body.
 */
using System;
using System.Threading.Tasks;
using FrameSDK.Controllers;
using FrameSDK.FrameApi.Models;
using FrameSDK.FrameApi.Services;
using Microsoft.AspNetCore.Mvc;

namespace FrameSDK.FrameApi.Controllers
{
    public abstract class RightsController : BaseController<RightsService, RightsModel>
    {
        public RightsController(RightsService service) : base(service) { }

        [HttpGet("module/{systemNo}")]
        public async Task<Array> GetModule(string systemNo)
        {
            return await Service.GetModule(systemNo);
        }
    }
}
