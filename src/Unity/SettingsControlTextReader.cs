/*
 * Turns settings-screen controls into spoken text. Each Register call maps a control's Unity
 * instance ID to a closure that joins a translated title with the control's current value, and
 * Read looks that closure up first. Controls with no registered closure fall back to a key-binding
 * row among their ancestors, then to the distinct visible text beneath them. BeginDropdown and
 * EndDropdown track which registered dropdown is open, so ReadActiveDropdownOption can check a
 * focused row against that dropdown's options. Reset drops every registration, so the Register
 * calls must run again before Read produces composed text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SultansGameAccessibility.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SultansGameAccessibility.Unity;

internal sealed class SettingsControlTextReader
{
    /// <summary>
    /// Game translation keys read through NativeButtonTextReader.ReadGameTranslation, used as
    /// control titles and toggle descriptions.
    /// </summary>
    private const string ScreenModeKey = "SCREEN_MODE_SETTING";
    private const string ResolutionKey = "RESOLUTION_SETTING";
    private const string LanguageKey = "LANGUAGE_SETTING";
    private const string FontSizeKey = "FONT_SIZE_SETTING";
    private const string MusicVolumeKey = "MUSIC_VALUE_SLIDER";
    private const string SoundVolumeKey = "SOUND_VALUE_SLIDER";
    private const string DataCollectKey = "DATA_COLLECT_TOGGLE";
    private const string HarmoniousKey = "HARMONIOUS_TOGGLE";
    private const string MobileUiKey = "MOBILE_UI_TOGGLE";
    private const string DataCollectDescriptionKey = "DATA_COLLECT_TIPS";
    private const string HarmoniousDescriptionKey = "HARMONIOUS_TIPS";
    private const string MobileUiDescriptionKey = "MOBILE_UI_TIPS";
    /// <summary>
    /// These two keys come from the mod's own LocalizationCatalog rather than the game's
    /// translations.
    /// </summary>
    private const string OnStateKey = "settings.state_on";
    private const string OffStateKey = "settings.state_off";

    /// <summary>
    /// Keyed by instance ID. Each closure rereads the live control when invoked, so later value
    /// changes appear without registering again.
    /// </summary>
    private readonly Dictionary<int, Func<string>> _readers = [];
    /// <summary>
    /// Only dropdowns stored here are accepted by BeginDropdown.
    /// </summary>
    private readonly Dictionary<int, TMP_Dropdown> _dropdowns = [];
    private readonly LocalizationCatalog _localization;
    /// <summary>
    /// Null whenever no registered dropdown is open.
    /// </summary>
    private TMP_Dropdown? _activeDropdown;

    internal SettingsControlTextReader(LocalizationCatalog localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
    }

    /// <summary>
    /// Null dropdown fields are skipped. Registering again overwrites the entries for the same IDs.
    /// </summary>
    internal void Register(SettingDropDownController controller)
    {
        RegisterDropdown(controller.fullScreen_dropDown, ScreenModeKey);
        RegisterDropdown(controller.resolution_dropDown, ResolutionKey);
        RegisterDropdown(controller.language_dropDown, LanguageKey);
        RegisterDropdown(controller.fontsize_dropDown, FontSizeKey);
    }

    internal void Register(MusicSliderController controller)
    {
        RegisterSlider(controller.slider, controller.toggle, controller.Title, controller.value, MusicVolumeKey);
    }

    internal void Register(SoundSliderController controller)
    {
        RegisterSlider(controller.slider, controller.toggle, controller.Title, controller.value, SoundVolumeKey);
    }

    /// <summary>
    /// Returns how many of the three toggles were registered with a non-empty description
    /// translation, from 0 to 3. For example, if only dataCollect exists and has tip text, the
    /// result is 1.
    /// </summary>
    internal int Register(SettingToggleGroupsController controller)
    {
        return RegisterToggle(controller.dataCollect, DataCollectKey, DataCollectDescriptionKey) +
            RegisterToggle(controller.harmonious, HarmoniousKey, HarmoniousDescriptionKey) +
            RegisterToggle(controller.mobile_ui, MobileUiKey, MobileUiDescriptionKey);
    }

    internal string Read(Selectable selectable)
    {
        if (selectable is null || selectable.gameObject is null)
            return string.Empty;

        // A registered closure takes priority over every fallback below.
        if (_readers.TryGetValue(selectable.GetInstanceID(), out var reader))
            return reader();

        // Uses the binding row's name and key only when this selectable is that row's KeyModify
        // control. Other selectables inside the row read their own visible text.
        var keyItem = FindKeyItem(selectable.transform);
        if (keyItem?.KeyModify is not null &&
            keyItem.KeyModify.GetInstanceID() == selectable.GetInstanceID())
            return Read(keyItem);

        return ReadDistinctVisibleText(selectable.gameObject);
    }

    internal string Read(KeyItemController keyItem)
    {
        // The display name comes before the key name.
        return Compose(ReadText(keyItem.DisplayName), ReadText(keyItem.KeyName));
    }

    /// <summary>
    /// An unregistered dropdown returns false and leaves any earlier active dropdown in place.
    /// </summary>
    internal bool BeginDropdown(TMP_Dropdown dropdown)
    {
        if (!_dropdowns.ContainsKey(dropdown.GetInstanceID()))
            return false;

        _activeDropdown = dropdown;
        return true;
    }

    internal void EndDropdown(TMP_Dropdown dropdown)
    {
        // Clears only when the same dropdown ends, so closing a stale one cannot drop a newer
        // active dropdown.
        if (_activeDropdown?.GetInstanceID() == dropdown.GetInstanceID())
            _activeDropdown = null;
    }

    /// <summary>
    /// Returns text only when the selectable carries a Toggle and its visible text exactly matches,
    /// by ordinal comparison, a normalized option of the active dropdown. Any other case yields an
    /// empty string.
    /// </summary>
    internal string ReadActiveDropdownOption(Selectable selectable)
    {
        var dropdown = _activeDropdown;
        if (dropdown is null || selectable is null || selectable.gameObject is null ||
            selectable.gameObject.GetComponent<Toggle>() is null)
            return string.Empty;

        var option = ReadDistinctVisibleText(selectable.gameObject);
        if (option.Length == 0 || dropdown.options is null)
            return string.Empty;

        for (var index = 0; index < dropdown.options.Count; index++)
        {
            if (string.Equals(option, Normalize(dropdown.options[index]?.text), StringComparison.Ordinal))
                return option;
        }

        return string.Empty;
    }

    internal void ClearActiveDropdown()
    {
        _activeDropdown = null;
    }

    internal void Reset()
    {
        _readers.Clear();
        _dropdowns.Clear();
        _activeDropdown = null;
    }

    private void RegisterDropdown(TMP_Dropdown? dropdown, string titleKey)
    {
        if (dropdown is null)
            return;

        var id = dropdown.GetInstanceID();
        _dropdowns[id] = dropdown;
        // The title is translated again on each read, so a language change shows up on the next
        // read.
        _readers[id] = () => Compose(
            NativeButtonTextReader.ReadGameTranslation(titleKey),
            ReadDropdownValue(dropdown));
    }

    private void RegisterSlider(
        Slider? slider,
        Toggle? toggle,
        TMP_Text? title,
        TMP_Text? displayedValue,
        string fallbackTitleKey)
    {
        // A visible, non-empty title label wins. Otherwise the game translation of the fallback
        // key is used.
        Func<string> readTitle = () =>
        {
            var resolvedTitle = ReadText(title);
            return resolvedTitle.Length > 0
                ? resolvedTitle
                : NativeButtonTextReader.ReadGameTranslation(fallbackTitleKey);
        };

        // The slider and the toggle each get their own reader sharing one title. The slider
        // reports the displayed value label, and the toggle reports on or off.
        if (slider is not null)
        {
            _readers[slider.GetInstanceID()] = () => Compose(readTitle(), ReadText(displayedValue));
        }

        if (toggle is not null)
        {
            _readers[toggle.GetInstanceID()] = () => Compose(readTitle(), ReadToggleState(toggle));
        }
    }

    private int RegisterToggle(Toggle? toggle, string titleKey, string descriptionKey)
    {
        if (toggle is null)
            return 0;

        _readers[toggle.GetInstanceID()] = () => Compose(
            NativeButtonTextReader.ReadGameTranslation(titleKey),
            ReadToggleState(toggle),
            NativeButtonTextReader.ReadGameTranslation(descriptionKey));
        // The description is translated here only to produce the count. The closure translates it
        // again each time it runs.
        return NativeButtonTextReader.ReadGameTranslation(descriptionKey).Length > 0 ? 1 : 0;
    }

    private string ReadToggleState(Toggle toggle)
    {
        return _localization.Get(toggle.isOn ? OnStateKey : OffStateKey);
    }

    private static string ReadDropdownValue(TMP_Dropdown dropdown)
    {
        // The caption wins when it is non-empty. Otherwise options[value] is used only when value
        // is in range: with 3 options, value 2 reads options[2].text, while value 3 returns the
        // empty caption.
        var caption = ReadText(dropdown.captionText);
        if (caption.Length > 0 || dropdown.options is null ||
            dropdown.value < 0 || dropdown.value >= dropdown.options.Count)
        {
            return caption;
        }

        return Normalize(dropdown.options[dropdown.value]?.text);
    }

    private static string ReadText(TMP_Text? text)
    {
        return text?.gameObject is null ? string.Empty : NativeButtonTextReader.Read(text.gameObject);
    }

    /// <summary>
    /// Starts at the transform itself, so a KeyItemController on the selectable's own object also
    /// matches.
    /// </summary>
    private static KeyItemController? FindKeyItem(Transform? transform)
    {
        for (var current = transform; current is not null; current = current.parent)
        {
            var keyItem = current.gameObject?.GetComponent<KeyItemController>();
            if (keyItem is not null)
                return keyItem;
        }

        return null;
    }

    private static string Compose(params string[] values)
    {
        return NativeButtonTextReader.JoinSections(values);
    }

    /// <summary>
    /// Makes two passes sharing one seen-set. Enabled, active TextMeshPro labels are read first,
    /// and legacy Text labels are read only if the first pass produced nothing.
    /// </summary>
    private static string ReadDistinctVisibleText(GameObject root)
    {
        var builder = new StringBuilder();
        var seen = new HashSet<string>(StringComparer.Ordinal);

        foreach (var text in root.GetComponentsInChildren<TMP_Text>(false))
        {
            if (text is null || !text.enabled || text.gameObject is null || !text.gameObject.activeInHierarchy)
                continue;

            // The translation key is used only when the key is non-blank and no format is set. A
            // TextTranslate that has a format uses the rendered text instead.
            var translate = text.GetComponent<TextTranslate>();
            var value = translate is not null &&
                !string.IsNullOrWhiteSpace(translate.key) &&
                string.IsNullOrWhiteSpace(translate.format)
                ? NativeButtonTextReader.ReadGameTranslation(translate.key)
                : text.text;
            AppendDistinct(builder, seen, value);
        }

        if (builder.Length > 0)
            return builder.ToString();

        foreach (var text in root.GetComponentsInChildren<Text>(false))
        {
            if (text is not null && text.enabled && text.gameObject is not null && text.gameObject.activeInHierarchy)
                AppendDistinct(builder, seen, text.text);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Normalizes each value, drops empty or repeated values, and separates the rest with newlines.
    /// For example, "Volume", "Volume", "80" becomes "Volume\n80".
    /// </summary>
    private static void AppendDistinct(StringBuilder builder, HashSet<string> seen, string value)
    {
        var normalized = Normalize(value);
        if (normalized.Length == 0 || !seen.Add(normalized))
            return;

        if (builder.Length > 0)
            builder.Append('\n');
        builder.Append(normalized);
    }

    private static string Normalize(string? value)
    {
        return NativeButtonTextReader.Normalize(value);
    }
}
