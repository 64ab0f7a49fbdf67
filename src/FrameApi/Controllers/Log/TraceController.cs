/*
 * Abstract API controller for trace log records; every endpoint comes from BaseController with
 * TraceService and TraceModel.
 */
using FrameSDK.Controllers;
using FrameSDK.Logging.Models;
using FrameSDK.Logging.Services;

namespace FrameSDK.FrameApi.Controllers.Log
{
    public abstract class TraceController : BaseController<TraceService, TraceModel>
    {
        public TraceController(TraceService service)
            : base(service)
        {

        }
    }
}
