/*
 * Path and permission helpers for the installer. The root install folder comes from a
 * machine-level environment variable, which is created under Program Files when missing. Install
 * directories, file targets and temp folders are derived from that root, from an installation's
 * location and from product metadata. InitializeDirectories creates the root and shared data
 * folders, grants the built-in Users group read and execute on the data folder, and resets files
 * beneath it to inherit from their parent. The permission helpers log their failures instead of
 * throwing.
 */
using Installer.Models;
using Installer.Models.Responses;
using Installer.Utilities;
using Sharpunits.IO;
using System;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Installer.Client.Core.Utilities
{
    internal static class FileSystem
    {
        #region Consts & Vars

        private static readonly string _programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        private static readonly string _progData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        private static readonly string _appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        // Data folders
        internal static readonly string ObleroData = Path.Combine(_progData, "Oblero Systems");
        /// <summary>
        /// Per-user roaming counterpart of the shared data folder, which sits under ProgramData.
        /// </summary>
        internal static readonly string UserData = Path.Combine(_appData, "Oblero Systems");

        // Vars
        private const string ObleroRootVar = "OBLERO_ROOT_DIR";

        #endregion

        #region File operations

        internal static void InitializeDirectories()
        {
            // Base
            if (!Directory.Exists(ObleroRoot()))
            {
                Directory.Create(ObleroRoot());
            }

            // Data
            if (!Directory.Exists(ObleroData))
            {
                Directory.Create(ObleroData);
            }

            // Data userseccontrol
            string sidBuiltInUsersGroup = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null).Translate(typeof(NTAccount)).ToString();
            // The Users group name is resolved from its well-known SID, so the rule still applies
            // where the group has a localized name. The inherit flags carry the read/execute right
            // down to subfolders and files.
            AddAccessRule(ObleroData, new FileSystemAccessRule(
                identity: new NTAccount(sidBuiltInUsersGroup),
                fileSystemRights: FileSystemRights.ReadAndExecute,
                inheritanceFlags: InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                propagationFlags: PropagationFlags.None,
                type: AccessControlType.Allow
            ));
        }

        /// <summary>
        /// Reads the root from the process environment. When it is unset, the root defaults to a
        /// vendor folder under Program Files and is stored at machine scope for later processes. A
        /// machine-scope write does not change this process's own environment block, so each later
        /// call in this process recomputes the same default.
        /// </summary>
        internal static string ObleroRoot()
        {
            // Fetch existing
            string? arkRoot = Environment.GetEnvironmentVariable(ObleroRootVar);

            // Set fresh
            if (arkRoot is null)
            {
                arkRoot = Path.Combine(_programFiles, "Oblero Systems");
                Environment.SetEnvironmentVariable(ObleroRootVar, arkRoot, EnvironmentVariableTarget.Machine);
            }

            // Return ark
            return arkRoot;
        }

        /// <summary>
        /// Products that do not allow side-by-side share one folder per product name. Side-by-side
        /// products get a version subfolder, e.g. with channel "beta" and AppendNameToVersion set,
        /// the result is &lt;root&gt;\&lt;product&gt;\&lt;version&gt;-beta.
        /// </summary>
        internal static string BuildInstallDir(MetaData meta)
        {
            // Root = Oblero Systems
            string arkRoot = ObleroRoot();

            // Product root = Oblero Systems/Product Name
            string prodRoot = Path.Combine(arkRoot, meta.Product.Name);

            // Return root if not side by side
            if (!meta.Product.AllowSidebySide)
            {
                return prodRoot;
            };

            // Version: Use actual version number
            string version = meta.Version.ProductVersionNumber;

            // Fetch stable version number
            if (SemanticVersioning.TryParse(meta.Version.ProductVersionNumber, out VersionNumber vNum))
            {
                version = vNum.ToStableString();
            }

            // Append Channel
            if (meta.Channel.AppendNameToVersion)
            {
                version = version + "-" + meta.Channel.Name;
            }

            // Return product root
            return Path.Combine(prodRoot, version);
        }

        /// <summary>
        /// Directory and name may contain variables, which are expanded against the installation
        /// and metadata. If GetFullPath returns the expanded directory unchanged, the directory is
        /// taken as absolute and the file goes there. Otherwise, and also for an empty directory,
        /// the path is resolved against the installation location, e.g. dir "bin" with location
        /// C:\App gives C:\App\bin\&lt;name&gt;.
        /// </summary>
        internal static string BuildFilePath(Installation inst, MetaData meta, FileResponse file)
        {
            // Fetch installation dir and stringies
            string dir = Variables.ExpandString(file.Directory, inst, meta);
            string name = Variables.ExpandString(file.Name, inst, meta);

            // Check for full path
            string filePath = dir != "" && Path.GetFullPath(dir) == dir ? Path.GetFullPath(Path.Combine(dir, name)) : Path.GetFullPath(Path.Combine(inst.Location, dir, name));

            // Return expanded and combined string
            return filePath;
        }

        /// <summary>
        /// Temp folder keyed by installation id under the local app data Temp folder, with an
        /// optional subfolder per subId; nothing is created on disk here.
        /// </summary>
        internal static string GetTemporaryDir(Installation inst, Guid? subId = null)
        {
            // Get temp folder for installation
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string temp = Path.Combine(localAppData, "Temp", inst.InstallationId.ToString());

            // Return sub dir
            if (subId is not null)
            {
                temp = Path.Combine(temp, subId.ToString() ?? "");
            }

            return temp;
        }

        /// <summary>
        /// Moves the file into the system temp folder under its own name, replacing any file
        /// already there; any exception gives false instead of propagating.
        /// </summary>
        internal static bool MoveFileToTemp(string file)
        {
            try
            {
                // File name
                string filename = File.GetName(file);
                string dest = Path.Combine(System.IO.Path.GetTempPath(), filename);

                // Delete existing destination file
                if (File.Exists(dest))
                {
                    File.Delete(dest);
                }

                // Move to Windows temp pwd
                File.Move(file, dest);

                // Ok!
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Turns off ACL protection so the file takes its permissions from its parent folder;
        /// errors are logged and swallowed.
        /// </summary>
        internal static void SetPermissions(string file)
        {
            try
            {
                // Let the file inherit the rights of its parent
                Logging.LogDebug("Setting rights for file: " + file);
                FileSecurity security = File.GetSecurity(file);

                // File inherits parental rights
                security.SetAccessRuleProtection(isProtected: false, preserveInheritance: false);
                File.SetSecurity(file, security);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
        }

        /// <summary>
        /// Adds the rule to the directory's ACL, then re-enables inheritance on every file found
        /// beneath it so that the new rule reaches files with protected ACLs. Returns false after
        /// logging if any step throws; changes already made are not rolled back.
        /// </summary>
        internal static bool AddAccessRule(string path, FileSystemAccessRule rule)
        {
            try
            {
                // Set directory rule
                DirectorySecurity security = Directory.GetSecurity(path);
                security.AddAccessRule(rule);
                Directory.SetSecurity(path, security);

                // Let all files inherit parental rights
                Directory
                    .GetFilesRecursive(path, "*")
                    .ForEach(f =>
                    {
                        FileSecurity security = File.GetSecurity(f);
                        security.SetAccessRuleProtection(isProtected: false, preserveInheritance: false);
                        File.SetSecurity(f, security);
                    });
            }
            catch (Exception e)
            {
                Logging.LogException(e);
                return false;
            }

            return true;
        }

        #endregion
    }
}
