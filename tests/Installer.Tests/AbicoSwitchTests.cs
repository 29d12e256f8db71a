/*
 * Moves an installed Abico from production to beta and back. After each move it checks the channel
 * and version recorded for the installation and the content of abico.exe and data/settings.txt.
 * SwitchTo reads the target channel's current version first, then changes the channel in the
 * configuration, then updates to that version, and it asserts that each step reports success.
 */
using Installer.Client.Core.Api;
using Installer.Models.Responses;
using Xunit;

namespace Installer.Tests;

[Collection("Server")]
public class AbicoSwitchTests
{
    private static readonly Guid Abico = new("b71e7720-2d97-421f-825f-5ebee1bd2638");

    public AbicoSwitchTests(ServerFixture server) => Host.Start(server);

    // As MainForm.SwitchTo joins it
    private static async Task SwitchTo(Guid instId, ChannelResponse channel)
    {
        var productState = await Api.GetCurrent(Abico, channel.ChannelId);
        Assert.True(Config.ChangeChannel(instId, channel.ChannelId));
        Assert.True(await Update.UpdateProduct(instId, productState!.ProductVersionId, Host.Progress));
    }

    [Fact]
    public async Task SwitchToBetaAndBackToProduction()
    {
        var product = (await Api.GetProduct(Abico))!;
        var inst = await Host.Install(product, (await Api.GetCurrent(Abico, Host.Production))!, Host.Production);
        // A fresh production install must already hold the production settings before any switch.
        Assert.Equal("channel=production", Host.Read(inst, "data/settings.txt"));

        await SwitchTo(inst.InstallationId, (await Api.GetChannel(Host.Beta))!);
        var beta = Config.GetInstallations().Single(x => x.ProductId == Abico);
        // The version recorded after the switch is the beta release's number, "1.1.0-beta".
        Assert.Equal((Host.Beta, "1.1.0-beta"), (beta.ChannelId, beta.Version));
        Assert.Equal(("Abico 1.1.0 beta", "channel=beta"), (Host.Read(inst, "abico.exe"), Host.Read(inst, "data/settings.txt")));

        await SwitchTo(inst.InstallationId, (await Api.GetChannel(Host.Production))!);
        var production = Config.GetInstallations().Single(x => x.ProductId == Abico);
        Assert.Equal((Host.Production, "1.0.0"), (production.ChannelId, production.Version));
        Assert.Equal(("Abico 1.0.0 production", "channel=production"), (Host.Read(inst, "abico.exe"), Host.Read(inst, "data/settings.txt")));
    }
}
