/*
 * Abstract API controller for error log records; every endpoint comes from BaseController with
 * ErrorService and ErrorModel.
 */
using FrameSDK.Controllers;
using FrameSDK.Logging.Models;
using FrameSDK.Logging.Services;

namespace FrameSDK.FrameApi.Controllers.Log
{
    public abstract class ErrorController : BaseController<ErrorService, ErrorModel>
    {
        public ErrorController(ErrorService service)
            : base(service)
        {

        }
    }
}
