using System.Globalization;
using SultansGameAccessibility.Contracts;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;

namespace SultansGameAccessibility.Tests;

/// <summary>
/// The screen reader as the tests hear it: every output is recorded with its interrupt flag.
/// </summary>
internal sealed class RecordingTolkApi : ITolkApi
{
    public List<(string Text, bool Interrupt)> Outputs { get; } = new();
    public Exception? ThrowOnOutput { get; set; }

    public void Load() { }
    public bool IsLoaded() => true;
    public bool HasSpeech() => true;

    public bool Output(string text, bool interrupt)
    {
        if (ThrowOnOutput is not null) throw ThrowOnOutput;
        Outputs.Add((text, interrupt));
        return true;
    }

    public void Unload() { }
}

/// <summary>
/// What Plugin.Load builds before the modules: the real catalog over src/localization and speech over a
/// recording screen reader, with the diagnostic codes collected.
/// </summary>
internal sealed class PluginParts
{
    public RecordingTolkApi Tolk { get; } = new();
    public List<string> Log { get; } = new();
    public LocalizationCatalog Localization { get; }
    public TolkSpeechOutput Speech { get; }

    public PluginParts()
    {
        Localization = LocalizationCatalog.Load(
            Path.Combine(AppContext.BaseDirectory, "localization"),
            CultureInfo.GetCultureInfo("en-US"),
            Log.Add);
        Speech = new TolkSpeechOutput(Tolk, Log.Add);
    }

    public Action<string> Diagnostic => Log.Add;

    public IReadOnlyList<string> Spoken => Tolk.Outputs.Select(output => output.Text).ToList();

    public string Text(string key, params object[] args) =>
        string.Format(CultureInfo.CurrentUICulture, Localization.Get(key), args);
}

/// <summary>
/// Installs the plug-in's patches once per run, class by class as Plugin.InstallPatches does, under the
/// tests' own Harmony id.
/// </summary>
internal static class PluginPatches
{
    private static readonly Lazy<IReadOnlyList<string>> Skipped = new(Install);

    /// <summary>The patch classes that failed to apply.</summary>
    public static IReadOnlyList<string> EnsureInstalled() => Skipped.Value;

    private static IReadOnlyList<string> Install()
    {
        var harmony = new HarmonyLib.Harmony("org.accessibility.sultansgame.tests");
        var skipped = new List<string>();
        foreach (Type type in HarmonyLib.AccessTools.GetTypesFromAssembly(typeof(LocalizationCatalog).Assembly))
        {
            try
            {
                harmony.CreateClassProcessor(type).Patch();
            }
            catch (Exception exception)
            {
                skipped.Add(type.FullName + ": " + (exception.InnerException ?? exception).Message);
            }
        }
        return skipped;
    }
}
