/*
 * Abstract role service contract: subclasses return GetMenus and GetMenu results as JSON strings
 * for RolesXController and pass their context on to BaseServiceX.
 */
using System;
using System.Threading.Tasks;
using FrameSDK.Services;
using Microsoft.EntityFrameworkCore;

namespace FrameSDK.FrameApi.Services
{
    public abstract class TRolesXService : BaseServiceX
    {
        public abstract Task<string> GetMenus(string systemNo);
        public abstract Task<string> GetMenu(string systemNo, int fseq, string roleName);

        protected TRolesXService(IServiceProvider serviceProvider, DbContext context) : base(serviceProvider, context) { }
    }
}
