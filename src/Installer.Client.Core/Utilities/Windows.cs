/*
 * Applies an installation's Windows integration: shortcut files, file extension registrations, a
 * machine environment variable and the uninstall registration record. UpdateLocals is the entry
 * point after a version change. For shortcuts and extensions it first removes what the old
 * expanded values created, refreshes the local copies from the new version's originals, expands
 * placeholders through Variables, and then recreates them. Shortcuts are written through the
 * shell's COM link object declared at the end of the file; extensions go through RegUtil.
 */
using System.Runtime.InteropServices;
using System.Text;
using Installer.Client.Core.Internal;
using Installer.Models;
using Installer.Models.Responses;
using Installer.Utilities;
using Sharpunits.IO;
using Sharpunits.Utilities;
using Directory = Sharpunits.IO.Directory;
using File = Sharpunits.IO.File;
using Path = Sharpunits.IO.Path;

namespace Installer.Client.Core.Utilities;

internal static partial class Windows
{
    internal static void UpdateLocals(Installation inst, MetaData meta)
    {
        // Shortcuts and extensions are refreshed only when the installation already has some, so
        // an installation that chose none gains none on update.
        if (inst.Options.Shortcuts.Any())
        {
            // Removal comes before expansion because it needs the old expanded paths and names to
            // find the files to delete.
            RemoveShortcuts(inst);

            foreach (var shortcut in meta.Version.Shortcuts)
            {
                // A local entry is matched to the new shortcut by its original Path and Target. On
                // a match the local object is kept and only its original is swapped for the new
                // one.
                var local = inst.Options.Shortcuts.FirstOrDefault(x =>
                    x.Original.Path == shortcut.Path && x.Original.Target == shortcut.Target);
                if (local is not null)
                    local.Original = shortcut;
                else
                {
                    local = new LocalShortcut { Original = shortcut };
                    inst.Options.Shortcuts.Add(local);
                }

                ExpandShortcut(inst, meta, local);
            }

            CreateShortcuts(inst);
        }
        
        if (inst.Options.Extensions.Any())
        {
            RemoveFileExtensions(inst);

            foreach (var ext in meta.Version.FileExtensions)
            {
                // Extensions are matched by their original Extension and Verb.
                var local =
                    inst.Options.Extensions.FirstOrDefault(x => x.Original.Extension == ext.Extension && x.Original.Verb == ext.Verb);
                if (local is not null)
                    local.Original = ext;
                else
                {
                    local = new LocalFileExtension { Original = ext };
                    inst.Options.Extensions.Add(local);
                }
                
                ExpandExtension(inst, meta, local);
            }
            
            // Registration is told whether this installation is the product's default, which is
            // read from the configuration already in memory.
            CreateFileExtensions(inst, IntConfig.IsDefault(inst));
        }

        RegisterEnvironmentVariables(inst, meta);
    }

    internal static void RegisterEnvironmentVariables(Installation inst, MetaData meta)
    {
        // The variable name is the product name, with "-" and the channel name added only when the
        // channel appends its name and side-by-side installs are allowed, e.g. "Foo-Beta". Its
        // value is the install location, set machine-wide.
        Environment.SetEnvironmentVariable(
            meta.Product.Name + (meta.Channel.AppendNameToVersion && meta.Product.AllowSidebySide
                ? "-" + meta.Channel.Name
                : ""), inst.Location, EnvironmentVariableTarget.Machine);
    }

    internal static void ExpandExtension(Installation inst, MetaData meta, LocalFileExtension ext)
    {
        ext.Command = Variables.ExpandString(ext.Original.Command, inst, meta);
        // When their originals are null, IconPath becomes empty and Description falls back to the
        // product name. Command and MenuText may stay null.
        ext.IconPath = Variables.ExpandString(ext.Original.IconPath, inst, meta) ?? "";
        ext.MenuText = Variables.ExpandString(ext.Original.MenuText, inst, meta);
        ext.Description = Variables.ExpandString(ext.Original.Description, inst, meta) ?? meta.Product.Name;
    }

    internal static void CreateFileExtensions(Installation inst, bool isDefault)
    {
        foreach (var ext in inst.Options.Extensions) RegUtil.RegisterExtension(inst, ext, isDefault);
    }
    
    internal static void RemoveFileExtensions(Installation inst, bool complete = false)
    {
        foreach (var ext in inst.Options.Extensions) RegUtil.RemoveExtension(inst, ext, complete);
    }

    internal static void ExpandShortcut(Installation inst, MetaData meta, LocalShortcut shrt)
    {
        // Only non-null originals are expanded; a null original leaves the previously expanded
        // field as it was.
        if (shrt.Original.Path is not null) shrt.Path = Variables.ExpandString(shrt.Original.Path, inst, meta);
        if (shrt.Original.Target is not null) shrt.Target = Variables.ExpandString(shrt.Original.Target, inst, meta);
        if (shrt.Original.IconPath is not null) shrt.IconPath = Variables.ExpandString(shrt.Original.IconPath, inst, meta);
        if (shrt.Original.Name is not null) shrt.Name = Variables.ExpandString(shrt.Original.Name, inst, meta);
    }

    internal static void CreateShortcuts(Installation inst)
    {
        foreach (var shrt in inst.Options.Shortcuts) CreateShortcut(shrt);
    }

    internal static void RemoveShortcuts(Installation inst)
    {
        foreach (var shrt in inst.Options.Shortcuts) RemoveShortcut(shrt);
    }

    /// <summary>
    /// Skips shortcuts that have no path or name. The link gets Name as its description and Target
    /// as its path, the folder is created if needed, and the file is saved through IPersistFile.
    /// </summary>
    internal static void CreateShortcut(LocalShortcut shrt)
    {
        var linkPath = BuildShortcutPath(shrt);
        if (linkPath is null) return;

        IShellLink link = (IShellLink) new ShellLink();

        link.SetDescription(shrt.Name);
        link.SetPath(shrt.Target);

        Directory.Create(shrt.Path);

        ((System.Runtime.InteropServices.ComTypes.IPersistFile) link).Save(linkPath, false);
    }

    internal static void RemoveShortcut(LocalShortcut shrt)
    {
        var path = BuildShortcutPath(shrt);
        if (path is null) return;

        if (File.Exists(path)) File.Delete(path);
        // The folder is removed only when the deleted link was its last entry, and the delete is
        // not recursive.
        if (Directory.IsEmpty(shrt.Path)) Directory.Delete(shrt.Path!, false);
    }

    /// <summary>
    /// Returns null when either part is missing. For example, Path "C:\Links\Foo" and Name "Foo"
    /// give "C:\Links\Foo\Foo.lnk".
    /// </summary>
    private static string? BuildShortcutPath(LocalShortcut shrt)
    {
        if (shrt.Path is null || shrt.Name is null) return null;

        var shortcut = Path.Combine(shrt.Path, string.Concat(shrt.Name, ".lnk"));
        return shortcut;
    }

    /// <summary>
    /// size is in bytes and EstimatedSize in kilobytes, so 5,242,880 bytes gives 5120;
    /// Convert.ToUInt32 throws if the quotient is negative or above uint.MaxValue. When
    /// side-by-side installs are allowed, the display name gets the stable version string appended,
    /// which is empty if the version did not parse. The uninstall string is the installer path
    /// followed by "uninstall" and the installation id.
    /// </summary>
    internal static WindowsRegistration BuildWinReg(Installation inst, MetaData meta, long size = 0)
    {
        SemanticVersioning.TryParse(meta.Version.ProductVersionNumber, out var vers);

        return new WindowsRegistration
        {
            InstallationId = inst.InstallationId,
            DisplayIcon = Variables.ExpandString(meta.Version.IconPath, inst, meta) ?? meta.Version.IconPath,
            DisplayName = meta.Product.AllowSidebySide ? $"{meta.Product.Name} {vers?.ToStableString()}" : meta.Product.Name,
            DisplayVersion = meta.Version.ProductVersionNumber,
            EstimatedSize = Convert.ToUInt32(size / 1024),
            InstallDate = DateTime.Now,
            FullVersion = meta.Version.ProductVersionNumber,
            Version = vers,
            InstallLocation = inst.Location,
            UninstallString = $"{IntClient.InstallerPath()} uninstall {inst.InstallationId}",
            Publisher = "Oblero Systems"
        };
    }

    /// <summary>
    /// COM class bound through its Guid attribute; new ShellLink() creates the shell's link object,
    /// which is then cast to IShellLink.
    /// </summary>
    [ComImport]
    [Guid("00021401-0000-0000-C000-000000000046")]
    internal class ShellLink
    {
    }

    /// <summary>
    /// A ComImport interface derived from IUnknown is called by vtable slot, so these methods must
    /// stay in exactly this order. Reordering or removing one makes calls land on the wrong native
    /// method. Only SetDescription and SetPath are called in this file.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214F9-0000-0000-C000-000000000046")]
    internal interface IShellLink
    {
        void GetPath([Out] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cchMaxPath, out IntPtr pfd,
            int fFlags);

        void GetIDList(out IntPtr ppidl);
        void SetIDList(IntPtr pidl);

        void GetDescription([Out] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMaxName);

        void SetDescription(
            [MarshalAs(UnmanagedType.LPWStr)] string? pszName);

        void GetWorkingDirectory([Out] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cchMaxPath);

        void SetWorkingDirectory(
            [MarshalAs(UnmanagedType.LPWStr)] string? pszDir);

        void GetArguments([Out] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cchMaxPath);

        void SetArguments(
            [MarshalAs(UnmanagedType.LPWStr)] string? pszArgs);

        void GetHotkey(out short pwHotkey);
        void SetHotkey(short wHotkey);
        void GetShowCmd(out int piShowCmd);
        void SetShowCmd(int iShowCmd);

        void GetIconLocation([Out] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cchIconPath,
            out int piIcon);

        void SetIconLocation(
            [MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);

        void SetRelativePath(
            [MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);

        void Resolve(IntPtr hwnd, int fFlags);

        void SetPath(
            [MarshalAs(UnmanagedType.LPWStr)] string? pszFile);
    }
}
