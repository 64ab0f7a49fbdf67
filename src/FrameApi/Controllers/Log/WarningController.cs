/*
 * Abstract API controller for warning log records; every endpoint comes from BaseController, typed
 * with WarningService and WarningModel.
 */
using FrameSDK.Controllers;
using FrameSDK.Logging.Models;
using FrameSDK.Logging.Services;

namespace FrameSDK.FrameApi.Controllers.Log
{
    public abstract class WarningController : BaseController<WarningService, WarningModel>
    {
        public WarningController(WarningService service)
            : base(service)
        {

        }
    }
}
