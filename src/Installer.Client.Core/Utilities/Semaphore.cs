/*
 * File-based locks. Locking a file creates a sibling marker named with a tilde prefix
 * (C:\App\app.exe becomes C:\App\~app.exe) that holds the owning process id. A marker is treated
 * as orphaned, and is taken over on the next lock, when its process no longer runs or its content
 * cannot be parsed. LockFile succeeds on a free or orphaned file and again for the current owner.
 * UnlockFile removes only markers owned by this process.
 */
using System;
using Sharpunits.IO;
using System.Diagnostics;
using System.Linq;

namespace Installer.Client.Core.Utilities
{
    internal static class Semaphore
    {
        private static readonly string _processId = Environment.ProcessId.ToString();
        private const String Prefix = "~";

        internal static bool LockFile(string file)
        {
            return GetSemaphore(file);
        }

        internal static bool UnlockFile(string file)
        {
            return DeleteSemaphore(file);
        }

        internal static bool OwnsLock(string file)
        {
            return OwnsSemaphore(file);
        }

        internal static bool IsLocked(string file)
        {
            return HasSemaphore(file);
        }

        private static bool GetSemaphore(string file)
        {
            string semaphore = GetSemaphorePath(file);
            // Creates the marker's folder before anything is written there.
            Directory.Create(File.GetDirectory(semaphore));

            // File exists
            if (File.Exists(semaphore))
            {
                // Orphaned: Delete
                if(IsOrphaned(semaphore))
                {
                    File.Delete(semaphore);
                }

                // Owned by current process
                else
                {
                    // A live marker belongs to someone else unless its content is this process id,
                    // so locking twice from the same process still returns true.
                    return File.ReadAllText(semaphore) == _processId;
                }
            }

            // Create
            File.WriteAllText(semaphore, _processId);
            return true;
        }

        private static bool OwnsSemaphore(string file)
        {
            string semaphore = GetSemaphorePath(file);
            return File.Exists(semaphore) && File.ReadAllText(semaphore) == _processId;
        }

        private static bool HasSemaphore(string file)
        {
            string semaphore = GetSemaphorePath(file);
            // True for a lock held by any live process, this one included.
            return File.Exists(semaphore) && !IsOrphaned(semaphore);
        }

        private static bool DeleteSemaphore(string file)
        {
            string semaphore = GetSemaphorePath(file);

            // Owned by current process
            if (OwnsSemaphore(file))
            {
                File.Delete(semaphore);
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// A missing marker, unreadable or non-numeric content, and failures while listing
        /// processes all count as orphaned.
        /// </summary>
        private static bool IsOrphaned(string semaphore)
        {
            if(!File.Exists(semaphore))
            {
                return true;
            }

            try
            {
                // Get process id and find the process
                int pid = int.Parse(File.ReadAllText(semaphore));
                Process[] procs = Process.GetProcesses();
                Process? proc = procs.FirstOrDefault(x => x.Id == pid);

                // File is orphaned if no process has this id, or it has exited
                bool orphaned = proc is null || proc.HasExited;
                // Every Process in the array holds an OS handle, so all of them are disposed once
                // the check is done.
                foreach (Process p in procs) p.Dispose();
                return orphaned;
            }
            catch
            {
                // any error = orphaned
                return true;
            }
        }

        private static string GetSemaphorePath(string file)
        {
            // Strip filename from path
            string directory = File.GetDirectory(file);

            // Strip filename and insert sempahore sign (~filename.ext)
            string name = File.GetName(file);
            string insert = $"{Prefix}{name}";

            // Re-Join named
            return Path.Combine(directory, insert);
        }
    }
}
