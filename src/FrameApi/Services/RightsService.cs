using System;
using System.Linq;
using System.Threading.Tasks;
using FrameSDK.FrameApi.Contexts;
using FrameSDK.FrameApi.Models;
using FrameSDK.Services;
using Microsoft.EntityFrameworkCore;

namespace FrameSDK.FrameApi.Services
{
    /// <summary>
    /// Rights rows, and the modules of a system they are given on.
    /// </summary>
    public class RightsService : BaseService<RightsModel>
    {
        public RightsService(IServiceProvider provider, UserInfoContext context) : base(provider, context) { }

        public async Task<Array> GetModule(string systemNo)
        {
            return await DB.Set<ModuleModel>().Where(s => s.systemNo == systemNo).ToArrayAsync();
        }
    }
}
