/*
 * Loads UI strings from embedded resources chosen by the current UI culture's three-letter ISO
 * language name, falling back to the English set. Initialize must run before GetString. Until
 * then, and for missing keys or formatting errors, lookups return a fixed fallback text.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Installer.Client.Core.Utilities
{
    internal static class Localization
    {
        #region Vars

        private static ResourceManager? _resource;

        #endregion

        #region Static functions

        internal static void Initialize()
        {
            // Find cultures (3-letter config)
            string shortCulture = CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName;
            string resourceName = $"Installer.Client.Core.Resources.texts-{shortCulture}";

            // Check rscs
            bool rscExists = Assembly.GetExecutingAssembly().GetManifestResourceNames().Any(x => x.Contains(resourceName));
            if (rscExists)
            {
                _resource = new ResourceManager(resourceName, Assembly.GetExecutingAssembly());
            }

            // Not found... use default
            if (_resource is null)
            {
                _resource = new ResourceManager("Installer.Client.Core.Resources.texts-eng", Assembly.GetExecutingAssembly());
            }
        }

        /// <summary>
        /// Get the string for a key
        /// </summary>
        /// <param name="key">Key</param>
        internal static string GetString(string key)
        {
            try
            {
                return _resource?.GetString(key) ?? "Text not found";
            }
            catch
            {
                // Return friendly string
                return "Text not found";
            }
        }

        /// <summary>
        /// Fills the looked-up template with String.Format. A template that refers to more
        /// placeholders than values supplied throws FormatException, which is caught and yields the
        /// fallback text.
        /// </summary>
        internal static string GetString(string key, params object[] values)
        {
            try
            {
                return String.Format(_resource?.GetString(key) ?? "Text not found", values);
            }
            catch
            {
                // Return friendly string
                return "Text not found";
            }
        }

        #endregion
    }
}
