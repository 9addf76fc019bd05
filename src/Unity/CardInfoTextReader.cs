/*
 * Turns an open card detail panel into an ordered list of spoken items, plus an overview that puts
 * a heading in front of them. ReadItems first collects the visible name, title, rarity and content
 * text without duplicates, and falls back to the full card description when none of these is
 * visible. It then appends headed sections for states, tags, attributes, equipment and equipment
 * slots, skipping each section that is empty. Each section reader walks the active child
 * components of its container; when nothing readable is found, it falls back to all visible text
 * under that container. If nothing at all is found, a single unreadable message is returned, so
 * the list is never empty.
 */
using SultansGameAccessibility.Localization;
using UnityEngine;

namespace SultansGameAccessibility.Unity;

internal sealed class CardInfoTextReader(LocalizationCatalog localization)
{
    private readonly LocalizationCatalog _localization = localization ?? throw new ArgumentNullException(nameof(localization));
    private readonly DesktopControlTextReader _cardReader = new(localization);

    internal List<string> ReadItems(CardInfoNewController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        var items = new List<string>();
        // Ordinal de-duplication only covers the four header texts. Section entries are added
        // without this check, so repeats across sections are kept.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        AddUnique(items, seen, ReadVisibleText(controller.Name));
        AddUnique(items, seen, ReadVisibleText(controller.Title));
        AddUnique(items, seen, ReadVisibleText(controller.RareText));
        AddUnique(items, seen, ReadVisibleText(controller.Content));
        // The card description is used only when none of the four header texts was visible.
        if (items.Count == 0 && controller.Card is not null)
        {
            AddUnique(items, seen, _cardReader.ReadCard(controller.Card));
        }
        AddSection(items, "card_info.section.states", ReadStates(controller.StateTagContainer));
        AddSection(items, "card_info.section.tags", ReadTags(controller.TagContainer));
        AddSection(items, "card_info.section.attributes", ReadAttributes(controller.AttributeContainer));
        AddSection(items, "card_info.section.equipment", ReadEquipment(controller.EquipContainer));
        AddSection(items, "card_info.section.equip_slots", ReadEquipSlots(controller.EquipSlotContainer));
        // Ensures the returned list always has at least one item.
        if (items.Count == 0)
        {
            items.Add(_localization.Get("card_info.unreadable"));
        }

        return items;
    }

    /// <summary>
    /// Example: items [A, B] give sections [heading, A, B]; an empty list gives only the heading.
    /// </summary>
    internal string ReadOverview(IReadOnlyList<string> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        var sections = new string[items.Count + 1];
        sections[0] = _localization.Get("card_info.overview");
        for (int index = 0; index < items.Count; index++)
        {
            sections[index + 1] = items[index];
        }
        return NativeButtonTextReader.JoinSections(sections);
    }

    private string Format(string key, params object[] values) =>
        string.Format(System.Globalization.CultureInfo.CurrentUICulture, _localization.Get(key), values);

    private List<string> ReadStates(RectTransform? root)
    {
        var values = new List<string>();
        // Passing false skips inactive children, so hidden state tags are not read.
        var states = root?.GetComponentsInChildren<CardStateTagController>(false);
        if (states is not null)
        {
            for (int index = 0; index < states.Length; index++)
            {
                Add(values, ReadTagTips(states[index]?.TagNode));
            }
        }
        AddVisibleFallback(values, root);
        return values;
    }

    private List<string> ReadTags(RectTransform? root)
    {
        var values = new List<string>();
        var tags = root?.GetComponentsInChildren<CardTagNewController>(false);
        if (tags is not null)
        {
            for (int index = 0; index < tags.Length; index++)
            {
                var tag = tags[index];
                if (tag is null)
                {
                    continue;
                }
                string tips = ReadTagTips(tag.TagNode);
                // The tag label is the tooltip text before its first colon. When the tooltip has
                // no such label, the visible title is used with its trailing number removed.
                string label = ReadLeadingLabel(tips);
                if (label.Length == 0)
                {
                    label = RemoveTrailingValue(ReadVisibleText(tag.TitleText), tag.Value);
                }
                // Reads the label and value through the tag pattern, then the tooltip with its
                // leading label and colon stripped so the label is not spoken twice.
                Add(values, NativeButtonTextReader.JoinSections(
                    Format("card_info.tag.value", label, tag.Value),
                    RemoveLabelPrefix(tips, label)));
            }
        }
        AddVisibleFallback(values, root);
        return values;
    }

    private List<string> ReadAttributes(RectTransform? root)
    {
        var values = new List<string>();
        var attributes = root?.GetComponentsInChildren<CardAttributeController>(false);
        if (attributes is not null)
        {
            for (int index = 0; index < attributes.Length; index++)
            {
                var attribute = attributes[index];
                if (attribute is null)
                {
                    continue;
                }
                // The attribute tooltip is preferred; the visible attribute text is used only when
                // the tooltip is empty.
                string text = ReadTagTips(attribute.TagNode);
                if (text.Length == 0)
                {
                    text = ReadVisibleText(attribute.Text);
                }
                Add(values, text);
            }
        }
        AddVisibleFallback(values, root);
        return values;
    }

    private List<string> ReadEquipment(RectTransform? root)
    {
        var values = new List<string>();
        var cards = root?.GetComponentsInChildren<CardController>(false);
        if (cards is not null)
        {
            for (int index = 0; index < cards.Length; index++)
            {
                var card = cards[index];
                // Only card controllers whose object is active in the hierarchy and whose
                // component is enabled are read.
                if (card?.gameObject?.activeInHierarchy == true && card.enabled)
                {
                    Add(values, _cardReader.ReadCard(card));
                }
            }
        }
        AddVisibleFallback(values, root);
        return values;
    }

    private List<string> ReadEquipSlots(RectTransform? root)
    {
        var values = new List<string>();
        var slots = root?.GetComponentsInChildren<CardEquipSlotController>(false);
        if (slots is not null)
        {
            for (int index = 0; index < slots.Length; index++)
            {
                var slot = slots[index];
                if (slot is not null)
                {
                    // Each slot reads as its tooltip name followed by a localized equipped or
                    // empty state.
                    Add(values, NativeButtonTextReader.JoinSections(
                        NativeButtonTextReader.Normalize(slot.TipsHolder?.GetTipText()),
                        _localization.Get(slot.Equiped
                            ? "card_info.equip_slot.equipped"
                            : "card_info.equip_slot.empty")));
                }
            }
        }
        AddVisibleFallback(values, root);
        return values;
    }

    /// <summary>
    /// Adds a localized heading followed by each value. Nothing, not even the heading, is added for
    /// an empty section.
    /// </summary>
    private void AddSection(
        ICollection<string> items,
        string localizationKey,
        IReadOnlyCollection<string> values)
    {
        if (values.Count == 0)
        {
            return;
        }

        items.Add(_localization.Get(localizationKey));
        foreach (string value in values)
        {
            items.Add(value);
        }
    }

    /// <summary>
    /// Applies only when a section reader found nothing. In that case, all visible text under the
    /// container is read as one entry.
    /// </summary>
    private static void AddVisibleFallback(ICollection<string> values, RectTransform? root)
    {
        if (values.Count == 0 && root?.gameObject is not null)
        {
            Add(values, NativeButtonTextReader.Read(root.gameObject));
        }
    }

    private static string ReadTagTips(TagNode? node) =>
        node is null ? string.Empty : NativeButtonTextReader.Normalize(node.GetTips());

    /// <summary>
    /// Takes the earlier of an ASCII colon and a full-width colon and returns the trimmed text
    /// before it. Example: 'Power：3' gives 'Power'. A separator at position 0, or no separator,
    /// gives an empty label.
    /// </summary>
    private static string ReadLeadingLabel(string value)
    {
        int separator = value.IndexOf(':');
        int fullWidth = value.IndexOf('：');
        if (separator < 0 || fullWidth >= 0 && fullWidth < separator)
        {
            separator = fullWidth;
        }
        return separator <= 0 ? string.Empty : value[..separator].Trim();
    }

    /// <summary>
    /// Strips whitespace and colons, removes the value's invariant-culture digits if the label ends
    /// with them, then strips colons again. Example: 'Power: 3' with value 3 becomes 'Power:' and
    /// then 'Power'.
    /// </summary>
    private static string RemoveTrailingValue(string label, int value)
    {
        string result = label.Trim().TrimEnd(':', '：').TrimEnd();
        string number = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        if (result.EndsWith(number, StringComparison.Ordinal))
        {
            result = result[..^number.Length].TrimEnd();
        }
        return result.TrimEnd(':', '：').TrimEnd();
    }

    /// <summary>
    /// Removes the label and one following colon of either kind. Example: 'Power: grows daily' with
    /// label 'Power' gives 'grows daily'. Text that does not start with the label is returned
    /// unchanged.
    /// </summary>
    private static string RemoveLabelPrefix(string value, string label)
    {
        if (label.Length == 0 || !value.StartsWith(label, StringComparison.Ordinal))
        {
            return value;
        }
        string result = value[label.Length..].TrimStart();
        if (result.StartsWith(':') || result.StartsWith('：'))
        {
            result = result[1..].TrimStart();
        }
        return result;
    }

    /// <summary>
    /// Missing, disabled or inactive text components read as empty, so callers treat them as
    /// absent.
    /// </summary>
    private static string ReadVisibleText(TMPro.TMP_Text? text)
    {
        if (text is null || !text.enabled
            || text.gameObject is null || !text.gameObject.activeInHierarchy)
        {
            return string.Empty;
        }
        return NativeButtonTextReader.Normalize(text.text);
    }

    /// <summary>
    /// Empty strings are never added, and a value is added only the first time it is seen.
    /// </summary>
    private static void AddUnique(ICollection<string> values, ISet<string> seen, string value)
    {
        if (value.Length > 0 && seen.Add(value))
        {
            values.Add(value);
        }
    }

    private static void Add(ICollection<string> values, string value)
    {
        if (value.Length > 0)
        {
            values.Add(value);
        }
    }
}
