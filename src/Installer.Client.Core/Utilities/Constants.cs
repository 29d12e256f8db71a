/*
 * Holds a shared relative path to an exit batch file.
 */
namespace Installer.Client.Core.Utilities
{
    internal static class Constants
    {
        internal const string ExitBatch = "./exit.bat";
    }
}
