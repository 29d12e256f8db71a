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

        private static RegistryKey GetObleroRoot(bool write)
        {
            // Local machine, software and Oblero Systems or bail
            using RegistryKey? d = Registry.LocalMachine.OpenSubKey("Software\\WOW6432Node", writable: true);
            return d!.OpenSubKey("Oblero Systems", write) ?? d!.CreateSubKey("Oblero Systems", write);
        }

        #endregion

        #region General

        internal static void WriteKey(string key, string value)
        {
            GetObleroRoot(write: true)!.SetValue(key, value, RegistryValueKind.String);
        }

        internal static void WriteKey(string key, int value)
        {
            GetObleroRoot(write: true)!.SetValue(key, value, RegistryValueKind.DWord);
        }

        internal static string? ReadString(string key)
        {
            if (GetObleroRoot(write: false)!.GetValue(key) is string d)
            {
                return d;
            }
            
            return null;
        }

        internal static int? ReadInt(string key)
        {
            if (GetObleroRoot(write: false)!.GetValue(key) is int d)
            {
                return d;
            }

            return null!;
        }

        #endregion

        #region Oblero: Default installations

        internal static void WriteDefaultInst(Installation inst)
        {
            // Create reg and write values
            RegistryKey product = GetObleroRoot(write: true)!.CreateSubKey(inst.ProductId.ToString())!;
            product.SetValue("guid", inst.InstallationId.ToString());
            product.SetValue("path", inst.Location);
        }

        internal static Guid? DefaultInstGuid(Guid productId)
        {
            // No reg found
            RegistryKey? d = GetObleroRoot(write: false)!.OpenSubKey(productId.ToString());
            if (d is null)
            {
                return null!;
            }

            // Extract guid or bail
            if (d.GetValue("guid") is not string e || !Guid.TryParse(e, out Guid f))
            {
                return null;
            }

            return f;
        }

        internal static string? DefaultInstPath(Guid productId)
        {
            // No reg found
            RegistryKey? d = GetObleroRoot(write: false).OpenSubKey(productId.ToString());
            if (d is null)
            {
                return null;
            }

            // Extract path or bail
            if (d.GetValue("path") is not string e)
            {
                return null;
            }

            return e;
        }

        #endregion

        #region Oblero: Extensions

        internal static void RegisterExtension(Installation inst, LocalFileExtension ext, bool isDefault)
        {
            // Prog id
            string progId = $"{inst.InstallationId}.{ext.Original.Extension}";
            ext.ProgId = progId;

            // Registry paths
            RegistryKey box = Registry.LocalMachine.OpenSubKey(@"Software\Classes", writable: true)!;
            RegistryKey type = box.CreateSubKey(@$".{ext.Original.Extension}")!;
            RegistryKey unit = box.CreateSubKey(progId)!;

            // Default to this extension?
            if (isDefault && ext.Original.DefaultOpen)
            {
                type.SetValue("", progId);
            }

            // Extension's Default Program Association to Oblero
            type.CreateSubKey(@$"OpenWithProgids\{progId}");

            // Fetch icon 
            RegistryKey icon = unit.CreateSubKey(@"DefaultIcon")!;
            icon.SetValue("", ext.IconPath);

            // .ext\ShellNew
            if (ext.Original.AddToNewMenu)
            {
                RegistryKey add = type.CreateSubKey(@"ShellNew");
                add.SetValue("NullFile", "");
            }

            // Write properties
            unit.SetValue("", ext.Original.Name);
            unit.SetValue("FriendlyAppName", ext.Description);

            // Context menu actions
            RegistryKey verb = unit
                .CreateSubKey(@$"Shell\{ext.Original.Verb}");
            verb.SetValue("", ext.MenuText);
            verb.CreateSubKey(@"Command").SetValue("", ext.Command);
        }

        internal static void RemoveExtension(Installation inst, LocalFileExtension ext, bool complete = false)
        {
            try
            {
                // Get reg
                string progId = ext.ProgId;
                RegistryKey reg = Registry.LocalMachine.OpenSubKey(@"Software\Classes", writable: true)!;

                // Check for values and delete
                if (reg.OpenSubKey(progId) != null)
                {
                    reg.DeleteSubKeyTree(progId);
                }

                // Delete this installation's association with the extension if complete (no more files with the ext)
                if (complete)
                {
                    RegistryKey? type = reg.OpenSubKey($".{ext.Original.Extension}", writable: true);
                    type?.DeleteSubKeyTree($@"OpenWithProgids\{progId}", throwOnMissingSubKey: false);
                    if (type?.GetValue("") as string == progId) type!.DeleteValue("");
                }
            }
            catch { }
        }

        #endregion

        #region Add/Remove Programs

        private static RegistryKey? GetUninstallRoot(bool write)
        {
            // Local machine uninstall key
            return Registry.LocalMachine.OpenSubKey(@"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall", writable: write);
        }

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
