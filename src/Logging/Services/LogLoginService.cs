/*
 * Exposes LoginModel records from LoggingContext through the shared base service under the name
 * LogLogin, adds the same system lookup as its sibling log services, and offers a Login method
 * that writes login entries through ILoggerService.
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
    public class LogLoginService : BaseService<LoginModel>
    {
        private readonly UserInfoContext _ucontext;
        private readonly ILoggerService _loggerService;
        public LogLoginService(IServiceProvider provider, UserInfoContext uc, LoggingContext context, ILoggerService loggerService) : base(provider, context)
        {
            this._serviceName = "LogLogin";
            this._ucontext = uc;
            this._loggerService = loggerService;
        }
        public override async Task AddCustomDataAsync()
        {
            // Untracked query projected to number and name, ordered by sort, stored under the key
            // systemInfo.
            var list = await _ucontext.systemInfo.AsNoTracking().OrderBy(s => s.sort).Select(s => new { s.systemNo, s.systemName }).ToListAsync();
            this.AddInitData("systemInfo", list);
        }

        /// <summary>
        /// Adds no logic of its own: all six arguments go unchanged to ILoggerService.Login and its
        /// task is awaited, so any checks or storage happen there.
        /// </summary>
        async public Task Login(string userNo, string userName, int result, string ip, string proxy, string remark)
        {
            await _loggerService.Login(userNo, userName, result, ip, proxy, remark);
        }
    }
}
