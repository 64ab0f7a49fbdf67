/*
 * Exposes WarningModel records from LoggingContext through the shared base service under the name
 * LogWarning, and overrides the custom-data hook to add a system lookup read from UserInfoContext.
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
    public class WarningService : BaseService<WarningModel>
    {
        private readonly UserInfoContext _ucontext;
        public WarningService(IServiceProvider provider, UserInfoContext uc, LoggingContext context) : base(provider, context)
        {
            this._serviceName = "LogWarning";
            this._ucontext = uc;
        }

        public override async Task AddCustomDataAsync()
        {
            // Fetched without change tracking, projected to number and name and ordered by sort
            // before being added under systemInfo.
            var list = await _ucontext.systemInfo.AsNoTracking().OrderBy(s => s.sort).Select(s => new { s.systemNo, s.systemName }).ToListAsync();
            this.AddInitData("systemInfo", list);
        }
    }
}
