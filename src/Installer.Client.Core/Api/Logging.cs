/*
 * Forwards each log level, and exceptions, unchanged to Utilities.Logging, giving code outside the
 * core a public entry point to the internal logger.
 */
using Installer.Client.Core.Utilities;

namespace Installer.Client.Core.Api
{
    /// <summary>
    /// The class is not static, but all of its members are.
    /// </summary>
    public class Logging
    {
        public static void LogInfo(string message)
        {
            Utilities.Logging.LogInfo(message);
        }
        
        public static void LogWarning(string message)
        {
            Utilities.Logging.LogWarning(message);
        }
        
        public static void LogError(string message)
        {
            Utilities.Logging.LogError(message);
        }

        public static void LogException(Exception ex)
        {
            Utilities.Logging.LogException(ex);
        }

        public static void LogDebug(string message)
        {
            Utilities.Logging.LogDebug(message);
        }
    }
}
