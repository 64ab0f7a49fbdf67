/*
 * Abstract API controller for debug log records; every endpoint comes from BaseController with
 * DebugService and DebugModel.
 */
using FrameSDK.Controllers;
using FrameSDK.Logging.Models;
using FrameSDK.Logging.Services;

namespace FrameSDK.FrameApi.Controllers.Log
{
    public abstract class DebugController : BaseController<DebugService, DebugModel>
    {
        public DebugController(DebugService service)
            : base(service)
        {

        }
    }
}
