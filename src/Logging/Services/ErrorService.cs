/*
 * Serves error log records through the generic base service and adds a list of systems from the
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
    public class ErrorService : BaseService<ErrorModel>
    {
        private readonly UserInfoContext _ucontext;
        public ErrorService(IServiceProvider provider, UserInfoContext uc, LoggingContext context) : base(provider, context)
        {
            _serviceName = "LogError";
            _ucontext = uc;
        }

        public override async Task AddCustomDataAsync()
        {
            // Skips change tracking because this list is only read, and orders it by sort so
            // clients receive a consistent sequence.
            var systemInfo = await _ucontext.systemInfo.AsNoTracking().OrderBy(s => s.sort).Select(s => new { s.systemNo, s.systemName }).ToListAsync();
            AddInitData("systemInfo", systemInfo);
        }
    }
}
