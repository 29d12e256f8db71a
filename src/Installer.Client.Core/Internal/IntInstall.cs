/*
 * Decides whether a product version may be installed, records a new installation in the config,
 * and runs the install. ExecuteInstall creates the target folder, fetches the version's file list
 * and logs the installation to the server. It then stages and moves the files through Download and
 * sets up file extensions, shortcuts, environment variables and the registry entry. Finally it
 * runs any programs found in the {post} folder.
 */
using Installer.Client.ApiClient;
using Installer.Client.Core.Utilities;
using Installer.Models;
using Installer.Models.Responses;
using Sharpunits.IO;
using Sharpunits.Utilities;
using CheckResult = Installer.Client.Core.CheckResult;

namespace Installer.Client.Core.Internal;

internal static class IntInstall
{
    /// <summary>
    /// Walks every configured installation, and each one removes its product from the required
    /// list. The same product on the same channel gives CombinationInstalled or ExecuteAsUpdate,
    /// depending on the version. The same product on another channel gives Denied unless
    /// side-by-side is allowed, and later installations overwrite earlier codes. ProductsMissing
    /// applies only when no other code did: required A and B with only A installed leaves B, giving
    /// ProductsMissing.
    /// </summary>
    public static CheckResult PreCheck(ProductResponse prod, Guid versId, Guid chanId)
    {
        var result = new CheckResult
        {
            Code = CheckResultCode.ItsAllFine,
            InstallationId = null,
            RequiredProducts = prod.RequiredProducts.ToList()
        };

        // Check installation conditions
        foreach (var inst in IntConfig._loadedConfig.Installations)
        {
            result.RequiredProducts.Remove(inst.ProductId);

            if (inst.ProductId == prod.ProductId && inst.ChannelId == chanId)
            {
                result.InstallationId = inst.InstallationId;
                result.Code = inst.VersionId == versId
                    ? CheckResultCode.CombinationInstalled
                    : CheckResultCode.ExecuteAsUpdate;
            }

            else if (inst.ProductId == prod.ProductId && !prod.AllowSidebySide)
            {
                result.InstallationId = inst.InstallationId;
                result.Code = CheckResultCode.Denied;
            }
        }

        // If no other conditions are met, check for products
        if (result.Code == CheckResultCode.ItsAllFine && result.RequiredProducts.Count > 0)
            result.Code = CheckResultCode.ProductsMissing;

        Logging.LogInfo("Installation pre-check resulted in " + result.Code.UserFriendlyString());
        return result;
    }

    /// <summary>
    /// Builds the installation record from meta with a new id and the directory from
    /// FileSystem.BuildInstallDir. Making it default updates the config default and the registry
    /// before the record is added. Returns null when saving the config fails, so callers must check
    /// the result.
    /// </summary>
    public static Installation Create(MetaData meta, InstallationOptions opts, bool makeDefault)
    {
        var id = Guid.NewGuid();

        var inst = new Installation
        {
            ProductId = meta.Product.ProductId,
            VersionId = meta.Version.ProductVersionId,
            ChannelId = meta.Channel.ChannelId,
            Name = meta.Product.Name,
            Version = meta.Version.ProductVersionNumber,
            InstallationId = id,
            IsDefault = makeDefault,
            Location = FileSystem.BuildInstallDir(meta),
            Options = opts
        };

        inst.Dependencies.AddRange(meta.Product.RequiredProducts);

        if (makeDefault)
        {
            IntConfig.SetDefault(inst);
            RegUtil.WriteDefaultInst(inst);
        }

        IntConfig.AddInstallation(inst);
        if (!IntConfig.Save()) return null!;

        // Return new installation
        return inst;
    }

    internal static async Task<bool> ExecuteInstall(
        Installation inst,
        MetaData meta,
        IProgress<ProgressData> progress,
        string? preDownloadPath = null)
    {
        Logging.StartAction("install " + meta.Product.Name + " " + meta.Version.ProductVersionNumber);

        // Create installation directory
        progress.Report(new ProgressData(0, 0, Localization.GetString("create_directory")));
        FileSystem.InitializeDirectories();

        // Creation is confirmed by a second existence test rather than by an exception; if the
        // folder still does not exist, the install stops with false.
        if (!Directory.Exists(inst.Location)) Directory.Create(inst.Location);
        if (!Directory.Exists(inst.Location))
        {
            Logging.EndAction();
            return false;
        }

        // Fetch all files
        progress.Report(new ProgressData(0, 0, Localization.GetString("preparing_download")));
        var fileResult = await ApiVersion.GetAllFiles(meta.Version.ProductVersionId,
            WebApi.GetConnection());
        if (fileResult.Code is not ResultType.Success)
        {
            Logging.EndAction();
            return false;
        }

        // Log download success
        await ApiVersion.LogInstallation(inst.VersionId, inst.ChannelId,
            Machine.GetMachineId(), WebApi.GetConnection());

        // With no file list passed, DownloadFiles tries the version archive first; InstallFiles
        // reads from preDownloadPath or, when that is null, the same default staging folder.
        var success = await Download.DownloadFiles(inst, progress);

        // Files are only moved into place after every download succeeded; the steps below still
        // run when either step failed, and the return value reports it.
        success = success && await Download.InstallFiles(inst, meta, fileResult.Value, progress, preDownloadPath);

        // Create file extensions
        foreach (var ext in inst.Options.Extensions)
            Windows.ExpandExtension(inst, meta, ext);
        Windows.CreateFileExtensions(inst, IntConfig.IsDefault(inst));

        // Create file shortcuts
        foreach (var shrt in inst.Options.Shortcuts)
            Windows.ExpandShortcut(inst, meta, shrt);
        Windows.CreateShortcuts(inst);

        // Global environment variables
        Windows.RegisterEnvironmentVariables(inst, meta);

        // Register in RegEdit
        RegUtil.WriteRegistration(Windows.BuildWinReg(inst, meta, fileResult.Value.Sum(x => x.Size)));

        // Execute post process
        await ExecutePost(FileSystem.BuildInstallDir(meta), progress);

        Logging.EndAction();
        return success;
    }

    /// <summary>
    /// Runs each file from the {post} subfolder one at a time in file name order, waiting for each
    /// to exit. .exe files start directly and .msi files go through msiexec as a quiet install with
    /// no restart; any other extension is skipped. Returns without reporting progress when the
    /// folder has no files.
    /// </summary>
    private static async Task ExecutePost(string installDirectory, IProgress<ProgressData> progress)
    {
        // Execute all external programs
        var files = Directory.GetFiles(Path.Combine(installDirectory, "{post}"), "*", false);

        if (!files.Any()) return;

        files = files.OrderBy(File.GetName).ToList();
        progress.Report(new ProgressData(0, 1, Localization.GetString("running_external")));

        foreach (var file in files)
        {
            var ext = File.GetExtension(file);

            if (ext == ".exe")
                using (var proc = System.Diagnostics.Process.Start(file)!) await proc.WaitForExitAsync();
            else if (ext == ".msi")
                using (var proc = System.Diagnostics.Process.Start("msiexec", "/i \"" + file + "\" /q /norestart")!)
                    await proc.WaitForExitAsync();
        }
    }
}
