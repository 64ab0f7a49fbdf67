/*
 * Abstract API controller for critical log records; every endpoint comes from BaseController,
 * typed with CriticalService and CriticalModel.
 */
using FrameSDK.Controllers;
using FrameSDK.Logging.Models;
using FrameSDK.Logging.Services;

namespace FrameSDK.FrameApi.Controllers.Log
{
    public abstract class CriticalController : BaseController<CriticalService, CriticalModel>
    {
        public CriticalController(CriticalService service)
            : base(service)
        {

        }
    }
}
