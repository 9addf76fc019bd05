/*
 * Builds spoken text for the mod panel: an overview of the panel with its item count, control
 * names and key hints, then per-item state, progress, details and refresh results. Fixed labels
 * come from the game's translations where they exist and from the mod's catalog otherwise. Button
 * names fall back from the visible label, to a game translation key, to a generic unreadable
 * message. Numbers are formatted into catalog templates using the current UI culture.
 */
using System.Globalization;
using SultansGameAccessibility.Localization;
using UnityEngine.UI;

namespace SultansGameAccessibility.Unity;

internal sealed class ModPanelTextReader
{
    private readonly LocalizationCatalog _localization;

    internal ModPanelTextReader(LocalizationCatalog localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
    }

    internal string ReadOverview(ModPanelController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        var title = NativeButtonTextReader.ReadGameTranslation("MOD_TITLE");
        var description = NativeButtonTextReader.ReadGameTranslation("MOD_DESC");
        // If MOD_DESC has no translation, the description section is empty and JoinSections leaves
        // it out.
        return NativeButtonTextReader.JoinSections(
            title.Length > 0 ? title : _localization.Get("mod_panel.overview"),
            description,
            ReadCount(controller.Count),
            Format(
                "mod_panel.controls",
                ReadButtonLabel(controller.RefreshModsButton, "MOD_OP_REFRESH"),
                ReadButtonLabel(controller.LocalModsButton, "MOD_OP_EXPLORER_MODS"),
                ReadButtonLabel(controller.WorkshopModsButton, "MOD_OP_EXPLORER_WORKSHOP")),
            _localization.Get("mod_panel.navigation_hint"),
            _localization.Get("mod_panel.submit_hint"),
            _localization.Get("mod_panel.secondary_hint"),
            _localization.Get("mod_panel.detail_hint"),
            _localization.Get("mod_panel.return_hint"));
    }

    internal string ReadControl(Button button, string translationKey)
    {
        ArgumentNullException.ThrowIfNull(button);
        return ReadButtonLabel(button, translationKey);
    }

    internal string ReadItem(ModItemController item)
    {
        ArgumentNullException.ThrowIfNull(item);

        var title = ReadVisibleText(item.Title);
        return NativeButtonTextReader.JoinSections(
            title.Length > 0 ? title : _localization.Get("mod_panel.unreadable_item"),
            item.ActivedBackground?.activeInHierarchy == true
                ? _localization.Get("mod_panel.state.activated")
                : _localization.Get("mod_panel.state.deactivated"));
    }

    internal string ReadProgress(ModItemController item)
    {
        ArgumentNullException.ThrowIfNull(item);

        // Progress is reported only while the processing mask is active in the hierarchy; a
        // missing mask counts as inactive.
        if (item.ProcessMask?.activeInHierarchy != true)
        {
            return string.Empty;
        }

        var value = ReadVisibleText(item.ProcessContent);
        // The mask can be showing with no readable text, in which case a generic processing
        // message is used.
        return value.Length > 0
            ? value
            : _localization.Get("mod_panel.processing");
    }

    internal string ReadDetails(ModItemController item)
    {
        ArgumentNullException.ThrowIfNull(item);

        var title = ReadVisibleText(item.Title);
        var description = ReadVisibleText(item.Description);
        // Details are read only when a description is visible; a title with no description still
        // gives the unavailable message.
        return description.Length > 0
            ? NativeButtonTextReader.JoinSections(title, description)
            : _localization.Get("mod_panel.detail_unavailable");
    }

    internal string ReadRefreshResult(ModPanelController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        // With a count of 0, the empty-list message follows the refresh result; otherwise the
        // empty second section is dropped.
        return NativeButtonTextReader.JoinSections(
            Format("mod_panel.refresh_result", controller.Count),
            controller.Count == 0 ? _localization.Get("mod_panel.empty") : string.Empty);
    }

    internal string ReadRefreshing() => _localization.Get("mod_panel.refreshing");

    private string ReadCount(int count)
    {
        // Zero items is spoken as the empty-list message instead of formatting a count of 0.
        return count == 0
            ? _localization.Get("mod_panel.empty")
            : Format("mod_panel.item_count", count);
    }

    private string ReadButtonLabel(Button button, string translationKey)
    {
        // Fallback order: the button's visible text, then the given game translation key, then the
        // catalog's unreadable-control message.
        var label = button?.gameObject != null
            ? NativeButtonTextReader.Read(button.gameObject)
            : string.Empty;
        if (label.Length == 0)
        {
            label = NativeButtonTextReader.ReadGameTranslation(translationKey);
        }

        return label.Length > 0
            ? label
            : _localization.Get("mod_panel.unreadable_control");
    }

    private string Format(string key, params object[] values)
    {
        // Fills the catalog template for the key with values in order, formatted for the current
        // UI culture.
        return string.Format(
            CultureInfo.CurrentUICulture,
            _localization.Get(key),
            values);
    }

    private static string ReadVisibleText(TMPro.TMP_Text? text)
    {
        if (
            text?.gameObject == null
            || !text.enabled
            || !text.gameObject.activeInHierarchy)
        {
            return string.Empty;
        }

        return NativeButtonTextReader.Normalize(text.text);
    }
}
