/*
 * Checks plugin startup and cue loading. Load runs with Console.Out redirected and then restored
 * in finally, so its log can be searched for the locked code and Harmony checked for patches owned
 * by the plugin.
 */
using HarmonyLib;
using SultansGameAccessibility.Audio;
using Xunit;

namespace SultansGameAccessibility.Tests;

public class PluginLoadTests
{
    [Fact]
    public void LoadOnThisMachineStaysLockedAndPatchesNothing()
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            var plugin = new Plugin();
            plugin.Load();
            Assert.True(plugin.Unload());
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Contains("PLUGIN_VERIFICATION_LOCKED", log.ToString());
        Assert.DoesNotContain(
            Harmony.GetAllPatchedMethods(),
            method => Harmony.GetPatchInfo(method).Owners.Contains(Plugin.PluginIdentifier));
    }

    [Fact]
    public void AMissingCueFileLeavesPlaySilentWithItsCode()
    {
        var log = new List<string>();
        var player = new BrowseCuePlayer(Path.Combine(AppContext.BaseDirectory, "sounds", "missing.wav"), log.Add);

        player.Play("ithink_card");

        // Play does not throw. The load failure is logged with the exception type's name, then the
        // unavailable cue with its source.
        Assert.Equal(
            new[] { "BROWSE_CUE_LOAD_FAILED:FileNotFoundException", "BROWSE_CUE_UNAVAILABLE source=ithink_card" },
            log);
    }
}
