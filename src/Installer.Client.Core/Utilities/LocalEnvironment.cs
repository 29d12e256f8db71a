/*
 * Collects the ids of running processes whose executables live under an installation's location.
 */
using System.Collections.Generic;
using Installer.Models;
using Sharpunits.IO;
using System.Diagnostics;
using System.Linq;

namespace Installer.Client.Core.Utilities
{
    internal static class LocalEnvironment
    {
        #region Local functions

        internal static List<int> HasRunningProcesses(Installation inst)
        {
            // Initiate
            List<int> result = new List<int>();

            // Get all executables in install directory
            foreach (string exe in Directory.GetFilesRecursive(inst.Location, "*.exe"))
            {
                // Candidates are first found by executable name without extension and then
                // confirmed by full module path. Processes whose main module cannot be read are
                // skipped, and two installs with the same exe name are told apart by path.
                var procs = Process
				    .GetProcessesByName(Path.GetName(exe, false))
				    .Where(x => { try { return x.MainModule.FileName == exe; } catch { return false; } });

                foreach (var proc in procs)
                {
                    result.Add(proc.Id);
                }
            }

            // Return result
            return result;
        }

        #endregion
    }
}
