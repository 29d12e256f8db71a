/*
 * Checks for and installs .NET runtimes. NetCoreInstalled runs dotnet --list-runtimes and matches
 * the version text, case-insensitively, as a substring of any output line. If starting or reading
 * the process throws, it instead looks for matching folders under the x86 Windows Desktop runtime
 * directory. InstallRuntime writes the setup bytes to a file in the current working directory,
 * runs it quietly without restart, waits for it and then deletes it.
 */
using Sharpunits.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Installer.Client.Core.Utilities
{
    public class NetRuntime
    {
        /// <summary>
        /// checks if a dotnet runtime version is installed on the system
        /// </summary>
        /// <param name="version">Runtime version</param>
        /// <returns>True if installed</returns>
        public static bool NetCoreInstalled(string version)
        {
            try {
                using Process? checkDotNet = Process.Start(new ProcessStartInfo{FileName = "dotnet.exe",Arguments = "--list-runtimes",RedirectStandardOutput = true});

                List<string> dotnetVersionLines = new List<string>();
                while(checkDotNet != null && !checkDotNet.StandardOutput.EndOfStream){
                    string? line = checkDotNet.StandardOutput.ReadLine();
                    if(line != null)
                        dotnetVersionLines.Add(line);
                }

                // Substring match: e.g. "Microsoft.WindowsDesktop.App 6.0" matches any listed line
                // that contains that name followed by a 6.0.x version.
                return dotnetVersionLines.Any(x=>x.ToLower().Contains(version.ToLower()));
            } catch {
                string desktopApp = "C:\\Program Files (x86)\\dotnet\\shared\\Microsoft.WindowsDesktop.App";
                // Only the last space-separated word becomes the folder prefix, so
                // "Microsoft.WindowsDesktop.App 6.0" looks for folders named 6.0.*.
                return Directory.Exists(desktopApp) && System.IO.Directory.GetDirectories(desktopApp, version.Split(' ').Last() + ".*").Any();
            }
        }

        /// <summary>
        /// installs a dotnet version
        /// </summary>
        /// <param name="bytes">Setup executable</param>
        public static void InstallRuntime(byte[] bytes)
        {
            File.WriteAllBytes("dotnet-setup.exe",bytes);
            string setup = "dotnet-setup.exe";

            using Process dotnetInstaller = Process.Start(setup, "/install /quiet /norestart");
            dotnetInstaller.WaitForExit();
            File.Delete(setup);
        }
    }
}
