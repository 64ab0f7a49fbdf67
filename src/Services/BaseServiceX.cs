using FrameSDK.Logging;
using FrameSDK.Middleware;
using FrameSDK.StatusCodes;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace FrameSDK.Services
{
    /// <summary>
    /// Base of the services behind BaseControllerX: saves the raw JSON of a request through the
    /// database routine s_&lt;name&gt;, the name being _serviceName or the request's controller.
    /// </summary>
    public abstract class BaseServiceX
    {
        #region Fields
        protected string _serviceName;
        private readonly IServiceProvider _provider;
        private FrameLogger? _logger;
        #endregion

        public BaseServiceX(IServiceProvider provider, DbContext context)
        {
            _provider = provider;
            DB = context;
        }

        #region Props
        public DbContext DB { get; }

        public IDBService DBS => _provider.GetRequiredService<IDBService>();

        public FrameLogger Logger => _logger ??= new FrameLogger(_provider.GetRequiredService<ILoggerService>(), Visitor);

        private Visitor Visitor => _provider.GetRequiredService<Visitor>();
        #endregion

        #region Funcs
        public Task<IActionResult> AddAsync(string json) => SaveAsync(ActionType.Add, json);

        /// <summary>
        /// The routine finds the row to edit in the JSON; id is the route's.
        /// </summary>
        public Task<IActionResult> EditAsync(string id, string json) => SaveAsync(ActionType.Edit, json);

        private async Task<IActionResult> SaveAsync(ActionType action, string json)
        {
            var result = await DBS.SaveAsync(Visitor.UserNo ?? "", Visitor.UserName ?? "", _serviceName ?? Visitor.Controller, (int)action, json);
            return result.ToJsonResult();
        }
        #endregion
    }
}
