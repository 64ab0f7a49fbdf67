/*
 * Each endpoint hands its work to one service. The constructor links that service back to its
 * controller, so service methods can build this controller's action results.
 */
using FrameSDK.Services;
using Microsoft.AspNetCore.Mvc;

namespace FrameSDK.Controllers
{
    /// <summary>
    /// Init, list, search and detail endpoints over one service; subclasses supply the route.
    /// </summary>
    [ApiController]
    public abstract class BaseController<TService, TModel> : ControllerBase
        where TService : BaseService<TModel>
        where TModel : class
    {
        public BaseController(TService service)
        {
            Service = service;
            // This must be set before any service call, because ModelDetailAsync answers through
            // Controller.
            Service.Controller = this;
        }

        public TService Service { get; }

        [HttpGet("init")]
        public async Task<IActionResult> GetInit()
        {
            // Lets the subclass's service fill InitData first; the response is whatever it added,
            // which is nothing for the base service.
            await Service.AddCustomDataAsync();
            return Service.InitData.ToJsonResult();
        }

        [HttpGet("list")]
        public async Task<Array> GetList()
        {
            return await Service.GetList();
        }

        [HttpPost("search")]
        public async Task<IActionResult> PostSearch()
        {
            // Reads the raw request body here and passes it to the service's Search as JSON text.
            return this.FrameJson(Service.Search(await this.GetJsonDataAsync()));
        }

        [HttpGet("{id}")]
        public async Task<IActionResult> GetDetail(string id)
        {
            // The service converts id to the key type and chooses the not-found answer.
            return await Service.ModelDetailAsync(id);
        }
    }
}
