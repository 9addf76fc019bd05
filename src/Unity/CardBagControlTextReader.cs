/*
 * Builds spoken text for the card bag panel: an overview that names the active category and its
 * card count, and a description for each focused element, chosen by its focus kind. Read sends
 * each kind to its own helper and then appends a disabled suffix when the control is not
 * interactable. Category titles come from the owner's visible title, with a numbered label as
 * fallback. Filter entries are classified by finding which bag the global auto-classify table
 * assigns the filter's toggle name to, and comparing that bag with the active one.
 */
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Unity;

internal sealed class CardBagControlTextReader(LocalizationCatalog localization)
{
    /// <summary>
    /// Throws at construction when no catalog is given, so every later Get call can rely on having
    /// one.
    /// </summary>
    private readonly LocalizationCatalog _localization = localization ?? throw new ArgumentNullException(nameof(localization));
    /// <summary>
    /// Card reader used for Card focus targets, built from the same catalog.
    /// </summary>
    private readonly DesktopControlTextReader _cardReader = new(localization);

    /// <summary>
    /// Combines a fixed heading with the active category's title and card count. The one index from
    /// navigation drives both the title fallback and the count lookup.
    /// </summary>
    internal string ReadOverview(
        HandBagPanelController controller,
        CardBagNavigationModule navigation)
    {
        ArgumentNullException.ThrowIfNull(controller);
        ArgumentNullException.ThrowIfNull(navigation);

        int activeIndex = navigation.GetActiveCategoryIndex();
        string categoryTitle = ReadCategoryTitle(
            navigation.GetActiveCategoryOwner(),
            activeIndex);

        return NativeButtonTextReader.JoinSections(
            _localization.Get("card_bag.overview"),
            Format(
                "card_bag.overview_category",
                categoryTitle,
                navigation.GetCardCount(activeIndex)));
    }

    internal string Read(CardBagFocusTarget target)
    {
        ArgumentNullException.ThrowIfNull(target);

        // A Card target whose Card is null falls through to the unreadable-control text, as does
        // any kind not listed here.
        string text = target.Kind switch
        {
            CardBagFocusKind.Card when target.Card is not null =>
                _cardReader.ReadCard(target.Card),
            CardBagFocusKind.Category =>
                ReadCategory(target),
            CardBagFocusKind.FilterButton =>
                ReadFilterButton(target),
            CardBagFocusKind.Filter =>
                ReadFilter(target),
            CardBagFocusKind.CardRegion =>
                Format(
                    "card_bag.cards_region",
                    ReadCategoryTitle(target.Owner, target.Index)),
            CardBagFocusKind.Tool =>
                ReadTool(target),
            _ =>
                _localization.Get("card_bag.unreadable_control")
        };

        // The disabled suffix is appended after whatever text the kind produced, including the
        // unreadable fallback.
        return target.Control.IsInteractable()
            ? text
            : NativeButtonTextReader.JoinSections(
                text,
                _localization.Get("desktop.disabled_suffix"));
    }

    private string ReadCategory(CardBagFocusTarget target)
    {
        string title = ReadCategoryTitle(target.Owner, target.Index);
        // Only an explicit true isOn counts as selected, so a missing toggle reads as not
        // selected.
        string selection = target.Toggle?.isOn == true
            ? _localization.Get("card_bag.selected")
            : _localization.Get("card_bag.not_selected");

        return NativeButtonTextReader.JoinSections(title, selection);
    }

    private string ReadFilterButton(CardBagFocusTarget target)
    {
        string title = ReadCategoryTitle(target.Owner, target.Index);
        // The expanded state comes from whether the owner's dropdown object is active in the
        // hierarchy. A missing owner or dropdown reads as collapsed.
        string state = target.Owner?.Dropdown?.activeInHierarchy == true
            ? _localization.Get("card_bag.filter_expanded")
            : _localization.Get("card_bag.filter_collapsed");

        return Format("card_bag.filter_button", title, state);
    }

    private string ReadFilter(CardBagFocusTarget target)
    {
        // Visible label of the filter control, replaced by a localized placeholder when it is
        // empty.
        string tagLabel = NativeButtonTextReader.Read(target.Control.gameObject);
        if (tagLabel.Length == 0)
        {
            tagLabel = _localization.Get("card_bag.unreadable_filter");
        }
        BagButtonController? activeBag = target.Owner;
        // The toggle's name is the key searched for in the assignment table. A missing toggle
        // gives an empty key, which FindAssignedBag answers with -1.
        int assignedBag = FindAssignedBag(
            target.Toggle?.name ?? string.Empty,
            activeBag?.handBagPanel);
        string classification;
        // Three outcomes: assigned to the active bag, assigned to another bag, or unassigned (-1).
        // When there is no active bag, its bagIndex is null and never equals an int, so the later
        // branches decide.
        if (assignedBag == activeBag?.bagIndex)
        {
            classification =
                Format("card_bag.classification.current",
                    ReadCategoryTitle(activeBag, assignedBag));
        }
        else if (assignedBag >= 0)
        {
            // Example: a filter assigned to bag 2 while bag 0 is active reads the title of bag 2
            // and then the title of bag 0. If bag 2 has no controller, its title falls back to the
            // numbered label 3.
            classification = Format(
                "card_bag.classification.other",
                ReadCategoryTitle(GetOwner(activeBag?.handBagPanel, assignedBag), assignedBag),
                ReadCategoryTitle(activeBag, activeBag?.bagIndex ?? 0));
        }
        else
        {
            classification = Format(
                "card_bag.classification.unassigned",
                ReadCategoryTitle(activeBag, activeBag?.bagIndex ?? 0));
        }

        return NativeButtonTextReader.JoinSections(tagLabel, classification);
    }

    private string ReadTool(CardBagFocusTarget target)
    {
        // Tool labels come straight from the target's key. Only the auto-classify tool gets an on
        // or off state appended.
        string text = _localization.Get(target.LocalizationKey);
        if (target.LocalizationKey != "card_bag.tool.auto_classify")
        {
            return text;
        }

        // Without the global game object the auto-classify state is unknown, so only the label is
        // read.
        Global? global = GameApplication.global;
        return global is null
            ? text
            : NativeButtonTextReader.JoinSections(
                text,
                _localization.Get(global.isAutoClassify
                    ? "card_bag.auto_classify.enabled"
                    : "card_bag.auto_classify.disabled"));
    }

    /// <summary>
    /// Example: an owner with a blank title at index 0 reads as the card_bag.category pattern
    /// filled with 1, so the spoken numbering starts at one.
    /// </summary>
    internal string ReadCategoryTitle(BagButtonController? owner, int index)
    {
        string title = NativeButtonTextReader.Normalize(owner?.Title?.text);
        return title.Length > 0
            ? title
            : Format("card_bag.category", index + 1);
    }

    /// <summary>
    /// Returns the lowest bag index whose assigned tag set contains type, checking only indexes
    /// that exist in the panel's bag list. Returns -1 for an empty type, a missing global table, a
    /// missing panel or no match.
    /// </summary>
    private static int FindAssignedBag(
        string type,
        HandBagPanelController? controller)
    {
        var assignments =
            GameApplication.global?.autoClassifyBagTags;
        var bags = controller?.bagButtonControllers;
        if (type.Length == 0 || assignments is null || bags is null)
        {
            return -1;
        }

        for (int index = 0; index < bags.Count; index++)
        {
            // ContainsKey is checked first, so bag indexes with no entry are skipped rather than
            // looked up.
            if (assignments.ContainsKey(index)
                && assignments[index]?.Contains(type) == true)
            {
                return index;
            }
        }

        return -1;
    }

    /// <summary>
    /// Bounds-checked lookup: a null panel, null list or out-of-range index yields null, which
    /// ReadCategoryTitle turns into the numbered label.
    /// </summary>
    private static BagButtonController? GetOwner(
        HandBagPanelController? controller,
        int index)
    {
        var bags = controller?.bagButtonControllers;
        return bags is not null && index >= 0 && index < bags.Count
            ? bags[index]
            : null;
    }

    /// <summary>
    /// Fills a localized pattern using the current UI culture, so numbers such as card counts are
    /// formatted for the player's language.
    /// </summary>
    private string Format(string key, params object[] values) =>
        string.Format(
            System.Globalization.CultureInfo.CurrentUICulture,
            _localization.Get(key),
            values);
}
