/*
 * Prepares each test and publishes products for it. Start resets the environment, the registry
 * keys and the configuration, and points Core at the server; it must run before any Core call.
 * Publish creates a product when none is given, then a version, uploads its files, optionally
 * builds an archive, and releases it to a channel. Install feeds such a published version through
 * Install.Execute and reads the resulting installation back from Config.
 */
using Installer.Client.ApiClient;
using Installer.Client.Core;
using Installer.Models;
using Installer.Models.Requests;
using Installer.Models.Responses;
using Microsoft.Win32;

namespace Installer.Tests;

/// <summary>The Windows host on Mono for Installer.Client.Core, and products published to the stand-in server</summary>
internal static class Host
{
    /// <summary>
    /// Channel ids that must exist on the server, since lookups by them are expected to succeed.
    /// </summary>
    internal static readonly Guid Production = new("2da4f63d-4411-428f-91fc-6f814d9c9a1d");
    internal static readonly Guid Beta = new("85a2adf1-42b2-45b2-8ff6-439e0a86093e");
    /// <summary>
    /// Deleted on every Start, so files installed by earlier tests do not survive.
    /// </summary>
    internal static readonly string Root = Path.Combine(Path.GetTempPath(), "oblero-tests");
    /// <summary>
    /// Holds env.json, the ~env.json lock and installer.log; Start keeps the folder and only
    /// rewrites the configuration files.
    /// </summary>
    internal static readonly string Data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Oblero Systems");
    /// <summary>
    /// Progress reports are discarded.
    /// </summary>
    internal static readonly IProgress<ProgressData> Progress = new Progress<ProgressData>(_ => { });
    /// <summary>
    /// Prefix of the uninstall registry key; an installation id appended to it names that
    /// installation's key.
    /// </summary>
    internal const string Uninstall = @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";

    /// <summary>Points Core at the server and at a fresh root, with the registry keys Windows always has and an empty configuration</summary>
    internal static void Start(ServerFixture server)
    {
        Environment.SetEnvironmentVariable("OBLERO_ROOT_DIR", Root);
        Environment.SetEnvironmentVariable("OBLERO_INSTALLER_PATH", Path.Combine(Root, "Oblero Installer", "oblero-installer.exe"));
        Registry.LocalMachine.CreateSubKey(@"Software\Classes");
        Registry.LocalMachine.CreateSubKey(Uninstall);
        Core.Initialize(server.Conn.Url);

        if (Directory.Exists(Root)) Directory.Delete(Root, true);
        Directory.CreateDirectory(Data);
        // Removing ~env.json clears any lock an earlier failed test left behind.
        File.Delete(Path.Combine(Data, "~env.json"));
        File.WriteAllText(Path.Combine(Data, "env.json"), "{}");
    }

    /// <summary>Publishes a version of the product (a new one when null) with the given files to the channel</summary>
    internal static async Task<(ProductResponse product, ProductVersionResponse version)> Publish(Connection conn, ProductResponse? product,
        string number, Guid channel, bool archive, CreateFileExtensionRequest? extension, params string[] files)
    {
        // Without a product, a fresh one is named "P" plus the first 8 hex digits of a new Guid,
        // so names do not clash between tests.
        product ??= (await ApiProduct.CreateProduct(new CreateProductRequest { Name = "P" + Guid.NewGuid().ToString("N").Substring(0, 8) }, conn)).Value!;
        var request = new CreateVersionRequest { ProductId = product.ProductId, ProductVersionNumber = number };
        if (extension is not null) request.FileExtensions.Add(extension);
        var version = (await ApiVersion.CreateVersion(request, conn)).Value!;

        // "dir/name=content"
        foreach (var file in files)
        {
            // Splits at '=': "data/settings.txt=one" gives the path "data/settings.txt" and the
            // content "one".
            var (path, content) = (file.Split('=')[0], file.Split('=')[1]);
            // Each file is written under its bare name in its own new temp folder, so equal names
            // from different directories do not collide.
            var local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), Path.GetFileName(path));
            Directory.CreateDirectory(Path.GetDirectoryName(local)!);
            File.WriteAllText(local, content);
            // The directory part is the target folder on the server; "app.exe" gives an empty
            // string, meaning the version's top level.
            await ApiVersion.AddFile(version.ProductVersionId, Path.GetDirectoryName(path)!, local, conn);
        }

        // Tests pass both true and false to cover installs with and without an archive.
        if (archive) await ApiVersion.CreateVersionArchive(version.ProductVersionId, conn);
        await ApiVersion.Release(version.ProductVersionId, channel, conn);
        // The version is read back after its files and release, so the returned record carries the
        // release's result, such as its FileExtensions used by Install.
        return (product, (await ApiVersion.GetVersion(version.ProductVersionId, conn)).Value!);
    }

    /// <summary>Installs the version through Install.Execute and answers the new installation</summary>
    internal static async Task<Installation> Install(ProductResponse product, ProductVersionResponse version, Guid channel, bool makeDefault = true)
    {
        var chan = await Client.Core.Api.Api.GetChannel(channel);
        // Every extension of the version is passed along, each wrapped unchanged as the Original
        // of a local extension.
        var options = new InstallationOptions { Extensions = version.FileExtensions.Select(x => new LocalFileExtension { Original = x }).ToList() };
        // A false answer becomes an exception, which tests expect with ThrowsAsync for refused or
        // failed installs.
        if (!await Client.Core.Api.Install.Execute(product, version, chan!, options, makeDefault, Progress)) throw new Exception("install failed");
        // Found by version id, which requires exactly one installation of that version in the
        // configuration.
        return Client.Core.Api.Config.GetInstallations().Single(x => x.VersionId == version.ProductVersionId);
    }

    /// <summary>
    /// Reads a file by its path relative to the installation's location.
    /// </summary>
    internal static string Read(Installation inst, string path) => File.ReadAllText(Path.Combine(inst.Location, path));
}
