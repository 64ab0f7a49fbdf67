/*
 * Extension methods that register DBLoggerProvider and reach DBLogger-only members through a plain
 * ILogger, plus LogAction helpers that write at Debug level through the standard logging
 * extensions.
 */
using FrameSDK.Services;

using Microsoft.Extensions.Logging;

namespace FrameSDK.Logging
{
    public static class DBLoggerFactoryExtensions
    {
        public static ILoggerFactory AddDBLogger(this ILoggerFactory factory)
        {
            factory.AddProvider(new DBLoggerProvider());
            return factory;
        }

        public static void InitLogger(this ILogger logger, ILoggerService service, string userNo, string userName, string controllerName, string actionName)
        {
            // An exact type test: loggers of any other type, subclasses included, are left
            // untouched without error.
            if (logger.GetType() == typeof(DBLogger))
            {
                ((DBLogger)logger).Init(service, controllerName, actionName, userNo, userName);
            }
        }

        public static ILoggerService GetLoggingService(this ILogger logger)
        {
            // A direct cast, so a logger that is not a DBLogger throws InvalidCastException; Login
            // below casts the same way.
            return ((DBLogger)logger).LoggingService;
        }

        public static void SetLoggingService(this ILogger logger, ILoggerService service)
        {
            if (logger.GetType() == typeof(DBLogger))
            {
                ((DBLogger)logger).LoggingService = service;
            }
        }

        public static void Login(this ILogger logger, string userNo, string userName, int result, string ip, string proxy, string remark)
        {
            ((DBLogger)logger).Login(userNo, userName, result, ip, proxy, remark);
        }

        public static void LogAction(this ILogger logger, EventId eventId, Exception exception, string message, params object[] args)
        {
            logger.Log(LogLevel.Debug, eventId, exception, message, args);
        }

        public static void LogAction(this ILogger logger, EventId eventId, string message, params object[] args)
        {
            logger.Log(LogLevel.Debug, eventId, message, args);
        }

        public static void LogAction(this ILogger logger, Exception exception, string message, params object[] args)
        {
            logger.Log(LogLevel.Debug, exception, message, args);
        }

        /// <summary>
        /// A call with a message and one string argument binds here rather than to the overload
        /// below.
        /// </summary>
        public static void LogAction(this ILogger logger, string message, string info, params object[] args) 
        {
            // info is put in front of args, so it fills {0} and the rest shift up: LogAction("{0}
            // saved {1}", "x", 3) logs "x saved 3".
            logger.Log(LogLevel.Debug, message, args.Prepend(info).ToArray());
        }

        public static void LogAction(this ILogger logger,  string message, params object[] args)
        {
            logger.Log(LogLevel.Debug, message, args);
        }

    }
}
