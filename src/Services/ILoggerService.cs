/*
 * Declares the contract for a logging service: a synchronous call that writes a general log entry
 * and an asynchronous call that records a login, each returning an int.
 */
using FrameSDK.Logging;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Threading.Tasks;

namespace FrameSDK.Services;

public interface ILoggerService
{
    int Logging(LogLevel level, string userNo, string userName, string controller, string action, string stack, string trace, string exceptionMsg, string exceptionInfo, string message);
    Task<int> Login(string userNo, string userName, int result, string ip, string proxy, string remark);
}
