/*
 * Reads and writes the installer's registry data under HKLM. A vendor key under the 32-bit
 * WOW6432Node software branch holds plain values and, per product id, the default installation's
 * id and path. File extension associations go under Software\Classes with one prog id per
 * installation and extension. Add/Remove Programs entries go under the 32-bit Uninstall key, one
 * subkey per installation id. The registration methods report failure as false, RemoveExtension
 * ignores errors, and the remaining writers let exceptions reach the caller.
 */
using Installer.Client.Core;
using Installer.Models;
using Microsoft.Win32;
using Sharpunits.IO;
using System;

namespace Installer.Client.Core.Utilities
{
    internal static class RegUtil
    {
        #region Private functions

        /// <summary>
        /// Opens the WOW6432Node software key, then opens the vendor subkey or creates it when
        /// missing, so readers get a key back even on first use. The software key is disposed on
        /// return, while the vendor key returned is left to the caller.
        /// </summary>
        private static RegistryKey GetObleroRoot(bool write)
        {
            // Local machine, software and Oblero Systems or bail
            using RegistryKey? software = Registry.LocalMachine.OpenSubKey("Software\\WOW6432Node", writable: true);
            return software!.OpenSubKey("Oblero Systems", write) ?? software!.CreateSubKey("Oblero Systems", write);
        }

        #endregion

        #region General

        /// <summary>
        /// Stored as REG_SZ, while the int overload stores REG_DWORD. ReadString and ReadInt return
        /// null when the stored kind does not match the one they expect.
        /// </summary>
        internal static void WriteKey(string key, string value)
        {
            GetObleroRoot(write: true)!.SetValue(key, value, RegistryValueKind.String);
        }

        internal static void WriteKey(string key, int value)
        {
            GetObleroRoot(write: true)!.SetValue(key, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Returns the value only when it is stored as a string; a missing value or one of another
        /// type yields null.
        /// </summary>
        internal static string? ReadString(string key)
        {
            if (GetObleroRoot(write: false)!.GetValue(key) is string value)
            {
                return value;
            }
            
            return null;
        }

        internal static int? ReadInt(string key)
        {
            if (GetObleroRoot(write: false)!.GetValue(key) is int value)
            {
                return value;
            }

            return null!;
        }

        #endregion

        #region Oblero: Default installations

        /// <summary>
        /// Creates or reopens the product-id subkey and stores the installation id and location,
        /// which DefaultInstGuid and DefaultInstPath read back.
        /// </summary>
        internal static void WriteDefaultInst(Installation inst)
        {
            // Create reg and write values
            RegistryKey product = GetObleroRoot(write: true)!.CreateSubKey(inst.ProductId.ToString())!;
            product.SetValue("guid", inst.InstallationId.ToString());
            product.SetValue("path", inst.Location);
        }

        /// <summary>
        /// Null when the product key is absent, when the guid value is missing or not a string, or
        /// when it does not parse as a Guid.
        /// </summary>
        internal static Guid? DefaultInstGuid(Guid productId)
        {
            // No reg found
            RegistryKey? product = GetObleroRoot(write: false)!.OpenSubKey(productId.ToString());
            if (product is null)
            {
                return null!;
            }

            // Extract guid or bail
            if (product.GetValue("guid") is not string guid || !Guid.TryParse(guid, out Guid instId))
            {
                return null;
            }

            return instId;
        }

        internal static string? DefaultInstPath(Guid productId)
        {
            // No reg found
            RegistryKey? product = GetObleroRoot(write: false).OpenSubKey(productId.ToString());
            if (product is null)
            {
                return null;
            }

            // Extract path or bail
            if (product.GetValue("path") is not string path)
            {
                return null;
            }

            return path;
        }

        #endregion

        #region Oblero: Extensions

        /// <summary>
        /// The prog id is "&lt;installation id&gt;.&lt;extension&gt;", e.g. "&lt;guid&gt;.pdf". It
        /// is stored back on ext because RemoveExtension deletes by that value.
        /// </summary>
        internal static void RegisterExtension(Installation inst, LocalFileExtension ext, bool isDefault)
        {
            // Prog id
            string progId = $"{inst.InstallationId}.{ext.Original.Extension}";
            ext.ProgId = progId;

            // Registry paths
            RegistryKey classes = Registry.LocalMachine.OpenSubKey(@"Software\Classes", writable: true)!;
            RegistryKey type = classes.CreateSubKey(@$".{ext.Original.Extension}")!;
            RegistryKey progIdKey = classes.CreateSubKey(progId)!;

            // Default to this extension?
            if (isDefault && ext.Original.DefaultOpen)
            {
                type.SetValue("", progId);
            }

            // Extension's Default Program Association to Oblero
            type.CreateSubKey(@$"OpenWithProgids\{progId}");

            // Fetch icon 
            RegistryKey icon = progIdKey.CreateSubKey(@"DefaultIcon")!;
            icon.SetValue("", ext.IconPath);

            // .ext\ShellNew
            if (ext.Original.AddToNewMenu)
            {
                // A ShellNew key with an empty NullFile value lets Explorer's New menu create an
                // empty file of this type.
                RegistryKey add = type.CreateSubKey(@"ShellNew");
                add.SetValue("NullFile", "");
            }

            // Write properties
            progIdKey.SetValue("", ext.Original.Name);
            progIdKey.SetValue("FriendlyAppName", ext.Description);

            // Context menu actions
            RegistryKey verb = progIdKey
                .CreateSubKey(@$"Shell\{ext.Original.Verb}");
            // The verb subkey name comes from the server response; its default value is the menu
            // text, and its Command subkey holds the command line run for the file.
            verb.SetValue("", ext.MenuText);
            verb.CreateSubKey(@"Command").SetValue("", ext.Command);
        }

        /// <summary>
        /// Deletes the prog id tree. With complete set, it also removes this prog id from
        /// OpenWithProgids and clears the extension's default value only when that value still
        /// points here, leaving other installations' associations in place. Any exception is
        /// swallowed.
        /// </summary>
        internal static void RemoveExtension(Installation inst, LocalFileExtension ext, bool complete = false)
        {
            try
            {
                // Get reg
                string progId = ext.ProgId;
                RegistryKey classes = Registry.LocalMachine.OpenSubKey(@"Software\Classes", writable: true)!;

                // Check for values and delete
                if (classes.OpenSubKey(progId) != null)
                {
                    classes.DeleteSubKeyTree(progId);
                }

                // Delete this installation's association with the extension if complete (no more files with the ext)
                if (complete)
                {
                    RegistryKey? type = classes.OpenSubKey($".{ext.Original.Extension}", writable: true);
                    type?.DeleteSubKeyTree($@"OpenWithProgids\{progId}", throwOnMissingSubKey: false);
                    if (type?.GetValue("") as string == progId) type!.DeleteValue("");
                }
            }
            catch { }
        }

        #endregion

        #region Add/Remove Programs

        /// <summary>
        /// Null when the Uninstall key cannot be opened.
        /// </summary>
        private static RegistryKey? GetUninstallRoot(bool write)
        {
            // Local machine uninstall key
            return Registry.LocalMachine.OpenSubKey(@"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall", writable: write);
        }

        /// <summary>
        /// Writes every Add/Remove Programs field, with VersionMajor and VersionMinor taken from
        /// the parsed version and DisplayIcon written only when set. Any exception, including one
        /// caused by a null uninstall root, returns false.
        /// </summary>
        internal static bool WriteRegistration(WindowsRegistration reg)
        {
            // Get ARP registry
            try
            {
                // Fetch registry and write
                RegistryKey key = GetUninstallRoot(write: true)!.CreateSubKey($"{reg.InstallationId}", writable: true);

                // Write stuff
                key.SetValue("DisplayName", reg.DisplayName, RegistryValueKind.String);
                key.SetValue("DisplayVersion", reg.DisplayVersion, RegistryValueKind.String);
                key.SetValue("Publisher", reg.Publisher, RegistryValueKind.String);
                key.SetValue("VersionMajor", reg.Version.Major, RegistryValueKind.DWord);
                key.SetValue("VersionMinor", reg.Version.Minor, RegistryValueKind.DWord);
                key.SetValue("Version", reg.FullVersion, RegistryValueKind.String);
                // DateTime.ToString() uses the current culture's default format, so the stored
                // text depends on the machine's locale.
                key.SetValue("InstallDate", reg.InstallDate.ToString(), RegistryValueKind.String);
                key.SetValue("InstallLocation", reg.InstallLocation, RegistryValueKind.String);
                key.SetValue("EstimatedSize", reg.EstimatedSize, RegistryValueKind.DWord);
                key.SetValue("UninstallString", reg.UninstallString, RegistryValueKind.String);

                // Write optionals
                if (reg.DisplayIcon is not null)
                {
                    key.SetValue("DisplayIcon", reg.DisplayIcon, RegistryValueKind.String);
                }

                // Done
                return true;
            }
            catch
            {
                // FAILED
                return false;
            }
        }

        /// <summary>
        /// Refreshes only name, display version, version parts and location, and opens the key or
        /// creates it if missing. Publisher, install date, size, uninstall string and icon keep the
        /// values first written.
        /// </summary>
        internal static bool UpdateRegistration(WindowsRegistration reg)
        {
            // Get ARP registry
            try
            {
                // Fetch registry and write
                RegistryKey key = GetUninstallRoot(write: true)!.CreateSubKey($"{reg.InstallationId}", writable: true);

                // Write stuff
                key.SetValue("DisplayName", reg.DisplayName, RegistryValueKind.String);
                key.SetValue("DisplayVersion", reg.DisplayVersion, RegistryValueKind.String);
                key.SetValue("VersionMajor", reg.Version.Major, RegistryValueKind.DWord);
                key.SetValue("VersionMinor", reg.Version.Minor, RegistryValueKind.DWord);
                key.SetValue("Version", reg.FullVersion, RegistryValueKind.String);
                key.SetValue("InstallLocation", reg.InstallLocation, RegistryValueKind.String);

                // Done
                return true;
            }
            catch
            {
                // FAILED
                return false;
            }
        }

        /// <summary>
        /// Deletes the installation's uninstall subkey tree; returns false when the subkey is
        /// missing or cannot be deleted.
        /// </summary>
        internal static bool RemoveRegistration(Guid instId)
        {
            // Get ARP registry
            try
            {
                // Fetch registry and delete
                GetUninstallRoot(write: true)!.DeleteSubKeyTree($"{instId}");

                // Done
                return true;
            }
            catch
            {
                // FAILED
                return false;
            }
        }

        #endregion
    }
}
