/*
 * Exposes TraceModel records from LoggingContext through the shared base service under the name
 * LogTrace, and overrides the custom-data hook to add a system lookup read from UserInfoContext.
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
    public class TraceService : BaseService<TraceModel>
    {
        private readonly UserInfoContext _ucontext;
        public TraceService(IServiceProvider provider, UserInfoContext uc, LoggingContext context) : base(provider, context)
        {
            this._serviceName = "LogTrace";
            this._ucontext = uc;
        }
        public override async Task AddCustomDataAsync()
        {
            // The query runs untracked and keeps only systemNo and systemName in sort order, and
            // the list goes to AddInitData as systemInfo.
            var list = await _ucontext.systemInfo.AsNoTracking().OrderBy(s => s.sort).Select(s => new { s.systemNo, s.systemName }).ToListAsync();
            this.AddInitData("systemInfo", list);
        }
    }
}
