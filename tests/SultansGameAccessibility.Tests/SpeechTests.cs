/*
 * Checks the speech wrapper and the startup announcement against the recording screen reader and
 * the collected diagnostic log.
 */
using SultansGameAccessibility.Modules;
using Xunit;

namespace SultansGameAccessibility.Tests;

public class SpeechTests
{
    /// <summary>
    /// Blank text is refused; once the screen reader throws, the exception is logged and speech
    /// stays off even after the throw is cleared, so only Hello is recorded.
    /// </summary>
    [Fact]
    public void SpeechDropsBlankTextAndStopsAfterTheNativeCallThrows()
    {
        var parts = new PluginParts();

        Assert.False(parts.Speech.Speak("   ", true));
        Assert.True(parts.Speech.Speak("Hello", false));
        parts.Tolk.ThrowOnOutput = new InvalidOperationException();
        Assert.False(parts.Speech.Speak("Lost", true));
        parts.Tolk.ThrowOnOutput = null;
        Assert.False(parts.Speech.Speak("Silent", true));

        Assert.Equal(new[] { ("Hello", false) }, parts.Tolk.Outputs);
        Assert.Contains("TOLK_OUTPUT_EXCEPTION:InvalidOperationException", parts.Log);
    }

    [Fact]
    public void StartupSpeaksLoadedAndTheCompatibilityWarningOnANewLine()
    {
        var parts = new PluginParts();
        var startup = new StartupAnnouncementModule(parts.Localization, parts.Speech, parts.Diagnostic);

        Assert.True(startup.Start());
        // Start(true) speaks the loaded line with the compatibility warning after a newline and
        // logs its code.
        Assert.True(startup.Start(true));

        Assert.Equal(
            new[]
            {
                parts.Text("startup.loaded"),
                parts.Text("startup.loaded") + Environment.NewLine + parts.Text("startup.compatibility_warning"),
            },
            parts.Spoken);
        Assert.Contains("STARTUP_COMPATIBILITY_WARNING", parts.Log);
    }
}
