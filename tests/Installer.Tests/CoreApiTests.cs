/*
 * Checks the Api lookups against records the server already holds, including their null answers,
 * then the Texts resource and the log file.
 */
using Installer.Client.Core.Api;
using Xunit;

namespace Installer.Tests;

[Collection("Server")]
public class CoreApiTests
{
    /// <summary>
    /// A product that must already exist on the server, with a beta version released on the Beta
    /// channel.
    /// </summary>
    private static readonly Guid Abico = new("b71e7720-2d97-421f-825f-5ebee1bd2638");

    public CoreApiTests(ServerFixture server) => Host.Start(server);

    [Fact]
    public async Task LookUps_AnswerTheServersRecordsOrNull()
    {
        Assert.Equal("Abico", (await Api.GetProduct(Abico))!.Name);
        Assert.Contains(await Api.GetProducts() ?? [], x => x.ProductId == Abico);
        // GetCurrent for the Beta channel answers that channel's released version, here
        // "1.1.0-beta".
        var beta = (await Api.GetCurrent(Abico, Host.Beta))!;
        Assert.Equal("1.1.0-beta", beta.ProductVersionNumber);
        Assert.Equal(Abico, (await Api.GetVersion(beta.ProductVersionId))!.ProductId);
        Assert.Contains(await Api.GetVersions() ?? [], x => x.ProductVersionId == beta.ProductVersionId);
        Assert.Equal("Beta", (await Api.GetChannel(Host.Beta))!.Name);
        Assert.Contains(await Api.GetChannels() ?? [], x => x.ChannelId == Host.Production);

        // A null id and an unknown id both answer null rather than throwing.
        Assert.Null(await Api.GetProduct(null));
        Assert.Null(await Api.GetProduct(Guid.NewGuid()));
    }

    [Fact]
    public void Texts_ComeFromTheResource()
    {
        Assert.Equal("Downloading files: {0}", Texts.Get("downloading_files"));
        // An unknown key answers a fixed fallback text instead of null or an exception.
        Assert.Equal("Text not found", Texts.Get("no_such_key"));
    }

    [Fact]
    public void Logging_LinesLandInTheLog()
    {
        var marker = Guid.NewGuid().ToString();
        Logging.LogWarning(marker);
        // A fresh marker makes Single find exactly one line, and warnings carry the "[W]" tag in
        // installer.log under the data folder.
        Assert.Contains($"[W]", File.ReadAllLines(Path.Combine(Host.Data, "installer.log")).Single(x => x.Contains(marker)));
    }
}
