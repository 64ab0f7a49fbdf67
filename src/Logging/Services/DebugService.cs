/*
 * Serves debug log records through the generic base service and adds a list of systems from the
 * user-info context to the initial data.
 */
using FrameSDK.Logging.Models;
using FrameSDK.FrameApi.Contexts;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using FrameSDK.Services;

namespace FrameSDK.Logging.Services
{
    public class DebugService : BaseService<DebugModel>
    {
        private readonly UserInfoContext _ucontext;

        public DebugService(IServiceProvider provider, UserInfoContext uc, LoggingContext context) : base(provider, context)
        {
            _serviceName = "LogDebug";
            _ucontext = uc;
        }

        public override async Task AddCustomDataAsync()
        {
            // Ordering by sort keeps the list's order stable, and the anonymous projection limits
            // the stored data to number and name.
            var systemInfo = await _ucontext.systemInfo.AsNoTracking().OrderBy(s => s.sort).Select(s => new { s.systemNo, s.systemName }).ToListAsync();
            AddInitData("systemInfo", systemInfo);
        }

    }
}
