using FrameSDK.Configs;
using FrameSDK.Logging;
using FrameSDK.Services;

namespace FrameSDK.Extensions
{
    public static class LoggerServiceExtension
    {
        /// <summary>
        /// Builds a logger tagged with the app name from FrameConfig plus the controller, action
        /// and user.
        /// </summary>
        public static FrameLogger CreateLogger(this ILoggerService loggerService, string controllerName,
            string actionName, string userNo, string userName)
        {
            return new FrameLogger(loggerService, FrameConfig.AppName, controllerName, actionName, userNo, userName);
        }
    }
}
