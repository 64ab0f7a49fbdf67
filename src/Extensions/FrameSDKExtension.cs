/*
 * Registers FrameSDK with an ASP.NET Core app in two steps. AddFrameSDK copies settings into the
 * static FrameConfig and registers services. UseFrameSDK, called after Build, publishes the root
 * provider and adds the visitor middleware. DbType picks between the SQL Server and PostgreSQL
 * versions of the logger, database and roles services, while all three EF Core contexts use
 * Npgsql.
 */
using FrameSDK.Configs;
using FrameSDK.FrameApi.Services;
using FrameSDK.Logging.Models;
using FrameSDK.Logging.Services;
using FrameSDK.Middleware;
using FrameSDK.Services;
using FrameSDK.UserInfo.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace FrameSDK.Extensions
{
    /// <summary>
    /// Wires FrameSDK into an ASP.NET Core app: its settings, database services, contexts and the
    /// services that its controllers take.
    /// </summary>
    public static class FrameSDKExtension
    {
        /// <summary>
        /// Reads section "Frame" (AppNo, AppName, DbType "PGSQL" or "MSSQL", Level) and the
        /// connection strings Default, DefaultOdbc, User and Log.
        /// </summary>
        public static IServiceCollection AddFrameSDK(this IServiceCollection services, IConfiguration configuration)
        {
            FrameConfig.AppNo = configuration["Frame:AppNo"];
            FrameConfig.AppName = configuration["Frame:AppName"];
            // A missing DbType means PGSQL.
            FrameConfig.DbType = configuration["Frame:DbType"] ?? "PGSQL";
            // An absent or unparsable Level falls back to Trace. Enum.TryParse also accepts
            // numbers, so "4" gives Error.
            FrameConfig.Level = Enum.TryParse(configuration["Frame:Level"], out LogLevel level) ? level : LogLevel.Trace;
            FrameConfig.DefaultConnectionString = configuration.GetConnectionString("Default");
            FrameConfig.DefaultOdbcConnectionString = configuration.GetConnectionString("DefaultOdbc");
            FrameConfig.UserConnectionString = configuration.GetConnectionString("User");
            FrameConfig.LogConnectionString = configuration.GetConnectionString("Log");
            // This is an ordinal, case-sensitive match: "mssql", or any other value, takes the
            // PostgreSQL services.
            bool isMSSQL = FrameConfig.DbType == "MSSQL";

            // Scoped, so each request gets its own Visitor, which the middleware fills and the
            // services' loggers read.
            services.AddScoped<Visitor>();
            services.AddSingleton<IHttpContextAccessor, Contexts.HttpContextAccessor>();
            // These instances are built here, once, from the connection strings read above, and
            // are shared by every request.
            services.AddSingleton<ILoggerService>(isMSSQL
                ? new Services.MSLoggerService(FrameConfig.AppName, FrameConfig.LogConnectionString)
                : new Services.PGLoggerService(FrameConfig.AppName, FrameConfig.LogConnectionString));
            services.AddSingleton<IDBService>(isMSSQL
                ? new MSDBService(FrameConfig.DefaultConnectionString)
                : new PGDBService(FrameConfig.DefaultConnectionString));
            services.AddSingleton<ILogDBService>(isMSSQL
                ? new LogMSDBService(FrameConfig.LogConnectionString)
                : new LogPGDBService(FrameConfig.LogConnectionString));
            // Without a DefaultOdbc connection string, no IODBCService is registered.
            if (!string.IsNullOrEmpty(FrameConfig.DefaultOdbcConnectionString))
            {
                services.AddSingleton<IODBCService>(new ODBCService(FrameConfig.DefaultOdbcConnectionString));
            }

            // Two different UserInfoContext types, one per namespace, share the User connection
            // string; LoggingContext uses Log.
            services.AddDbContext<FrameApi.Contexts.UserInfoContext>(o => o.UseNpgsql(FrameConfig.UserConnectionString));
            services.AddDbContext<Models.UserInfoContext>(o => o.UseNpgsql(FrameConfig.UserConnectionString));
            services.AddDbContext<LoggingContext>(o => o.UseNpgsql(FrameConfig.LogConnectionString));

            services.AddScoped<MenuService>();
            services.AddScoped<ModuleService>();
            services.AddScoped<RightsService>();
            // The roles service is the only DbType-dependent registration that is scoped rather
            // than a shared instance.
            if (isMSSQL)
            {
                services.AddScoped<TRolesXService, RolesXMSSQLService>();
            }
            else
            {
                services.AddScoped<TRolesXService, RolesXPGSQLService>();
            }
            services.AddScoped<ActionService>();
            services.AddScoped<CriticalService>();
            services.AddScoped<DebugService>();
            services.AddScoped<ErrorService>();
            services.AddScoped<InfoService>();
            services.AddScoped<LogLoginService>();
            services.AddScoped<TraceService>();
            services.AddScoped<WarningService>();
            services.AddScoped<UserInfoService>();
            services.AddScoped<LoginService>();
            services.AddScoped<EmailService>();
            return services;
        }

        /// <summary>
        /// Lets DBLogger find its logger service, and fills each request's Visitor with its route.
        /// </summary>
        public static IApplicationBuilder UseFrameSDK(this IApplicationBuilder app)
        {
            // Stores the root provider statically, so it must run before anything resolves
            // services through ServiceLocator.
            ServiceLocator.Instance = app.ApplicationServices;
            // Middleware runs in the order it is added, so only middleware added after this point,
            // and the controllers, see a filled Visitor.
            app.UseMiddleware<VisitorMiddleware>();
            return app;
        }
    }
}
