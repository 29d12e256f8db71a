/*
 * Exercises Config, the single configuration file and its lock file, on installations made through
 * Host. A side-by-side product is used to switch channel and default between two installations.
 * Another test matches installations by a path inside them. The last test writes the lock file by
 * hand with a process id, showing that a live holder blocks changes while an ended one is taken
 * over.
 */
using System.Diagnostics;
using Installer.Client.Core.Api;
using Xunit;

namespace Installer.Tests;

[Collection("Server")]
public class ConfigTests
{
    private readonly ServerFixture _server;

    public ConfigTests(ServerFixture server)
    {
        _server = server;
        Host.Start(server);
    }

    [Fact]
    public async Task ChangeChannelAndDefaults()
    {
        // AllowSidebySide lets both versions stay installed at once, giving two installations of
        // one product.
        var product = (await Installer.Client.ApiClient.ApiProduct.CreateProduct(new() { Name = "SideBySide" + Guid.NewGuid(), AllowSidebySide = true }, _server.Conn)).Value;
        var (_, v1) = await Host.Publish(_server.Conn, product, "1.0.0", Host.Production, true, null, "app.exe=1");
        var (_, v2) = await Host.Publish(_server.Conn, product, "2.0.0", Host.Beta, true, null, "app.exe=2");
        var first = await Host.Install(product, v1, Host.Production);
        var second = await Host.Install(product, v2, Host.Beta);
        // The second installation's folder gets the version and channel name appended, here
        // "2.0.0-Beta", while the first takes the bare product folder.
        Assert.Equal(Path.Combine(Host.Root, product.Name!, "2.0.0-Beta"), second.Location);

        Assert.True(Config.ChangeChannel(first.InstallationId, Host.Beta));
        Assert.Equal(Host.Beta, Config.GetInstallation(first.InstallationId)!.ChannelId);

        // Both installs went through Host.Install with makeDefault true, so the later one holds
        // the default until MakeDefault moves it back.
        Assert.Equal((false, true), (Config.IsDefault(first), Config.IsDefault(second)));
        Assert.True(Config.MakeDefault(first));
        Assert.Equal((true, false), (Config.IsDefault(first), Config.IsDefault(second)));
        Assert.Equal(first.InstallationId, Config.GetDefault(product.ProductId)!.InstallationId);
    }

    [Fact]
    public async Task MatchInstallation_ByAPathInside()
    {
        var (product, version) = await Host.Publish(_server.Conn, null, "1.0.0", Host.Production, true, null, "bin/app.exe=app");
        var inst = await Host.Install(product, version, Host.Production);

        // A file two levels below the location still matches its installation.
        Assert.Equal(inst.InstallationId, Config.MatchInstallation(Path.Combine(inst.Location, "bin", "app.exe"), product.ProductId)!.InstallationId);
        // A sibling folder that only shares the location as a string prefix does not match.
        Assert.Null(Config.MatchInstallation(inst.Location + "-other", product.ProductId));
        // The right path under another product id gives null.
        Assert.Null(Config.MatchInstallation(inst.Location, Guid.NewGuid()));
    }

    [Fact]
    public void Lock_HeldByALiveProcessRefusesAndAnOrphanedOneIsTakenOver()
    {
        // A sleeping process stays alive for the test, and its id written into ~env.json makes the
        // lock look held.
        var holder = Process.Start("sleep", "60")!;
        File.WriteAllText(Path.Combine(Host.Data, "~env.json"), holder.Id.ToString());

        Assert.True(Config.IsLocked());
        Assert.False(Config.ChangeChannel(Guid.NewGuid(), Host.Beta));
        // The refused change leaves the holder's id in the lock file untouched.
        Assert.Equal(holder.Id.ToString(), File.ReadAllText(Path.Combine(Host.Data, "~env.json")));

        // Once the process is killed and has exited, the same id no longer counts as a holder.
        holder.Kill();
        holder.WaitForExit();
        Assert.False(Config.IsLocked());
        // MakeDefault takes over the orphaned lock and succeeds; the lock file is gone afterwards,
        // so it was released.
        Assert.True(Config.MakeDefault(new Installer.Client.Core.Installation { ProductId = Guid.NewGuid(), InstallationId = Guid.NewGuid(), Location = Host.Root }));
        Assert.False(File.Exists(Path.Combine(Host.Data, "~env.json")));
    }
}
