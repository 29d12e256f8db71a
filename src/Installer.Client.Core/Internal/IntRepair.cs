/*
 * Repairs an installation in place once the version is installable and the folder exists. It
 * fetches the server file list, moves the installation if the configured location changed, and
 * refreshes local data and the registry entry. Download.ProcessExisting then picks the missing or
 * outdated files, which are downloaded and moved into place.
 */
using Installer.Client.ApiClient;
using Installer.Client.Core.Utilities;
using Installer.Models;
using Sharpunits.IO;

namespace Installer.Client.Core.Internal;

internal static class IntRepair
{
    internal static async Task<bool> ExecuteRepair(
        Installation inst, MetaData meta,
        IProgress<ProgressData> progress)
    {
        Logging.StartAction("repair " + meta.Product.Name + " " + meta.Version.ProductVersionNumber);
        FileSystem.InitializeDirectories();

        if (!meta.Version.Installable)
        {
            Logging.EndAction();
            return false;
        }

        // Create installation directory
        progress.Report(new ProgressData(0, 0, Localization.GetString("create_directory")));
        if (!Directory.Exists(inst.Location)) Directory.Create(inst.Location);
        if (!Directory.Exists(inst.Location))
        {
            Logging.EndAction();
            return false;
        }

        // Fetch all files
        progress.Report(new ProgressData(0, 0, Localization.GetString("preparing_download")));
        var fileResult = await ApiVersion.GetAllFiles(meta.Version.ProductVersionId, WebApi.GetConnection());
        if (fileResult.Code is not ResultType.Success)
        {
            Logging.EndAction();
            return false;
        }

        // Move installation to new location
        var success = Download.MoveInstallation(inst, meta, progress);

        // Create file extensions
        Windows.UpdateLocals(inst, meta);

        // Update registration
        RegUtil.UpdateRegistration(Windows.BuildWinReg(inst, meta));

        var (result, files) =
            await Download.ProcessExisting(inst, meta, fileResult.Value, progress);

        success = success && await Download.DownloadFiles(inst, progress, files);

        success = success && await Download.InstallFiles(inst, meta, files, progress);

        Logging.EndAction();
        return success;
    }
}
