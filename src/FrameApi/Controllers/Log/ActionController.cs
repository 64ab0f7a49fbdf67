/*
 * Abstract API controller for action log records; every endpoint comes from BaseController, typed
 * with ActionService and ActionModel.
 */
using FrameSDK.Controllers;
using FrameSDK.Logging.Models;
using FrameSDK.Logging.Services;

namespace FrameSDK.FrameApi.Controllers.Log
{
    public abstract class ActionController : BaseController<ActionService, ActionModel>
    {
        public ActionController(ActionService service)
            : base(service)
        {

        }
    }
}
