/*
 * Drives the installer's own client through CoreClient against the shared server. Each test starts
 * from the fresh root and empty configuration that Host.Start leaves. The first test is one
 * ordered scenario: it checks status and update with nothing installed, then installs, then
 * updates after a newer release is published, then uninstalls. Each of those steps relies on the
 * state the previous one left. The second test checks that EnsureStatus with no arguments installs
 * the client when a runtime version directory exists.
 */
using Installer.Client.ApiClient;
using Installer.Client.Core.Api;
using CoreClient = Installer.Client.Core.Api.Client;
using Xunit;

namespace Installer.Tests;

[Collection("Server")]
public class ClientTests
{
    /// <summary>
    /// Looked up on the server by GetProduct, so a product with this id must already exist there
    /// before the tests run.
    /// </summary>
    private static readonly Guid InstallerId = new("49ba6c42-4911-4c00-ad73-a5070c6b0b7d");
    private readonly ServerFixture _server;

    public ClientTests(ServerFixture server)
    {
        _server = server;
        // xUnit builds a new instance for every test method, so the environment is reset here once
        // per test.
        Host.Start(server);
    }

    [Fact]
    public async Task InstallUpdateAndUninstallTheInstaller()
    {
        Assert.False(CoreClient.GetInstallStatus());
        // With nothing installed, Update answers false.
        Assert.False(await CoreClient.Update(Host.Progress));
        Assert.False(Config.IsLocked());
        Assert.True(await CoreClient.Install(Host.Progress));
        Assert.True(CoreClient.GetInstallStatus());
        Assert.True(File.Exists(CoreClient.GetPath()));
        // The installed version equals the server's latest, which is why HasUpdate answers false
        // just after.
        var current = (await CoreClient.GetCurrentVersion())!.ProductVersionId;
        Assert.Equal(current, (await CoreClient.GetLatestVersion())!.ProductVersionId);
        Assert.False(await CoreClient.HasUpdate(false, false));

        var product = (await ApiProduct.GetProduct(InstallerId, _server.Conn)).Value;
        // Releasing 1.1.0 to Production makes the server's latest differ from the installed
        // version; the content "newer" is read back after the update to prove the executable was
        // replaced.
        var (_, newer) = await Host.Publish(_server.Conn, product, "1.1.0", Host.Production, true, null, "oblero-installer.exe=newer");
        Assert.True(await CoreClient.HasUpdate(false, false));
        Assert.True(await CoreClient.Update(Host.Progress));
        Assert.Equal(newer.ProductVersionId, (await CoreClient.GetCurrentVersion())!.ProductVersionId);
        Assert.Equal("newer", File.ReadAllText(CoreClient.GetPath()));

        Assert.True(await CoreClient.Uninstall());
        Assert.False(CoreClient.GetInstallStatus());
        Assert.False(File.Exists(CoreClient.GetPath()));
    }

    [Fact]
    public async Task EnsureStatus_InstallsTheInstaller()
    {
        // The directory that stands in for an installed .NET desktop runtime: no setup program is run
        var runtime = "C:\\Program Files (x86)\\dotnet\\shared\\Microsoft.WindowsDesktop.App";
        Directory.CreateDirectory(Path.Combine(runtime, "6.0.0"));
        try
        {
            Assert.True(await CoreClient.EnsureStatus([], Host.Progress));
            Assert.True(CoreClient.GetInstallStatus());
            Assert.True(File.Exists(CoreClient.GetPath()));
        }
        finally
        {
            // Deleting the whole runtime directory in finally keeps later tests from seeing it
            // even when an assertion fails.
            Directory.Delete(runtime, true);
        }
    }
}
