/*
 * Holds process-wide settings for the library as internal static fields that other code in the
 * assembly assigns and reads; nothing here sets them, so each stays null or default until
 * assigned.
 */
using System.Reflection;
using Microsoft.Extensions.Logging;

namespace FrameSDK.Configs
{
    static class FrameConfig
    {
        #region Fields
        internal static string AppNo;
        internal static string AppName;
        internal static string DefaultConnectionString;
        internal static string DefaultOdbcConnectionString;
        internal static string UserConnectionString;
        internal static string LogConnectionString;
        internal static LogLevel Level;
        internal static string DbType;
        #endregion

        #region Calculated fields
        /// <summary>
        /// Read from this assembly's informational version attribute on each access, not cached.
        /// </summary>
        internal static string AppVersion => Assembly.GetAssembly(typeof(FrameConfig))
                                                     .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                                                     .InformationalVersion;
        #endregion
    }
}
