using FrameSDK.Controllers;
using FrameSDK.Logging;
using FrameSDK.Middleware;
using FrameSDK.Query;
using FrameSDK.Query.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace FrameSDK.Services
{
    /// <summary>
    /// Base of the services behind BaseController: list, detail, search and init data over one
    /// model of an EF Core context.
    /// </summary>
    public abstract class BaseService<TModel> where TModel : class
    {
        #region Fields
        protected string _serviceName;
        private readonly IServiceProvider _provider;
        private readonly CustomData _initData = new();
        private FrameLogger? _logger;
        #endregion

        public BaseService(IServiceProvider provider, DbContext context)
        {
            _provider = provider;
            DB = context;
        }

        #region Props
        public DbContext DB { get; }

        public IDBService DBS => _provider.GetRequiredService<IDBService>();

        /// <summary>
        /// Logs with the user, controller and action of the current request.
        /// </summary>
        public FrameLogger Logger => _logger ??= new FrameLogger(_provider.GetRequiredService<ILoggerService>(), _provider.GetRequiredService<Visitor>());

        /// <summary>
        /// Set by BaseController, so a service can answer with the controller's results.
        /// </summary>
        public ControllerBase Controller { get; set; }
        #endregion

        #region Funcs
        public DbSet<TModel> DataModel() => DB.Set<TModel>();

        public virtual async Task<Array> GetList() => await DataModel().ToArrayAsync();

        /// <summary>
        /// The row whose key is id, or 571 when there is none.
        /// </summary>
        public virtual async Task<IActionResult> ModelDetailAsync(string id)
        {
            var key = DB.Model.FindEntityType(typeof(TModel))!.FindPrimaryKey()!.Properties[0].ClrType;
            var model = await DataModel().FindAsync(Convert.ChangeType(id, key));
            return model == null ? Controller.NotExists() : Controller.FrameJson(model);
        }

        /// <summary>
        /// Adds the data of the init endpoint through AddInitData; the base adds none.
        /// </summary>
        public virtual Task AddCustomDataAsync() => Task.CompletedTask;

        public void AddInitData(string key, object value) => _initData.AddCustomData(key, value);

        /// <summary>
        /// What AddInitData collected, as one JSON object.
        /// </summary>
        public CustomData InitData => _initData;

        /// <summary>
        /// One page of the rows that the query JSON (pn, ps, sn, so, ss, i) selects.
        /// </summary>
        public virtual object Search(string json)
        {
            var model = new QueryModel(json);
            return DataModel().ListWhere(model);
        }
        #endregion
    }
}
