/*
 * Checks whether an installation may be removed, then removes it. Files are deleted, and
 * undeletable ones are moved to temp; then the folder, the registry entry, file extensions and
 * shortcuts are removed, and the installation is dropped from the config.
 */
using Installer.Client.Core.Utilities;
using Installer.Models;
using Sharpunits.IO;
using CheckResult = Installer.Client.Core.CheckResult;

namespace Installer.Client.Core.Internal;

internal static class IntUninstall
{
    /// <summary>
    /// Running processes are checked first and end the check at once. IsDependency is set only when
    /// this is the last installation of its product and some installation lists that product as a
    /// dependency.
    /// </summary>
    public static async Task<CheckResult> CheckPreUninstall(Installation inst)
    {
        var result = new CheckResult {Code = CheckResultCode.ItsAllFine, InstallationId = null};

        // Is product running?
        var proc = LocalEnvironment.HasRunningProcesses(inst);
        if (proc.Any())
        {
            result.Code = CheckResultCode.RunningProcesses;
            result.Processes = proc;
            return result;
        }

        // Is product installed?
        var installations = IntConfig.GetInstallations();
        if (installations is null)
        {
            result.Code = CheckResultCode.Failed;
            return result;
        }

        if (installations.Count(x => x.ProductId == inst.ProductId) == 1)
            if (installations.Any(x => x.Dependencies.Contains(inst.ProductId)))
                result.Code = CheckResultCode.IsDependency;

        return result;
    }

    internal static bool UninstallProduct(Installation inst)
    {
        // Delete installation directory and move all non-deletable files to temp
        foreach (var file in Directory.GetFiles(inst.Location, "*", true))
            try
            {
                File.Delete(file);
            }
            catch (Exception)
            {
                FileSystem.MoveFileToTemp(file);
            }

        Directory.Delete(inst.Location, true);
        // The shared root folder is removed only when nothing else is left in it.
        if (Directory.IsEmpty(FileSystem.ObleroRoot()))
            Directory.Delete(FileSystem.ObleroRoot(), false);

        // Remove Programs reg
        RegUtil.RemoveRegistration(inst.InstallationId);

        // Remove file extensions
        Windows.RemoveFileExtensions(inst, true);

        // Remove shortcuts
        Windows.RemoveShortcuts(inst);

        // Remove installation from settings.json
        var def = IntConfig.GetInstallations().Where(x => x.ProductId == inst.ProductId && x.InstallationId != inst.InstallationId).ToList();
        // The first other installation of the same product found becomes the default, and the
        // result of removing the config entry is what the method returns.
        if (def.Count >= 1) IntConfig.SetDefault(def[0]);

        return IntConfig.RemoveInstallation(inst.InstallationId);
    }
}
