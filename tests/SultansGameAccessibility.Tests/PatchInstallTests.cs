/*
 * Fails if PluginPatches.EnsureInstalled reports any skipped patch class, listing each skipped
 * entry in the failure message.
 */
using Xunit;

namespace SultansGameAccessibility.Tests;

public class PatchInstallTests
{
    [Fact]
    public void EveryPatchClassAppliesToTheStandIns()
    {
        IReadOnlyList<string> skipped = PluginPatches.EnsureInstalled();

        Assert.True(skipped.Count == 0, string.Join(Environment.NewLine, skipped));
    }
}
