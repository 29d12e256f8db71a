/*
 * Checks Install.Execute and Uninstall through Host against the server. It covers file placement,
 * registry entries and default recording, installs without a default, and a failing install that
 * must end and release the lock. It also checks the answers of Install.PreCheck before and after
 * installing, and removing an installation while its dependency stays.
 */
using Installer.Client.Core;
using Installer.Client.Core.Api;
using Installer.Models.Requests;
using Microsoft.Win32;
using Xunit;

namespace Installer.Tests;

[Collection("Server")]
public class InstallTests
{
    private readonly ServerFixture _server;

    public InstallTests(ServerFixture server)
    {
        _server = server;
        Host.Start(server);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Execute_LaysFilesRegistersAndRecords(bool archive)
    {
        // The extension name carries the theory argument, "tstTrue" or "tstFalse", so both runs
        // register separate keys. {appdir} in the command expands to the installation's location.
        var extension = new CreateFileExtensionRequest { Extension = "tst" + archive, Name = "Test.Doc", Verb = "open", MenuText = "Open", Command = "{appdir}/app.exe %1", DefaultOpen = true };
        var (product, version) = await Host.Publish(_server.Conn, null, "1.0.0", Host.Production, archive, extension, "app.exe=app 1", "data/settings.txt=one");

        var inst = await Host.Install(product, version, Host.Production);

        // A first installation takes the bare product name as its folder under the root.
        Assert.Equal(Path.Combine(Host.Root, product.Name!), inst.Location);
        Assert.Equal(("app 1", "one"), (Host.Read(inst, "app.exe"), Host.Read(inst, "data/settings.txt")));
        // The extension key's default value names the class "{installationId}.tstTrue" (or
        // tstFalse), whose open command is checked next.
        Assert.Equal($"{inst.InstallationId}.tst{archive}", Registry.LocalMachine.OpenSubKey($@"Software\Classes\.tst{archive}")!.GetValue(""));
        Assert.Equal($"{inst.Location}/app.exe %1",
            Registry.LocalMachine.OpenSubKey($@"Software\Classes\{inst.InstallationId}.tst{archive}\Shell\open\Command")!.GetValue(""));
        // The uninstall key is named by the installation id and records the location.
        Assert.Equal(inst.Location, Registry.LocalMachine.OpenSubKey(Host.Uninstall + inst.InstallationId)!.GetValue("InstallLocation"));
        Assert.Equal(inst.InstallationId, Config.GetDefault(product.ProductId)!.InstallationId);
    }

    [Fact]
    public async Task Execute_WithoutMakeDefaultIsNoDefault()
    {
        var (product, version) = await Host.Publish(_server.Conn, null, "1.0.0", Host.Production, true, null, "app.exe=app");

        var inst = await Host.Install(product, version, Host.Production, makeDefault: false);

        // Neither the installation nor the configuration marks a default.
        Assert.False(inst.IsDefault);
        Assert.Null(Config.GetDefault(product.ProductId));
    }

    [Fact]
    public async Task Execute_FailsWithoutHangingWhenADirectoryCannotBeCreated()
    {
        // A 300-character directory name makes creating that folder fail, and the files are placed
        // one by one since no archive is built.
        var (product, version) = await Host.Publish(_server.Conn, null, "1.0.0", Host.Production, false, null,
            "app.exe=app", "lib.dll=lib", new string('d', 300) + "/too-long.txt=x");

        var install = Host.Install(product, version, Host.Production);

        // If the install hung, the 20 second delay would finish first and Assert.Same would fail
        // instead of the test blocking forever.
        Assert.Same(install, await Task.WhenAny(install, Task.Delay(20000)));
        await Assert.ThrowsAsync<Exception>(() => install);
        // The failed install must still release the configuration lock.
        Assert.False(Config.IsLocked());
    }

    [Fact]
    public async Task PreCheck_AnswersForEachCondition()
    {
        var (product, v1) = await Host.Publish(_server.Conn, null, "1.0.0", Host.Production, true, null, "app.exe=1");
        var (_, v2) = await Host.Publish(_server.Conn, product, "2.0.0", Host.Beta, true, null, "app.exe=2");
        // Exists only in memory and requires the published product, which is not installed yet.
        var dependent = new Installer.Models.Responses.ProductResponse { ProductId = Guid.NewGuid(), RequiredProducts = [product.ProductId] };

        Assert.Equal(CheckResultCode.ItsAllFine, Install.PreCheck(product, v1.ProductVersionId, Host.Production).Code);
        // The missing requirement is reported by its product id.
        var missing = Install.PreCheck(dependent, Guid.NewGuid(), Host.Production);
        Assert.Equal((CheckResultCode.ProductsMissing, product.ProductId), (missing.Code, missing.RequiredProducts.Single()));

        var inst = await Host.Install(product, v1, Host.Production);
        // Installing the same version on the same channel again is reported with the existing
        // installation's id, and the install itself is refused next.
        var same = Install.PreCheck(product, v1.ProductVersionId, Host.Production);
        Assert.Equal((CheckResultCode.CombinationInstalled, inst.InstallationId), (same.Code, same.InstallationId));
        await Assert.ThrowsAsync<Exception>(() => Host.Install(product, v1, Host.Production));
        Assert.False(Config.IsLocked());
        // A newer version for the installed channel becomes an update; on another channel it is
        // denied, here for a product created without AllowSidebySide.
        Assert.Equal(CheckResultCode.ExecuteAsUpdate, Install.PreCheck(product, v2.ProductVersionId, Host.Production).Code);
        Assert.Equal(CheckResultCode.Denied, Install.PreCheck(product, v2.ProductVersionId, Host.Beta).Code);
        // With the required product now installed, the dependent passes.
        Assert.Equal(CheckResultCode.ItsAllFine, Install.PreCheck(dependent, Guid.NewGuid(), Host.Production).Code);
    }

    [Fact]
    public async Task Uninstall_RefusesADependencyAndRemovesTheInstallation()
    {
        var (needed, nv) = await Host.Publish(_server.Conn, null, "1.0.0", Host.Production, true, null, "lib.dll=lib");
        var (user, uv) = await Host.Publish(_server.Conn, null, "1.0.0", Host.Production, false, null, "app.exe=app");
        // The relation is stored on the server, and the local response fetched before it gets the
        // same id so the install sees the requirement too.
        await Installer.Client.ApiClient.ApiProduct.RelateProduct(user.ProductId, needed.ProductId, _server.Conn);
        user.RequiredProducts.Add(needed.ProductId);
        var neededInst = await Host.Install(needed, nv, Host.Production);
        var userInst = await Host.Install(user, uv, Host.Production);

        // The required product is refused for uninstall while its user is installed.
        Assert.Equal(CheckResultCode.IsDependency, (await Uninstall.PreCheck(neededInst.InstallationId)).Code);
        Assert.Equal(CheckResultCode.ItsAllFine, (await Uninstall.PreCheck(userInst.InstallationId)).Code);

        // RemoveInstall deletes the folder, the uninstall key and the configuration entry, and
        // leaves the required installation alone.
        Assert.True(Uninstall.RemoveInstall(userInst.InstallationId));
        Assert.False(Directory.Exists(userInst.Location));
        Assert.Null(Registry.LocalMachine.OpenSubKey(Host.Uninstall + userInst.InstallationId));
        Assert.Null(Config.GetInstallation(userInst.InstallationId));
        Assert.NotNull(Config.GetInstallation(neededInst.InstallationId));
    }
}
