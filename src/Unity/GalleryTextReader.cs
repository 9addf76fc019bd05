/*
 * Produces the spoken text for the gallery panel: title and hints, the active tab path, the
 * selected control, history rows, card search results and details, plot prompts and the large CG
 * view. ReadSelection checks which component the selected object carries, in a fixed order: plot
 * item, history row, CG icon, card, search input, search button, toggle, and then a generic
 * fallback. Card labels come from a DesktopControlTextReader built on the same catalog. Multi-part
 * texts use AddUnique, which drops empty and repeated sections.
 */
using System.Collections.Generic;
using SultansGameAccessibility.Localization;
using TMPro;
using UnityEngine.UI;

namespace SultansGameAccessibility.Unity;

internal sealed class GalleryTextReader
{
    private readonly LocalizationCatalog _localization;
    private readonly DesktopControlTextReader _cardReader;

    internal GalleryTextReader(LocalizationCatalog localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
        // Gallery cards use the data-only ReadCard(Card), so they get rarity and count but no
        // Sudan countdown or disabled suffix.
        _cardReader = new DesktopControlTextReader(localization);
    }

    internal string ReadInitial(GalleryPanelController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        return NativeButtonTextReader.JoinSections(
            ReadGameText("GALLERY_TITLE", "gallery.overview"),
            controller.FirstSelect == null ? string.Empty : NativeButtonTextReader.Read(controller.FirstSelect));
    }

    internal string ReadOverview(GalleryPanelController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        return NativeButtonTextReader.JoinSections(
            ReadGameText("GALLERY_TITLE", "gallery.overview"),
            NativeButtonTextReader.ReadGameTranslation("GALLERY_TEXT"),
            ReadActivePagePath(controller),
            _localization.Get("gallery.navigation_hint"),
            _localization.Get("gallery.submit_hint"),
            _localization.Get("gallery.card_keys_hint"),
            _localization.Get("gallery.history_keys_hint"),
            _localization.Get("gallery.story_scroll_hint"),
            _localization.Get("gallery.return_hint"));
    }

    internal string ReadActivePagePath(GalleryPanelController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        // Reads each active toggle that is on, in array order, and speaks a repeated label only
        // once. A null toggles array gives an empty path.
        var values = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var toggles = controller.toggles;
        if (toggles == null)
            return string.Empty;

        for (int index = 0; index < toggles.Length; index++)
        {
            var toggle = toggles[index];
            if (toggle?.gameObject != null && toggle.gameObject.activeInHierarchy && toggle.isOn)
                AddUnique(values, seen, NativeButtonTextReader.Read(toggle.gameObject));
        }

        return NativeButtonTextReader.JoinSections(values.ToArray());
    }

    internal string ReadSelection(Selectable selectable, GalleryPanelController controller)
    {
        if (selectable?.gameObject == null)
            return string.Empty;

        var gameObject = selectable.gameObject;
        // The order of checks matters. A more specific component wins over the generic Toggle
        // branch, so a card item that also carries a Toggle is read as a card.
        var plot = gameObject.GetComponent<PlotItemController>();
        if (plot != null)
            return ReadPlotTitle(plot);

        var history = gameObject.GetComponent<OverNodeController>();
        if (history != null)
            return ReadHistoryRow(history);

        var cg = gameObject.GetComponent<GalleryCGIconController>();
        if (cg != null)
            return ReadCgItem(cg);

        var card = gameObject.GetComponent<GalleryCardItemController>();
        if (card != null)
            return ReadCardItem(card);

        var input = gameObject.GetComponent<TMP_InputField>();
        if (input != null)
            return ReadSearchInput(input);

        // The search button is matched by instance ID against the first GalleryCardPanel found
        // under the controller, inactive children included.
        var cardPanel = FindComponent<GalleryCardPanel>(controller);
        if (cardPanel?.SearchBtn?.gameObject?.GetInstanceID() == gameObject.GetInstanceID())
            return ReadGameText("GALLERY_CARD_SEARCH_PLACEHOLDER", "gallery.search");

        var toggle = gameObject.GetComponent<Toggle>();
        if (toggle != null)
            return ReadToggle(toggle);

        var label = NativeButtonTextReader.Read(gameObject);
        if (label.Length == 0)
            label = _localization.Get("gallery.unreadable_control");
        // The generic fallback uses the control's own text or the unreadable text, plus a disabled
        // suffix when the control is not interactable.
        return selectable.IsInteractable() ? label : NativeButtonTextReader.JoinSections(label, _localization.Get("gallery.disabled_suffix"));
    }

    internal string ReadHistoryPage(OverRecordController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        var toggle = ReadVisibleToggle(controller.OverToggle);
        // The empty-history message is added only when Count is zero.
        return controller.Count == 0 ? NativeButtonTextReader.JoinSections(toggle, _localization.Get("gallery.history.empty")) : toggle;
    }

    internal string ReadCardResultCount(GalleryCardPanel controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        var count = controller.gallery_cards?.Count ?? 0;
        // A null list counts as 0 and gives the empty message; 4 results fill the gallery.results
        // template with 4.
        return count == 0 ? _localization.Get("gallery.results.empty") : Format("gallery.results", count);
    }

    internal string ReadCardDetail(GalleryCardInfo controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        // The heading is the first entry, so a Count of 1 at the check below means no visible
        // section was added. In that case the current card's data is read instead.
        var values = new List<string> { _localization.Get("gallery.card_detail.overview") };
        var seen = new HashSet<string>(StringComparer.Ordinal);
        AddUnique(values, seen, ReadVisible(controller.Name));
        AddUnique(values, seen, ReadVisible(controller.Title));
        AddUnique(values, seen, ReadVisible(controller.Content));
        AddUnique(values, seen, ReadContainer(controller.TagContainer));
        AddUnique(values, seen, ReadContainer(controller.AttributeContainer));
        if (values.Count == 1)
        {
            var card = controller.GalleryCardPanel?.current_card?.Card;
            if (card != null)
                AddUnique(values, seen, _cardReader.ReadCard(card));
        }
        return NativeButtonTextReader.JoinSections(values.ToArray());
    }

    internal string ReadPlotPrompt(GalleryCardInfo controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        var title = ReadVisible(controller.Current?.Title);
        // The prompt comes from the visible PlotMask, then the game's GALLERY_CARD_PLOT_MASK
        // translation, then the mod's confirm-required text.
        var prompt = controller.PlotMask?.activeInHierarchy == true ? NativeButtonTextReader.Read(controller.PlotMask) : string.Empty;
        if (prompt.Length == 0)
            prompt = NativeButtonTextReader.ReadGameTranslation("GALLERY_CARD_PLOT_MASK");
        if (prompt.Length == 0)
            prompt = _localization.Get("gallery.plot.confirm_required");
        return NativeButtonTextReader.JoinSections(title, prompt);
    }

    internal string ReadPlotContent(GalleryCardInfo controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        // Returns empty while the mask is shown or the content container is missing or inactive.
        if (controller.PlotMask?.activeInHierarchy == true
            || controller.PlotContentContainer?.gameObject == null
            || !controller.PlotContentContainer.gameObject.activeInHierarchy)
        {
            return string.Empty;
        }

        var content = NativeButtonTextReader.Read(controller.PlotContentContainer.gameObject);
        return content.Length > 0 ? content : _localization.Get("gallery.plot.unreadable");
    }

    internal string ReadBigCg(GalleryCGPanelController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        return NativeButtonTextReader.JoinSections(
            _localization.Get("gallery.big_cg"),
            ReadVisible(controller.CGTitle));
    }

    private string ReadToggle(Toggle toggle)
    {
        var label = NativeButtonTextReader.Read(toggle.gameObject);
        if (label.Length == 0)
            label = _localization.Get("gallery.unreadable_control");
        var state = toggle.isOn ? _localization.Get("gallery.state.selected") : string.Empty;
        var disabled = toggle.IsInteractable() ? string.Empty : _localization.Get("gallery.disabled_suffix");
        return NativeButtonTextReader.JoinSections(label, state, disabled);
    }

    private string ReadHistoryRow(OverNodeController controller)
    {
        return NativeButtonTextReader.JoinSections(
            ReadVisible(controller.SuccessTitle),
            ReadVisible(controller.DeadTitle),
            ReadVisible(controller.Title),
            ReadVisible(controller.Time),
            ReadVisible(controller.SubName));
    }

    private string ReadCgItem(GalleryCGIconController item)
    {
        // When the lock is shown, only the locked text is spoken and the title is not read.
        if (item.cgLock?.gameObject?.activeInHierarchy == true)
            return _localization.Get("gallery.cg.locked");
        var title = NativeButtonTextReader.Normalize(item.node?.title);
        if (title.Length == 0)
            title = _localization.Get("gallery.cg.unreadable");
        // The new marker is added only while cgNewView is active.
        var fresh = item.cgNewView?.activeInHierarchy == true ? _localization.Get("gallery.cg.new") : string.Empty;
        return NativeButtonTextReader.JoinSections(title, fresh);
    }

    private string ReadCardItem(GalleryCardItemController item)
    {
        // Returns the unavailable text when the item has no card data or its render is missing or
        // inactive.
        return item.Card == null || item.render?.gameObject?.activeInHierarchy != true
            ? _localization.Get("gallery.card.unavailable")
            : _cardReader.ReadCard(item.Card);
    }

    private string ReadSearchInput(TMP_InputField input)
    {
        var placeholder = ReadGameText("GALLERY_CARD_SEARCH_PLACEHOLDER", "gallery.search");
        var value = NativeButtonTextReader.Normalize(input.text);
        // An empty field reads as the placeholder alone; otherwise the gallery.search.value
        // template adds the typed value after it.
        return value.Length == 0 ? placeholder : NativeButtonTextReader.JoinSections(placeholder, Format("gallery.search.value", value));
    }

    private string ReadPlotTitle(PlotItemController item)
    {
        var title = ReadVisible(item.Title);
        return title.Length > 0 ? title : _localization.Get("gallery.plot.unreadable_title");
    }

    private string ReadGameText(string gameKey, string fallbackKey)
    {
        var text = NativeButtonTextReader.ReadGameTranslation(gameKey);
        // A translation that is empty or equal to its own key is treated as missing, and the mod's
        // fallback key is used instead.
        return text.Length > 0 && !string.Equals(text, gameKey, StringComparison.Ordinal)
            ? text
            : _localization.Get(fallbackKey);
    }

    private string Format(string key, params object[] values)
    {
        return string.Format(System.Globalization.CultureInfo.CurrentUICulture, _localization.Get(key), values);
    }

    private static string ReadVisibleToggle(UnityEngine.GameObject? root)
    {
        return root?.activeInHierarchy == true ? NativeButtonTextReader.Read(root) : string.Empty;
    }

    private static string ReadVisible(TMP_Text? text)
    {
        return text?.gameObject != null && text.enabled && text.gameObject.activeInHierarchy
            ? NativeButtonTextReader.Normalize(text.text)
            : string.Empty;
    }

    private static string ReadContainer(UnityEngine.RectTransform? root)
    {
        return root?.gameObject?.activeInHierarchy == true ? NativeButtonTextReader.Read(root.gameObject) : string.Empty;
    }

    private static T? FindComponent<T>(GalleryPanelController controller) where T : UnityEngine.Component
    {
        // Includes inactive children and returns the first match in hierarchy order, or null if
        // there is none.
        var components = controller.gameObject?.GetComponentsInChildren<T>(true);
        return components != null && components.Length > 0 ? components[0] : null;
    }

    private static void AddUnique(List<string> values, HashSet<string> seen, string value)
    {
        // HashSet.Add returns false for a value already seen under ordinal comparison, so only the
        // first occurrence is kept, in insertion order.
        if (value.Length > 0 && seen.Add(value))
            values.Add(value);
    }
}
