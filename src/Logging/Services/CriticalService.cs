/*
 * Exposes CriticalModel records from LoggingContext through the shared base service under the name
 * LogCritical, and overrides the custom-data hook to add a system lookup read from
 * UserInfoContext.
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
    public class CriticalService: BaseService<CriticalModel>
    {
        private readonly UserInfoContext _ucontext;
        public CriticalService(IServiceProvider provider, UserInfoContext uc, LoggingContext context) : base(provider, context) {
            _serviceName = "LogCritical";
            this._ucontext = uc;
        }
        public override async Task AddCustomDataAsync() {
            // Read with no tracking and projected to number and name, ordered by sort, so the
            // lookup holds only what it needs and nothing stays in the user context's change
            // tracker.
            var list = await _ucontext.systemInfo.AsNoTracking().OrderBy(s => s.sort).Select(s => new { s.systemNo, s.systemName }).ToListAsync();
            this.AddInitData("systemInfo", list);
        }
    }
}
