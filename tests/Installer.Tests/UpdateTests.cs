/*
 * Checks Update and Repair on installations made through Host. It covers detecting a newer
 * release, its download size, the pre-update check, and replacing, adding and removing files. It
 * then covers the denials and failures of the pre-update check and of updating with an unknown
 * version, and restoring deleted or changed files. Failing calls must leave the configuration
 * unlocked.
 */
using Installer.Client.Core;
using Installer.Client.Core.Api;
using Xunit;

namespace Installer.Tests;

[Collection("Server")]
public class UpdateTests
{
    private readonly ServerFixture _server;

    public UpdateTests(ServerFixture server)
    {
        _server = server;
        Host.Start(server);
    }

    [Fact]
    public async Task UpdateProduct_AfterANewerRelease()
    {
        var (product, v1) = await Host.Publish(_server.Conn, null, "1.0.0", Host.Production, true, null, "app.exe=app 1", "data/same.txt=same", "data/old.txt=old");
        var inst = await Host.Install(product, v1, Host.Production);
        // No newer release exists yet on the installation's channel.
        Assert.False((await Update.CheckUpdate(inst.InstallationId))!.NewVersion);
        var (_, v2) = await Host.Publish(_server.Conn, product, "1.1.0", Host.Production, false, null, "app.exe=app 1.1", "data/same.txt=same", "data/new.txt=new");

        var update = (await Update.CheckUpdate(inst.InstallationId))!;
        Assert.Equal((true, v2.ProductVersionId), (update.NewVersion, update.AvailableVersion));
        // Only changed or new files count: "app 1.1" (7) plus "new" (3) gives 10, while the
        // unchanged same.txt and the removed old.txt add nothing.
        Assert.Equal("app 1.1".Length + "new".Length, await Update.GetUpdateSize(v1.ProductVersionId, v2.ProductVersionId));
        Assert.Equal(CheckResultCode.ItsAllFine, (await Update.CheckPreUpdate(inst.InstallationId, update)).Code);

        Assert.True(await Update.UpdateProduct(inst.InstallationId, v2.ProductVersionId, Host.Progress));
        Assert.Equal(("app 1.1", "same", "new"), (Host.Read(inst, "app.exe"), Host.Read(inst, "data/same.txt"), Host.Read(inst, "data/new.txt")));
        // A file absent from the new version is deleted from the installation.
        Assert.False(File.Exists(Path.Combine(inst.Location, "data", "old.txt")));
        // The configuration records both the new version id and its number.
        Assert.Equal((v2.ProductVersionId, "1.1.0"), (Config.GetInstallation(inst.InstallationId)!.VersionId, Config.GetInstallation(inst.InstallationId)!.Version));
    }

    [Fact]
    public async Task PreUpdateFailuresAndDenials()
    {
        // AllowSidebySide lets three installations of one product coexist.
        var product = (await Installer.Client.ApiClient.ApiProduct.CreateProduct(new() { Name = "SideBySide" + Guid.NewGuid(), AllowSidebySide = true }, _server.Conn)).Value!;
        var (_, v1) = await Host.Publish(_server.Conn, product, "1.0.0", Host.Production, true, null, "app.exe=1");
        var (_, v2) = await Host.Publish(_server.Conn, product, "2.0.0", Host.Beta, true, null, "app.exe=2");
        var (_, v3) = await Host.Publish(_server.Conn, product, "3.0.0", Host.Beta, true, null, "app.exe=3");
        var inst = await Host.Install(product, v1, Host.Production);
        var sameChannel = await Host.Install(product, v2, Host.Beta);
        // Moving the 2.0.0 installation to Production puts it on the same channel as the 1.0.0
        // one.
        Assert.True(Config.ChangeChannel(sameChannel.InstallationId, Host.Production));
        await Host.Install(product, v3, Host.Beta);

        // Another installation on the same channel has the version already; a later one on another channel does not undo that
        var denied = await Update.CheckPreUpdate(inst.InstallationId, new() { AvailableVersion = v2.ProductVersionId });
        Assert.Equal((CheckResultCode.Denied, sameChannel.InstallationId), (denied.Code, denied.InstallationId));

        // An unknown version fails the check, and the update leaves the configuration unlocked
        Assert.Equal(CheckResultCode.Failed, (await Update.CheckPreUpdate(inst.InstallationId, new() { AvailableVersion = Guid.NewGuid() })).Code);
        // An update to an unknown version answers false rather than throwing.
        Assert.False(await Update.UpdateProduct(inst.InstallationId, Guid.NewGuid(), Host.Progress));
        Assert.False(Config.IsLocked());
    }

    [Fact]
    public async Task Repair_RestoresDeletedAndChangedFiles()
    {
        var (product, version) = await Host.Publish(_server.Conn, null, "1.0.0", Host.Production, true, null, "app.exe=app", "data/settings.txt=settings");
        var inst = await Host.Install(product, version, Host.Production);
        // One file is removed and another overwritten, so both kinds of damage are repaired.
        File.Delete(Path.Combine(inst.Location, "app.exe"));
        File.WriteAllText(Path.Combine(inst.Location, "data", "settings.txt"), "changed");

        Assert.True(await Repair.Execute(inst, Host.Progress));

        Assert.Equal(("app", "settings"), (Host.Read(inst, "app.exe"), Host.Read(inst, "data/settings.txt")));

        // An unknown version id makes repair fail, and the configuration lock must still be
        // released.
        inst.VersionId = Guid.NewGuid();
        Assert.False(await Repair.Execute(inst, Host.Progress));
        Assert.False(Config.IsLocked());
    }
}
