/*
 * Exposes InfoModel records from LoggingContext through the shared base service under the name
 * LogInfo, and overrides the custom-data hook to add a system lookup read from UserInfoContext.
 */
using FrameSDK.FrameApi.Contexts;
using FrameSDK.FrameApi.Models;
using FrameSDK.Logging.Models;
using FrameSDK.Services;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace FrameSDK.Logging.Services
{
    public class InfoService: BaseService<InfoModel>
    {
        private readonly UserInfoContext _ucontext;
        public InfoService(IServiceProvider provider, UserInfoContext uc, LoggingContext context) : base(provider, context) {
            this._serviceName = "LogInfo";
            this._ucontext = uc;
        }
        public override async Task AddCustomDataAsync() {
            // Only systemNo and systemName are fetched, ordered by sort and untracked, then handed
            // to AddInitData under the key systemInfo.
            var list = await _ucontext.systemInfo.AsNoTracking().OrderBy(s => s.sort).Select(s => new { s.systemNo, s.systemName }).ToListAsync();
            this.AddInitData("systemInfo", list);
        }
    }
}
