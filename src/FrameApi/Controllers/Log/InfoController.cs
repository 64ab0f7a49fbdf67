/*
 * Abstract API controller for info log records; every endpoint comes from BaseController with
 * InfoService and InfoModel.
 */
using FrameSDK.Controllers;
using FrameSDK.Logging.Models;
using FrameSDK.Logging.Services;

namespace FrameSDK.FrameApi.Controllers.Log
{
    public abstract class InfoController : BaseController<InfoService, InfoModel>
    {
        public InfoController(InfoService service)
            : base(service)
        {

        }
    }
}
