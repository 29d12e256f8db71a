/*
 * Appends plain-text lines to a single log file in the shared data folder. Each write opens the
 * file in append mode and closes it again, so no handle is held between calls, and every write
 * swallows its own IO errors so that logging cannot fail the caller. Initialize creates the data
 * folder, removes an empty leftover log and reads the debug switch. StartAction and EndAction
 * frame a run with divider lines, and the action name is kept in shared state between the two
 * calls.
 */
using System;
using Sharpunits.IO;
using System.IO;
using Directory = Sharpunits.IO.Directory;
using File = Sharpunits.IO.File;
using Path = Sharpunits.IO.Path;

namespace Installer.Client.Core.Utilities
{
    internal static class Logging
    {
        private static readonly string _logPath = Path.Combine(FileSystem.ObleroData, "installer.log");
        private static bool _debugLog = false;
        /// <summary>
        /// Width in characters of the divider line written around each action.
        /// </summary>
        private const int _width = 120;
        private static string _divider = new string('-', _width);
        /// <summary>
        /// Set by StartAction and reused by EndAction; it stays empty if EndAction runs without a
        /// prior start.
        /// </summary>
        private static string _action = "";

        /// <summary>
        /// Debug output is enabled only when the debug environment variable is exactly "1"; any
        /// other value, or an unset variable, keeps LogDebug silent. Setup errors are swallowed,
        /// and later writes then fail quietly on their own.
        /// </summary>
        internal static void Initialize()
        {
            try
            {
                // Create data dir
                if (!Directory.Exists(FileSystem.ObleroData))
                {
                    Directory.Create(FileSystem.ObleroData);
                }

                // Delete file if it's empty
                if (File.Exists(_logPath) && File.GetLength(_logPath) == 0)
                {
                    File.Delete(_logPath);
                }

                // Determine debug mode
                _debugLog = Environment.GetEnvironmentVariable("oblero_installer_debug") == "1";
            }
            catch
            {
                // Log cannot be initiated
            }
        }

        #region Logging

        internal static void LogException(Exception exception)
        {
            // Message and stack trace become two separate error lines; an exception that was never
            // thrown has a null StackTrace, which gives an empty message part.
            LogLine(exception.Message, "E");
            LogLine(exception.StackTrace, "E");
        }

        internal static void LogError(string message)
        {
            LogLine(message, "E");
        }

        internal static void LogWarning(string message)
        {
            LogLine(message, "W");
        }

        internal static void LogInfo(string message)
        {
            LogLine(message, "I");
        }

        internal static void LogDebug(string message)
        {
            if (_debugLog)
            {
                LogLine(message, "D");
            }
        }

        #endregion

        #region Log Actions

        internal static void StartAction(string action)
        {
            try
            {
                // Set action name
                _action = action;

                // Write divider, prompt and action name
                using StreamWriter writer = new StreamWriter(_logPath, true);
                writer.WriteLine(_divider);
                writer.WriteLine($"Running program: \"{Environment.ProcessPath}\"");
                writer.WriteLine($"Running action: {_action}");
                writer.WriteLine(_divider);
                writer.Close();
            }
            catch { }
        }

        internal static void EndAction()
        {
            try
            {
                // Write action end and divider
                using StreamWriter writer = new StreamWriter(_logPath, true);
                writer.WriteLine($"{_action} completed");
                writer.WriteLine(_divider);
                writer.Close();
            }
            catch { }
        }

        #endregion

        #region Private functions

        private static void LogLine(string message, string severity)
        {
            try
            {
                // Write
                using StreamWriter writer = new StreamWriter(_logPath, true);
                // The "g" format uses the current culture's short date and short time, so
                // timestamps carry no seconds.
                writer.WriteLine($"[{severity}] [{DateTime.Now:g}]: {message}");
                writer.Close();
            }
            catch { }
        }

        #endregion
    }
}
