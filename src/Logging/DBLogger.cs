/*
 * An ILogger that hands each entry, with the controller, action and user set through Init, to an
 * ILoggerService. Log filters by FrameConfig.Level, and WriteLog maps the formatted text and any
 * exception onto the service's Logging call; Login forwards sign-in records. The service comes
 * from Init, from the setter, or on first use from the ServiceLocator. Until Init runs, the
 * controller, action and user fields are null.
 */
using FrameSDK.Configs;

using FrameSDK.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace FrameSDK.Logging
{
    /// <summary>
    /// 数据库 Logger
    /// </summary>
    public class DBLogger : ILogger
    {
        string _name;
        string _controller;
        string _action;
        string _userNo;
        string _userName;
        ILoggerService _loggerService;

        /// <summary>
        /// Looked up once from the ServiceLocator when nothing has been set, then kept; Init or the
        /// setter replace it.
        /// </summary>
        public ILoggerService LoggingService
        {
            get
            {
                if (_loggerService == null)
                {
                    _loggerService = ServiceLocator.Instance.GetService<ILoggerService>();
                }
                return _loggerService;
            }
            set { _loggerService = value; }
        }

        public DBLogger(string name)
        {
            _name = name;
        }

        public void Init(ILoggerService service, string controller, string action, string userNo, string userName)
        {
            _loggerService = service;
            _controller = controller;
            _action = action;
            _userNo = userNo;
            _userName = userName;
        }

        /// <summary>
        /// Scopes are not kept; callers get null as the scope object.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        /// <summary>
        /// Entries at or above the configured level pass: with FrameConfig.Level at Warning,
        /// Information is dropped and Error kept.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel)
        {
            return FrameConfig.Level <= logLevel;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string>? formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            WriteLog(logLevel, eventId, state, exception, formatter);
        }

        private void WriteLog<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string>? formatter)
        {
            // The formatted text goes to info; with an exception, message is replaced by its
            // Message and its full text goes to exceptionDetail. Stack trace and code are always
            // passed as null.
            string message = formatter?.Invoke(state, exception);
            string stackTrace = null;
            string exceptionDetail = null;
            string info = message;
            string code = null;
            if (exception != null)
            {
                message = exception.Message;
                exceptionDetail = exception.ToString();
            }

            LoggingService.Logging(logLevel, _userNo, _userName, _controller, _action, stackTrace, exceptionDetail, code, info, message);
        }

        /// <summary>
        /// Failures in the service are written to the console and not rethrown.
        /// </summary>
        public void Login(string userNo, string userName, int result, string ip, string proxy, string remark)
        {
            try
            {
                LoggingService.Login(userNo, userName, result, ip, proxy, remark);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}
