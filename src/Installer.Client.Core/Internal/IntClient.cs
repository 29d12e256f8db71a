/*
 * Manages the installer's own product record. It resolves the installer and updater executable
 * paths, finds the installer's entry in the shared configuration, and drives install, update
 * check, update and uninstall through the web API. Each networked method takes the one shared
 * connection from WebApi and fetches product, version and channel data in sequence. It returns
 * false as soon as any call fails, so false does not tell a server error apart from an empty
 * result. Installation lookups go through IntConfig, which loads the configuration file on demand.
 */
using Installer.Client.ApiClient;
using Installer.Client.Core.Utilities;
using Installer.Models;
using Installer.Models.Requests;
using Installer.Models.Responses;
using Sharpunits.IO;
using Sharpunits.Utilities;
using Path = Sharpunits.IO.Path;

namespace Installer.Client.Core.Internal;

internal static class IntClient
{
    /// <summary>
    /// Fixed product id that every lookup and API call in this class uses to pick out the
    /// installer's own records.
    /// </summary>
    internal static readonly Guid InstallerProductId = new("49ba6c42-4911-4c00-ad73-a5070c6b0b7d");
    private const string InstallerVar = "OBLERO_INSTALLER_PATH";
    private const string UpdaterVar = "OBLERO_UPDATER_PATH";

    /// <summary>
    /// Returns the environment variable's value when it is set. Otherwise it builds the default
    /// path under ObleroRoot and writes it to the machine-wide variable, which needs rights to
    /// change machine settings. Setting the Machine target does not change the current process's
    /// environment, so later calls in the same process rebuild the default rather than read it
    /// back.
    /// </summary>
    internal static string? InstallerPath()
    {
        var p = Environment.GetEnvironmentVariable(InstallerVar);
        if (p is null)
        {
            p = Path.Combine(FileSystem.ObleroRoot(), "Oblero Installer\\oblero-installer.exe");
            Environment.SetEnvironmentVariable(InstallerVar, p, EnvironmentVariableTarget.Machine);
        }

        return p;
    }

    /// <summary>
    /// Same lookup and fallback as InstallerPath, for the updater executable and its own variable.
    /// </summary>
    internal static string? CheckUpdatePath()
    {
        var p = Environment.GetEnvironmentVariable(UpdaterVar);
        if (p is null)
        {
            p = Path.Combine(FileSystem.ObleroRoot(), "Oblero Installer\\oblero-updater.exe");
            Environment.SetEnvironmentVariable(UpdaterVar, p, EnvironmentVariableTarget.Machine);
        }

        return p;
    }

    internal static Installation? GetInstallation()
    {
        var insts = IntConfig.GetInstallations();
        if (insts is null) return null;

        return insts.FirstOrDefault(x => x.ProductId == InstallerProductId);
    }

    /// <summary>
    /// True only when exactly one entry carries the installer's product id. With two such entries
    /// it returns false, although GetInstallation would still return the first.
    /// </summary>
    internal static bool IsInstalled()
    {
        var insts = IntConfig.GetInstallations();
        if (insts is null) return false;

        return insts.Count(x => x.ProductId == InstallerProductId) == 1;
    }

    internal static async Task<bool> Install(IProgress<ProgressData>? progress)
    {
        var conn = WebApi.GetConnection();
        
        var prodRes = await ApiProduct.GetProduct(InstallerProductId, conn);
        if (prodRes.Code != ResultType.Success) return false;
        var prod = prodRes.Value;

        // The product must have a default channel: the null-forgiving .Value throws if
        // DefaultChannelId is null.
        var versRes = await ApiProduct.GetCurrent(InstallerProductId, prod.DefaultChannelId!.Value, conn);
        if (versRes.Code != ResultType.Success) return false;
        var vers = versRes.Value;

        var chanRes = await ApiChannel.GetChannel(prod.DefaultChannelId.Value, conn);
        if (chanRes.Code != ResultType.Success) return false;
        var chan = chanRes.Value;

        // Every shortcut of the current version is wrapped unexpanded; the expanded paths are
        // filled in later from these originals.
        var local = new List<LocalShortcut>();
        vers.Shortcuts.ForEach(x=> local.Add(new LocalShortcut { Original = x}));
        
        var options = new InstallationOptions
        {
            AutoCheck = true,
            AutoUpdate = false,
            PreDownload = false,
            ContextMenuItems = new List<LocalContextMenuItem>(),
            Extensions = new List<LocalFileExtension>(),
            Shortcuts = local
        };

        var meta = new MetaData(prod, vers, chan);

        var inst = IntInstall.Create(meta, options, true);
        if (inst is null) return false;

        // Writes the configuration with unlock false, so a lock held at this point stays held
        // while ExecuteInstall runs.
        IntConfig.Save(false);

        return await IntInstall.ExecuteInstall(inst, meta, progress);
    }

    internal static async Task<bool> CheckUpdate(bool fromUpdater, bool scheduled)
    {
        var conn = WebApi.GetConnection();
        // Finds the entry by matching the installer's path against recorded install locations, not
        // by product id alone.
        var inst = IntConfig.MatchInstallation(InstallerPath()!, IntClient.InstallerProductId);
        if (inst is null) return false;

        var prodRes = await ApiProduct.GetProduct(InstallerProductId, conn);
        if (prodRes.Code != ResultType.Success) return false;
        var prod = prodRes.Value;

        var updateRes = await ApiUpdate.CheckUpdate(new GetUpdateRequest
        {
            ChannelId = inst.ChannelId,
            CurrentVersionId = inst.VersionId,
            FromUpdater = fromUpdater,
            MachineId = Machine.GetMachineId(),
            Scheduled = scheduled
        }, conn);
        if (updateRes.Code != ResultType.Success) return false;

        // The server's update flag; false may also mean that an earlier step failed.
        return updateRes.Value.NewVersion;
    }

    internal static async Task<bool> Update(IProgress<ProgressData>? progress)
    {
        var conn = WebApi.GetConnection();
        var inst = IntConfig.MatchInstallation(InstallerPath()!, IntClient.InstallerProductId);
        if (inst is null) return false;

        // The product response is only checked for success; its value is not used afterwards.
        var prodRes = await ApiProduct.GetProduct(InstallerProductId, conn);
        if (prodRes.Code != ResultType.Success) return false;

        var versRes = await ApiProduct.GetCurrent(InstallerProductId, inst.ChannelId, conn);
        if (versRes.Code != ResultType.Success) return false;
        var vers = versRes.Value;

        // Fetches the previous version before the entry's VersionId is overwritten below, because
        // it is looked up by the old id.
        versRes = await ApiVersion.GetVersion(inst.VersionId, conn);
        if (versRes.Code != ResultType.Success) return false;
        var prevVers = versRes.Value;

        inst.VersionId = vers.ProductVersionId;
        // Replaces the entry in the in-memory configuration only; nothing here writes it to disk.
        IntConfig.SetInstallation(inst);

        return await IntUpdate.ExecuteUpdate(inst, prevVers, vers, progress);
    }

    internal static async Task<bool> Uninstall()
    {
        var insts = IntConfig.GetInstallations();
        if (insts is null) return false;
        
        // Removes the first entry with the installer's product id, if there is one.
        var i = insts.FirstOrDefault(x => x.ProductId == InstallerProductId);
        if (i is null) return false;

        return IntUninstall.UninstallProduct(i);
    }
}
