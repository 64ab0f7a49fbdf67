/*
 * Abstract controller for module records, inheriting all its endpoints from BaseController with
 * ModuleService and ModuleModel.
 */
using FrameSDK.Controllers;
using FrameSDK.FrameApi.Models;
using FrameSDK.FrameApi.Services;

namespace FrameSDK.FrameApi.Controllers
{
    public abstract class ModuleController : BaseController<ModuleService, ModuleModel>
    {
        public ModuleController(ModuleService service) : base(service) { }
    }
}
