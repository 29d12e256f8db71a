/*
 * Checks CoreUtil.Expand's placeholder substitution on in-memory responses alone, with no server
 * or Host setup. It runs outside the Server collection.
 */
using Installer.Client.Core;
using Installer.Client.Core.Api;
using Installer.Models.Responses;
using Xunit;

namespace Installer.Tests;

public class CoreUtilTests
{
    private static readonly ProductResponse Product = new() { ProductId = Guid.NewGuid(), Name = "Abico" };
    private static readonly ProductVersionResponse Version = new() { ProductVersionNumber = "1.2.3-beta.4" };
    private static readonly Installation Inst = new() { Location = "/opt/abico" };

    [Fact]
    public void Expand_ReplacesKnownVariablesAndKeepsUnknownOnes()
    {
        var chan = new ChannelResponse { Name = "Beta", AppendNameToVersion = true };

        // Traced: {appdir} becomes the location, {vers_number} keeps "1.2.3-beta.4",
        // {vers_short_number} drops the suffix to "1.2.3", {channel} becomes " (Beta)" with its
        // leading space, and the unknown {nothing} is left as written.
        Assert.Equal("/opt/abico/Abico 1.2.3-beta.4 1.2.3 (Beta) {nothing}",
            CoreUtil.Expand("{appdir}/{prod_name} {vers_number} {vers_short_number}{channel} {nothing}", Inst, Product, Version, chan));
    }

    [Fact]
    public void Expand_ChannelIsEmptyWhenItsNameIsNotAppended()
    {
        var chan = new ChannelResponse { Name = "Production", AppendNameToVersion = false };

        // This overload takes no installation; with AppendNameToVersion false, {channel} expands
        // to nothing, so "1.2.3" ends the string.
        Assert.Equal("Abico 1.2.3", CoreUtil.Expand("{prod_name} {vers_short_number}{channel}", Product, Version, chan));
    }
}
