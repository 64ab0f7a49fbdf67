/*
 * Data service for modules over UserInfoContext; its only custom init data is the system
 * information that CustomDataExtensions.AddSystemInfo adds.
 */
using System;
using System.Threading.Tasks;
using FrameSDK.FrameApi.Contexts;
using FrameSDK.FrameApi.Models;
using FrameSDK.Services;
using Microsoft.EntityFrameworkCore;

namespace FrameSDK.FrameApi.Services
{
    public class ModuleService : BaseService<ModuleModel>
    {
        public ModuleService(IServiceProvider provider, UserInfoContext context) : base(provider, context) { }

        public override async Task AddCustomDataAsync()
        {
            await CustomDataExtensions.AddSystemInfo(this);
        }
    }
}
