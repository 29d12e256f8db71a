/*
 * Checks that MarkActive answers true only when it changes the active state, and false when the
 * state is already the requested one.
 */
using Installer.Client.Core;
using Xunit;

namespace Installer.Tests;

[Collection("Core")]
public class CoreTests
{
    [Fact]
    public void MarkActive_MarksOnceAndUnmarksOnce()
    {
        Core.Initialize();
        // Forces the inactive state whatever earlier runs left, ignoring its answer, so the first
        // true below is guaranteed.
        Core.MarkActive(false);

        Assert.True(Core.MarkActive(true));
        Assert.True(Core.IsActive());
        Assert.False(Core.MarkActive(true));

        Assert.True(Core.MarkActive(false));
        Assert.False(Core.IsActive());
        Assert.False(Core.MarkActive(false));
    }
}
