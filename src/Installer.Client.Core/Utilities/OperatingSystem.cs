/*
 * Thin wrappers over RuntimeInformation.IsOSPlatform for Windows, Linux and macOS, letting callers
 * branch on the current platform.
 */
using System;
using System.Runtime.InteropServices;

namespace Installer.Client.Core.Utilities
{
    internal static class OperatingSystem
    {
        #region Functions

        internal static bool IsWindows()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }

        internal static bool IsLinux()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        }

        internal static bool IsMacOs()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
        }

        #endregion
    }
}
