/*
 * Hands out a new DBLogger for each category name; Dispose has nothing to release.
 */
using Microsoft.Extensions.Logging;

namespace FrameSDK.Logging
{
    public class DBLoggerProvider : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName)
        {
            return new DBLogger(categoryName);
        }

        public void Dispose() { }
    }
}
