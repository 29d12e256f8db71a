/*
 * Process-wide entry points for the installer. Initialize prepares localization, the install and
 * data folders and logging, then sets up the web API connection. Exit and Restart release the
 * configuration lock before the process ends or relaunches. MarkActive and IsActive share one
 * marker file in the shared data folder, and that file's existence means an installer run is in
 * progress: MarkActive(true) claims it and MarkActive(false) releases it.
 */
using Installer.Client.Core.Internal;
using Installer.Client.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Installer.Client.Core
{
    public static class Core
    {
        private static readonly string _statePath = Path.Combine(FileSystem.ObleroData, "state.json");

        public static void Initialize(string url = "https://updater.oblero.example/api", string apiKey = "")
        {
            // Loc, folders & logging
            Localization.Initialize();
            IntClient.InstallerPath();
            IntClient.CheckUpdatePath();
            // Called here for its side effect: when the root-directory variable is unset, it is
            // written at machine scope.
            FileSystem.ObleroRoot();
            Logging.Initialize();

            // API
            WebApi.SetConnection(url, apiKey);
        }

        public static void Exit(int exit = 0)
        {
            // The lock is released first because Environment.Exit ends the process and never
            // returns here.
            IntConfig.Unlock();
            Environment.Exit(exit);
        }

        public static void Restart(string[] args)
        {
            // Unlock (as new instance is locked)
            IntConfig.Unlock();

            // Build list of new args
            List<string> argList = new List<string>();
            // Each argument is wrapped in double quotes so that one containing spaces reaches the
            // new process as a single token, e.g. ["a b", "c"] becomes "a b" "c".
            args.ToList().ForEach(x => argList.Add("\"" + x + "\""));
            string joined = string.Join(' ', argList);

            // Start
            Process.Start(Environment.ProcessPath, joined);
        }

        /// <summary>
        /// Returns true only when the state actually changed. Starting fails if the marker already
        /// exists, finishing fails if it is absent, and any IO exception is logged and reported as
        /// false.
        /// </summary>
        public static bool MarkActive(bool active)
        {
            try
            {
                // Start: Create file
                if (active)
                {
                    // Installer runs already
                    if (File.Exists(_statePath))
                    {
                        return false;
                    }

                    // Create the file
                    File.Create(_statePath).Close();
                }

                // Done: Delete file
                else
                {
                    // Installer is not running
                    if (!File.Exists(_statePath))
                    {
                        return false;
                    }

                    // Delete the file
                    File.Delete(_statePath);
                }

                return true;
            }
            catch (Exception e)
            {
                Logging.LogException(e);
                return false;
            }
        }

        public static bool IsActive()
        {
            return File.Exists(_statePath);
        }
    }
}
