/*
 * Serves action log records through the generic base service, adding to its initial data a list of
 * systems read from a second context.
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
    public class ActionService : BaseService<ActionModel>
    {
        private readonly UserInfoContext _ucontext;
        public ActionService(IServiceProvider provider, UserInfoContext uc, LoggingContext context) : base(provider, context)
        {
            _serviceName = "LogAction";
            _ucontext = uc;
        }

        public override async Task AddCustomDataAsync()
        {
            // A read-only query with no change tracking, ordered by sort, that returns only each
            // system's number and name.
            var systemInfo = await _ucontext.systemInfo.AsNoTracking().OrderBy(s => s.sort).Select(s => new { s.systemNo, s.systemName }).ToListAsync();
            AddInitData("systemInfo", systemInfo);
        }

    }
}
