using FrameSDK.Logging;
using FrameSDK.Services;

namespace FrameSDK.Extensions
{
    public static class LoggerServiceExtension
    {
        /// <summary>
        /// Builds a logger tagged with the controller, action and user; the app name is the one the
        /// logger service carries.
        /// </summary>
        public static FrameLogger CreateLogger(this ILoggerService loggerService, string controllerName,
            string actionName, string userNo, string userName)
        {
            return new FrameLogger(loggerService, controllerName, actionName, userNo, userName);
        }
    }
}
