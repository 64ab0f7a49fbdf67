 /*
  * Writes log entries for one request's controller, action and user straight to an ILoggerService.
  * Each level helper calls Log, which filters, records a stack trace when asked and no exception
  * is given, formats the message with string.Format and then calls the service. ErrorX, ActionX
  * and the three-argument Action skip Log, format info instead of message and never record a stack
  * trace. Null names become empty strings, so the service gets non-null user and location fields.
  */
 using FrameSDK.Configs;
using FrameSDK.Middleware;
using FrameSDK.Services;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace FrameSDK.Logging
{
    /// <summary>
    /// framesdk 框架日志，默认通过 framesdk 框架输出 
    /// </summary>
    public class FrameLogger
    {
        string _controller;
        string _action;
        string _userNo;
        string _userName;
        readonly ILoggerService _service;

        /// <summary>
        /// Copies the route and user fields from the Visitor at construction, so later changes to
        /// the Visitor are not seen.
        /// </summary>
        public FrameLogger(ILoggerService service, Visitor visitor)
        {
            _service = service;
            _controller = visitor.Controller ?? "";
            _action = visitor.Action ?? "";
            _userNo = visitor.UserNo ?? "";
            _userName = visitor.UserName ?? "";
        }

        public FrameLogger(ILoggerService service, string contr, string act, string uno, string un)
        {
            _service = service;
            _controller = contr ?? "";
            _action = act ?? "";
            _userNo = uno ?? "";
            _userName = un ?? "";
        }

        public void Log(LogLevel level, bool isRecordStack, Exception? exception, string? message, params object[] args)
        {
            // Information, Warning, Error, Critical and None are always written, because None
            // sorts above them all; Trace and Debug are written only when FrameConfig.Level is at
            // or below them.
            if (level >= LogLevel.Information || FrameConfig.Level <= level)
            {
                string? stackTrace = null;
                string? exceptionDetail = null;
                string? code = null;
                string? info = null;
                // With an exception, its Message goes to code and its full text, which carries its
                // own stack, to exceptionDetail; a fresh stack trace of the calling code is taken
                // only when there is no exception.
                if (exception != null)
                {
                    code = exception.Message;
                    exceptionDetail = exception.ToString();
                }
                else if (isRecordStack)
                {
                    stackTrace = new StackTrace().ToString();
                }

                bool isnull = message == null;
                // Action(null, 5) logs "5" as info and leaves message null.
                if (level == LogLevel.None && isnull && args.Length == 1)
                {
                    info = args[0].ToString();
                }

                // Formatting runs only when args are given, so a message with literal braces and
                // no args is logged as is; Info("{0} rows", 5) gives "5 rows".
                if (!isnull && args.Length > 0)
                {
                    message = string.Format(message, args);
                }

                _service.Logging(level, _userNo, _userName, _controller, _action, stackTrace, exceptionDetail, code, info, message);
            }
        }

        public void Trace(string? message, params object[] args)
        {
            Log(LogLevel.Trace, false, null, message, args);
        }

        public void Trace(Exception? exception, string? message, params object[] args)
        {
            Log(LogLevel.Trace, true, exception, message, args);
        }

        public void Debug(string? message, params object[] args)
        {
            Log(LogLevel.Debug, false, null, message, args);
        }

        public void Debug(Exception? exception, string? message, params object[] args)
        {
            Log(LogLevel.Debug, true, exception, message, args);
        }

        public void Info(string? message, params object[] args)
        {
            Log(LogLevel.Information, false, null, message, args);
        }

        public void Info(Exception? exception, string? message, params object[] args)
        {
            Log(LogLevel.Information, true, exception, message, args);
        }

        /// <summary>
        /// From Warning up, entries without an exception carry the caller's stack trace; the Trace,
        /// Debug and Info forms without one do not.
        /// </summary>
        public void Warning(string? message, params object[] args)
        {
            Log(LogLevel.Warning, true, null, message, args);
        }

        public void Warning(Exception? exception, string? message, params object[] args)
        {
            Log(LogLevel.Warning, true, exception, message, args);
        }

        public void Error(string? message, params object[] args)
        {
            Log(LogLevel.Error, true, null, message, args);
        }

        public void Error(Exception? exception)
        {
            // The exception's Message also serves as the message, with no args.
            Log(LogLevel.Error, true, exception, exception.Message, System.Array.Empty<object>());
        }

        public void Error(Exception? exception, string? message, params object[] args)
        {
            Log(LogLevel.Error, true, exception, message, args);
        }

        /// <summary>
        /// Always writes at Error with no stack trace; args format info, while message is passed
        /// unformatted.
        /// </summary>
        public void ErrorX(Exception? exception, string? message, string? info, params object[] args)
        {
            string? code = null;
            string? exceptionDetail = null;
            string? stackTrace = null;

            if (exception != null)
            {
                code = exception.Message;
                exceptionDetail = exception.ToString();
            }

            if (args.Length > 0)
            {
                info = string.Format(info, args);
            }

            _service.Logging(LogLevel.Error, _userNo, _userName, _controller, _action, stackTrace, exceptionDetail, code, info, message);
        }

        public void Critical(string message, params object[] args)
        {
            Log(LogLevel.Critical, true, null, message, args);
        }

        public void Critical(Exception? exception, string? message, params object[] args)
        {
            Log(LogLevel.Critical, true, exception, message, args);
        }

        public void Action(string? message, params object[] args)
        {
            // LogLevel.None marks action entries, and it passes the level check in Log at any
            // setting.
            Log(LogLevel.None, false, null, message, args);
        }

        /// <summary>
        /// Unlike Action(message, args), args format info, not message, and the level check is
        /// skipped. Called with two strings alone, as Action(message, args) would be, info also
        /// fills a message that has a {0} placeholder.
        /// </summary>
        public void Action(string? message, string? info, params object[] args)
        {
            if (args.Length > 0)
            {
                info = string.Format(info, args);
            }
            else if (message != null && message.Contains("{0"))
            {
                message = string.Format(message, info);
            }
            _service.Logging(LogLevel.None, _userNo, _userName, _controller, _action, null, null, null, info, message);
        }

        public void Action(Exception? exception, string? message, params object[] args)
        {
            Log(LogLevel.None, true, exception, message, args);
        }

        /// <summary>
        /// Like the three-argument Action, minus the fallback that puts info into a message holding
        /// {0}.
        /// </summary>
        public void ActionX(string? message, string? info, params object[] args)
        {
            if (args.Length > 0)
            {
                info = string.Format(info, args);
            }
            _service.Logging(LogLevel.None, _userNo, _userName, _controller, _action, null, null, null, info, message);
        }
    }
}
