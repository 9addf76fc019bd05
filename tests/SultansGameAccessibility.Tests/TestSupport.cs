using System.Globalization;
using SultansGameAccessibility.Contracts;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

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

    /// <summary>Runs the action and returns the last thing it spoke, or null when it spoke nothing.</summary>
    public string? SpokenBy(Action action)
    {
        int before = Tolk.Outputs.Count;
        action();
        return Tolk.Outputs.Count > before ? Tolk.Outputs[^1].Text : null;
    }
}

/// <summary>
/// The host's statics that tests replace: saved on construction, which also sets a fresh EventSystem.current,
/// and all put back on Dispose.
/// </summary>
internal sealed class HostStatics : IDisposable
{
    private readonly EventSystem _events = EventSystem.current;
    private readonly InputManagerNew _input = GameApplication.input;
    private readonly SelectionManager _selection = GameApplication.selection;
    private readonly DataPool _datapool = GameApplication.datapool;
    private readonly Player _player = GameApplication.player;
    private readonly Global _global = GameApplication.global;
    private readonly GameController _desk = GameController.Inst;
    private readonly string _streamingAssetsPath = Application.streamingAssetsPath;

    /// <summary>Saves the statics (the fields above) and sets a fresh EventSystem.current.</summary>
    public HostStatics() => Events = EventSystem.current = new GameObject("events").AddComponent<EventSystem>();

    /// <summary>The fresh event system, now EventSystem.current.</summary>
    public EventSystem Events { get; }

    public void Dispose()
    {
        EventSystem.current = _events;
        GameApplication.input = _input;
        GameApplication.selection = _selection;
        GameApplication.datapool = _datapool;
        GameApplication.player = _player;
        GameApplication.global = _global;
        GameController.Inst = _desk;
        Application.streamingAssetsPath = _streamingAssetsPath;
    }
}

/// <summary>
/// Builds stand-in screens as the game lays them out, and plays the player's part on them: focus and arrow keys.
/// </summary>
internal static class Ui
{
    /// <summary>A new object with a T on it, under the parent when there is one.</summary>
    public static T Add<T>(Transform? parent, string name) where T : Component, new()
    {
        var component = new GameObject(name).AddComponent<T>();
        if (parent != null) component.transform.SetParent(parent);
        return component;
    }

    /// <summary>A new empty object under the parent.</summary>
    public static GameObject AddChild(Transform parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent);
        return child;
    }

    /// <summary>A text child showing the value.</summary>
    public static TMP_Text AddText(Transform parent, string value)
    {
        TMP_Text text = Add<TextMeshProUGUI>(parent, value);
        text.text = value;
        return text;
    }

    /// <summary>A control with its label as a text child, or an icon-only control when the label is null.</summary>
    public static T AddControl<T>(Transform? parent, string? label) where T : Selectable, new()
    {
        var control = Add<T>(parent, label ?? "icon");
        if (label != null) AddText(control.transform, label);
        return control;
    }

    /// <summary>A button with its label as a text child, or an icon-only button when the label is null.</summary>
    public static Button AddButton(Transform? parent, string? label) => AddControl<Button>(parent, label);

    /// <summary>An arrow key's move event, as the input module sends it.</summary>
    public static AxisEventData Arrow(MoveDirection direction) => new(EventSystem.current) { moveDir = direction };

    /// <summary>An arrow key on the control.</summary>
    public static void Move(Selectable control, MoveDirection direction) => control.OnMove(Arrow(direction));

    /// <summary>An arrow key on the focused control.</summary>
    public static void Move(MoveDirection direction) =>
        Move(EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>(), direction);

    /// <summary>Focuses the control and returns what that focus spoke, or null when it spoke nothing.</summary>
    public static string? Said(PluginParts parts, Selectable control) => parts.SpokenBy(control.Select);

    /// <summary>An arrow key on the focused control; returns what it spoke, or null when it spoke nothing.</summary>
    public static string? Moved(PluginParts parts, MoveDirection direction) => parts.SpokenBy(() => Move(direction));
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
