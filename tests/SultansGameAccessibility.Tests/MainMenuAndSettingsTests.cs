/*
 * Tests the main menu, menu notice and settings modules on small hand-built copies of their
 * screens. Focus moves through EventSystem.current, and the lines PluginParts records as spoken
 * are checked in order. The constructor wires the three modules into the static patches and
 * installs fresh game input, selection and data pool objects. Dispose resets the patches, then
 * disposes the modules and host statics, so the next test starts without them. The helpers at the
 * end build the menu or settings screen, and several checks count Spoken to prove an action added
 * nothing.
 */
using SultansGameAccessibility.Modules;
using SultansGameAccessibility.Patches;
using SultansGameAccessibility.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static SultansGameAccessibility.Tests.Ui;

namespace SultansGameAccessibility.Tests;

public sealed class MainMenuAndSettingsTests : IDisposable
{
    /// <summary>
    /// Supplies the localization, speech and diagnostic parts each module takes, and records every
    /// spoken line in Spoken.
    /// </summary>
    private readonly PluginParts _parts = new();
    private readonly MainMenuAccessibilityModule _mainMenu;
    private readonly MainMenuNoticeNarrationModule _notice;
    private readonly SettingsAccessibilityModule _settings;
    private readonly HostStatics _host = new();

    public MainMenuAndSettingsTests()
    {
        // Called from every test's constructor, so it is run once per test.
        PluginPatches.EnsureInstalled();
        // Built and handed on as Plugin.Load does; main menu and settings are the first two slots.
        _mainMenu = new MainMenuAccessibilityModule(_parts.Localization, _parts.Speech, _parts.Diagnostic);
        _notice = new MainMenuNoticeNarrationModule(_parts.Speech, _parts.Diagnostic);
        _settings = new SettingsAccessibilityModule(_parts.Localization, _parts.Speech, _parts.Diagnostic);
        MainMenuStartPatch.Configure(_mainMenu, _notice);
        SettingsLifecyclePatch.Configure(_settings);
        // The selection fan-out takes twenty-one modules; only the first two slots are filled
        // here, and null! only silences the nullable warnings for the rest.
        SelectableSelectionPatch.Configure(_mainMenu, _settings, null!, null!, null!, null!, null!, null!, null!,
            null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!);
        // The game's static input, selection and data pool objects are replaced for every test;
        // BuildSettings writes its labels into this data pool.
        GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
        GameApplication.selection = new SelectionManager { eventSystem = EventSystem.current };
        GameApplication.datapool = new DataPool();
    }

    public void Dispose()
    {
        // The patches are reset before the modules are disposed, so no patch still holds a module
        // once it is gone.
        MainMenuStartPatch.Reset();
        SettingsLifecyclePatch.Reset();
        SelectableSelectionPatch.Reset();
        _mainMenu.Dispose();
        _notice.Dispose();
        _settings.Dispose();
        _host.Dispose();
    }

    private IReadOnlyList<string> Spoken => _parts.Spoken;

    // ---- Main menu ----

    [Fact]
    public void MenuSpeaksItsFocusOnceTheMaskLiftsWithFallbacksAndNoRepeats()
    {
        // Shop, Mod, Settings and Notice are built without labels. Mod and Settings get their
        // names from these translations; Shop has none and Notice uses the plug-in's own text.
        GameApplication.datapool.translations["MOD_TITLE"] = "Mods";
        GameApplication.datapool.translations["SETTINGS"] = "Options";
        Menu menu = BuildMenu("New game", null, "Gallery", "Quit", null, null, null);
        var mask = Add<PanelBase>(menu.Controller.transform, "mask");
        menu.Controller.GlobalMask = mask.gameObject;
        menu.Quit.interactable = false;
        Select(menu.Story);

        // Nothing is spoken while the global mask is active. Hiding it and calling its OnDisable
        // speaks the current focus, "New game".
        menu.Controller.Start();
        Assert.Empty(Spoken);
        mask.gameObject.SetActive(false);
        mask.OnDisable();
        Assert.Equal(new[] { "New game" }, Spoken);

        Select(menu.Mod);
        Select(menu.Settings);
        Select(menu.Notice);
        Select(menu.Shop);
        Select(menu.Quit);
        // Shop has no label or translation and reads as unreadable; Quit is not interactable, so
        // the disabled suffix is joined on.
        Assert.Equal(new[]
        {
            "New game", "Mods", "Options", _parts.Text("menu.announcement_control"),
            _parts.Text("menu.unreadable_control"),
            NativeButtonTextReader.JoinSections("Quit", _parts.Text("menu.disabled_suffix")),
        }, Spoken);

        // Focus leaves and comes back to the same button with the same text: not spoken again.
        Select(null);
        Select(menu.Quit);
        // Still six lines: the repeated Quit added nothing.
        Assert.Equal(6, Spoken.Count);
    }

    [Fact]
    public void MenuUpDownRunsTwoColumnsUntilTheMenuIsDestroyed()
    {
        Menu menu = BuildMenu("New game", "Shop", "Gallery", "Quit", "Mods", "Settings", "Notice");
        Select(menu.Story);
        // The game's selection manager is pointed at the same button as the event system before
        // Start.
        GameApplication.selection.currentSelectionGameObject = menu.Story;

        menu.Controller.Start();
        // The six Downs run New game, Shop, Gallery, Quit, Mods, Settings, Notice, not the scene's
        // own links (Story's link goes down to Quit); the Up goes back to Settings.
        foreach (MoveDirection direction in new[] { MoveDirection.Down, MoveDirection.Down, MoveDirection.Down,
            MoveDirection.Down, MoveDirection.Down, MoveDirection.Down, MoveDirection.Up })
            Move(direction);
        Assert.Equal(new[] { "New game", "Shop", "Gallery", "Quit", "Mods", "Settings", "Notice", "Settings" },
            Spoken);

        // After OnDestroy the scene's links are back: Story's Down is Quit again and Shop has no
        // Down.
        menu.Controller.OnDestroy();
        Assert.Same(menu.Quit, menu.Story.navigation.selectOnDown);
        Assert.Null(menu.Shop.navigation.selectOnDown);
        Select(menu.Story);
        // Down now follows the restored link to Quit, and nothing is spoken, so the count stays at
        // 8.
        Move(MoveDirection.Down);
        Assert.Same(menu.Quit.gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.Equal(8, Spoken.Count);
    }

    [Fact]
    public void ClickingTheNoticeButtonSpeaksTheNotice()
    {
        Menu menu = BuildMenu("New game", "Shop", "Gallery", "Quit", "Mods", "Settings", "Notice");
        // The double space and the bold tag are absent from the spoken line, which reads "Servers
        // restart tonight.".
        menu.Controller.NoticeText.text = "Servers  restart <b>tonight</b>.";
        menu.Controller.Start();

        // Submitting runs the persistent SetActive(true) listener that BuildMenu put on the
        // button, which shows the notice.
        menu.Notice.OnSubmit(new BaseEventData(EventSystem.current));

        Assert.True(menu.Controller.NoticeGO.activeSelf);
        Assert.Equal(new[] { "Servers restart tonight." }, Spoken);
    }

    // ---- Settings ----

    [Fact]
    public void SettingsSpeakEachControlsLabelAndValue()
    {
        Screen screen = BuildSettings();
        // Opening with Back focused speaks "Back", the first of the lines counted below.
        Open(screen, screen.Back);
        Assert.Equal(new[] { "Back" }, Spoken);

        (Selectable Control, string Expected)[] cases =
        {
            (screen.Dropdowns.language_dropDown, Join("Language", "English")),
            (screen.Dropdowns.fullScreen_dropDown, Join("Screen mode", "Windowed")),
            (screen.Music.slider, Join("Music", "80")),
            (screen.Music.toggle, Join("Music", _parts.Text("settings.state_on"))),
            (screen.Sound.slider, Join("Sound effects", "60")),
            (screen.Toggles.dataCollect,
                Join("Share data", _parts.Text("settings.state_off"), "Anonymous statistics")),
            (screen.KeyMap.GetComponentInChildren<KeyItemController>(false).KeyModify, Join("Move up", "W")),
            (screen.Apply, Join("Apply", _parts.Text("settings.disabled_suffix"))),
        };
        foreach ((Selectable control, string expected) in cases)
        {
            Select(control);
            Assert.Equal(expected, Spoken[^1]);
        }
        // One line per case plus "Back": no control was read twice.
        Assert.Equal(cases.Length + 1, Spoken.Count);
    }

    [Fact]
    public void SettingsSpeakChangedValuesAndTheOpenDropdownsRows()
    {
        Screen screen = BuildSettings();
        Open(screen, screen.Back);
        TMP_Dropdown language = screen.Dropdowns.language_dropDown;

        // Each change below adds one spoken line while focus stays on Back. The sound text is set
        // before the slider moves, so the line for the move reads 50.
        language.value = 1;
        screen.Music.toggle.isOn = false;
        screen.Sound.value.text = "50"; // the game shows the new volume
        screen.Sound.slider.value = 0.5f;
        screen.Toggles.dataCollect.isOn = true;
        Assert.Equal(new[]
        {
            "Back", Join("Language", "Français"), Join("Music", _parts.Text("settings.state_off")),
            Join("Sound effects", "50"),
            Join("Share data", _parts.Text("settings.state_on"), "Anonymous statistics"),
        }, Spoken);

        // The open list's rows live outside the settings screen.
        var list = new GameObject("Dropdown List");
        Toggle english = AddControl<Toggle>(list.transform, "English");
        Toggle french = AddControl<Toggle>(list.transform, "Français");
        // Focusing the dropdown adds a sixth line; Skip(6) passes over it and the five lines
        // above, leaving only the two rows.
        Select(language);
        language.OnSubmit(new BaseEventData(EventSystem.current));
        Select(english);
        Select(french);
        Assert.Equal(new[] { "English", "Français" }, Spoken.Skip(6));

        // Once the list is hidden its rows are no longer read, so the count stays at 8.
        language.Hide();
        Select(english);
        Assert.Equal(8, Spoken.Count);
    }

    [Fact]
    public void KeyMapRowsAreBrowsedFromTheirCategory()
    {
        Screen screen = BuildSettings();
        Open(screen, screen.KeyMapCategory);

        // Right enters the first row and Down reaches the second. Two of the six moves speak
        // nothing, so six moves add four lines after the opening "Key bindings".
        foreach (MoveDirection direction in new[] { MoveDirection.Right, MoveDirection.Down, MoveDirection.Down,
            MoveDirection.Up, MoveDirection.Up, MoveDirection.Left })
            Move(direction);

        Assert.Equal(new[]
        {
            "Key bindings", Join("Move up", "W"), Join("Move down", "S"), Join("Move up", "W"), "Key bindings",
        }, Spoken);
        // Focus ends back on the category toggle.
        Assert.Same(screen.KeyMapCategory.gameObject, EventSystem.current.currentSelectedGameObject);
    }

    // ---- Helpers ----

    private sealed record Menu(StartController Controller, Button Story, Button Shop, Button Gallery, Button Quit,
        Button Mod, Button Settings, Button Notice);

    /// <summary>The menu as its scene lays it out: the native links the plug-in walks, the notice behind its button.</summary>
    private static Menu BuildMenu(params string?[] labels)
    {
        var controller = new GameObject("start").AddComponent<StartController>();
        var buttons = AddChild(controller.transform, "buttons");
        Button[] b = labels.Select(label => AddButton(buttons.transform, label)).ToArray();
        var menu = new Menu(controller, b[0], b[1], b[2], b[3], b[4], b[5], b[6]);
        controller.NewGame = menu.Story.gameObject;
        controller.ButtonGallery = menu.Gallery.gameObject;
        // These explicit links are the scene's own navigation, which
        // MenuUpDownRunsTwoColumnsUntilTheMenuIsDestroyed checks is back in place after OnDestroy.
        Link(menu.Gallery, left: menu.Shop, down: menu.Quit);
        Link(menu.Shop, left: menu.Story);
        Link(menu.Story, down: menu.Quit);
        Link(menu.Quit, down: menu.Mod);
        Link(menu.Mod, right: menu.Settings);
        Link(menu.Settings, right: menu.Notice);

        // The notice starts hidden, and its text object sits inside it.
        controller.NoticeGO = AddChild(controller.transform, "notice");
        controller.NoticeGO.SetActive(false);
        controller.NoticeText = AddText(controller.NoticeGO.transform, "notice");
        // A persistent listener on the Notice button shows the notice on submit, as the scene's
        // button does.
        menu.Notice.onClick.AddPersistentListener(controller.NoticeGO, "SetActive", true);
        return menu;
    }

    private static void Link(Selectable from, Selectable? left = null, Selectable? right = null,
        Selectable? down = null)
    {
        // Navigation is a struct: the changed copy must be assigned back, or the button keeps its
        // old links. Directions not given become null, and selectOnUp is left as it was.
        Navigation navigation = from.navigation;
        navigation.mode = Navigation.Mode.Explicit;
        navigation.selectOnLeft = left;
        navigation.selectOnRight = right;
        navigation.selectOnDown = down;
        from.navigation = navigation;
    }

    private sealed record Screen(SettingsController Controller, Button Back, Button Apply,
        SettingDropDownController Dropdowns, MusicSliderController Music, SoundSliderController Sound,
        SettingToggleGroupsController Toggles, Toggle KeyMapCategory, KeyMapController KeyMap);

    private static Screen BuildSettings()
    {
        // The labels that the screen's own texts lack come from these game translations.
        Dictionary<string, string> translations = GameApplication.datapool.translations;
        translations["LANGUAGE_SETTING"] = "Language";
        translations["SCREEN_MODE_SETTING"] = "Screen mode";
        translations["SOUND_VALUE_SLIDER"] = "Sound effects";
        translations["DATA_COLLECT_TOGGLE"] = "Share data";
        translations["DATA_COLLECT_TIPS"] = "Anonymous statistics";

        var controller = new GameObject("settings").AddComponent<SettingsController>();
        Transform root = controller.transform;
        Button back = AddButton(root, "Back");
        Button apply = AddButton(root, "Apply");
        // Apply starts disabled, so it reads with the disabled suffix.
        apply.interactable = false;

        var dropdowns = Add<SettingDropDownController>(root, "dropdowns");
        dropdowns.language_dropDown = Add<TMP_Dropdown>(dropdowns.transform, "language");
        dropdowns.language_dropDown.options = new() { new("English"), new("Français") };
        dropdowns.language_dropDown.captionText = AddText(dropdowns.language_dropDown.transform, "English");
        // The caption is left out on purpose, to test reading a dropdown that has none.
        dropdowns.fullScreen_dropDown = Add<TMP_Dropdown>(dropdowns.transform, "screen mode"); // no caption
        dropdowns.fullScreen_dropDown.options = new() { new("Windowed"), new("Fullscreen") };

        var music = Add<MusicSliderController>(root, "music");
        music.slider = Add<Slider>(music.transform, "slider");
        music.toggle = Add<Toggle>(music.transform, "toggle");
        music.toggle.isOn = true;
        music.Title = AddText(music.transform, "Music");
        music.value = AddText(music.transform, "80");
        var sound = Add<SoundSliderController>(root, "sound");
        sound.slider = Add<Slider>(sound.transform, "slider");
        sound.toggle = Add<Toggle>(sound.transform, "toggle");
        sound.Title = AddText(sound.transform, ""); // untitled: the game's translation names it
        sound.value = AddText(sound.transform, "60");

        var toggles = Add<SettingToggleGroupsController>(root, "toggles");
        toggles.dataCollect = Add<Toggle>(toggles.transform, "data collect");
        toggles.harmonious = Add<Toggle>(toggles.transform, "harmonious");
        toggles.mobile_ui = Add<Toggle>(toggles.transform, "mobile ui");

        // The category toggle sits outside the key map; the two key rows live under the key map's
        // scroll view.
        Toggle category = AddControl<Toggle>(root, "Key bindings");
        var keyMap = Add<KeyMapController>(root, "key map");
        var scroll = Add<ScrollRect>(keyMap.transform, "scroll");
        AddKeyRow(scroll.transform, "Move up", "W");
        AddKeyRow(scroll.transform, "Move down", "S");
        return new Screen(controller, back, apply, dropdowns, music, sound, toggles, category, keyMap);
    }

    /// <summary>Opens the settings with the given focus, in the engine's order: enable messages, then starts.</summary>
    private static void Open(Screen screen, Selectable focus)
    {
        // Focus is set before the enable messages, so the module starts with a control already
        // selected.
        Select(focus);
        screen.Controller.OnEnable();
        screen.Dropdowns.OnEnable();
        screen.KeyMap.OnEnable();
        screen.Dropdowns.Start();
        screen.Music.Start();
        screen.Sound.Start();
        screen.Toggles.Start();
    }

    /// <summary>
    /// The row name comes from DisplayName; the key text sits inside the KeyModify button, which
    /// has no label of its own.
    /// </summary>
    private static void AddKeyRow(Transform parent, string action, string key)
    {
        var row = Add<KeyItemController>(parent, action);
        row.DisplayName = AddText(row.transform, action);
        row.KeyModify = AddButton(row.transform, null);
        row.KeyName = AddText(row.KeyModify.transform, key);
    }

    /// <summary>
    /// Uses the plug-in's own JoinSections, so the expected lines match whatever separator it uses.
    /// </summary>
    private string Join(params string[] sections) => NativeButtonTextReader.JoinSections(sections);

    /// <summary>
    /// Passing null clears the selection.
    /// </summary>
    private static void Select(Selectable? selectable) =>
        EventSystem.current.SetSelectedGameObject(selectable?.gameObject);
}
