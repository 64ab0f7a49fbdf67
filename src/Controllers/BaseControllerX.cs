using FrameSDK.Logging;
using FrameSDK.Services;
using Microsoft.AspNetCore.Mvc;

namespace FrameSDK.Controllers
{
    /// <summary>
    /// Add and edit endpoints that hand the raw JSON body to the service; subclasses supply the
    /// route.
    /// </summary>
    public abstract class BaseControllerX<TService> : ControllerBase where TService : BaseServiceX
    {
        public BaseControllerX(TService service)
        {
            Service = service;
        }

        public TService Service { get; }

        public FrameLogger Logger => Service.Logger;

        [HttpPost]
        public virtual async Task<IActionResult> AddAsync()
        {
            return await Service.AddAsync(await this.GetJsonDataAsync());
        }

        [HttpPost("{id}")]
        public virtual async Task<IActionResult> EditAsync(string id)
        {
            return await Service.EditAsync(id, await this.GetJsonDataAsync());
        }
    }
}
