/*
 * Abstract API controller for login log records; every endpoint comes from BaseController, typed
 * with LogLoginService and LoginModel.
 */
using FrameSDK.Controllers;
using FrameSDK.Logging.Models;
using FrameSDK.Logging.Services;

namespace FrameSDK.FrameApi.Controllers.Log
{
    public abstract class LoginController : BaseController<LogLoginService, LoginModel>
    {
        public LoginController(LogLoginService service)
            : base(service)
        {

        }
    }
}
