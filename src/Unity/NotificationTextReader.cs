/*
 * Builds spoken text for notification entries and their close button, falling back to catalog
 * messages when nothing readable is shown. A disabled suffix is added when an item, for which the
 * caller asks, or the close button is not interactable.
 */
using SultansGameAccessibility.Localization;
using UnityEngine.UI;

namespace SultansGameAccessibility.Unity;

public sealed class NotificationTextReader
{
    private const string OverviewKey = "notification.overview";
    private const string UnreadableKey = "notification.unreadable";
    private const string CloseKey = "notification.close";
    private const string DisabledKey = "notification.disabled_suffix";
    private readonly LocalizationCatalog _localization;

    public NotificationTextReader(LocalizationCatalog localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
    }

    public string ReadOverview() => _localization.Get(OverviewKey);

    public string ReadItem(NoteItemController item, bool includeState)
    {
        ArgumentNullException.ThrowIfNull(item);

        // The entry's own text field is tried first; the whole entry subtree is read only when
        // that field is missing or blank.
        var text = NativeButtonTextReader.Normalize(item.Text?.text);
        if (text.Length == 0 && item.gameObject != null)
        {
            text = NativeButtonTextReader.Read(item.gameObject);
        }

        if (text.Length == 0)
        {
            text = _localization.Get(UnreadableKey);
        }

        // The disabled suffix is added only when the caller passes includeState and the entry is
        // not interactable.
        return includeState && !item.IsInteractable()
            ? NativeButtonTextReader.JoinSections(text, _localization.Get(DisabledKey))
            : text;
    }

    public string ReadClose(Button button)
    {
        ArgumentNullException.ThrowIfNull(button);

        // A button without a readable label is announced with the catalog's close label.
        var label = button.gameObject == null
            ? string.Empty
            : NativeButtonTextReader.Read(button.gameObject);
        if (label.Length == 0)
        {
            label = _localization.Get(CloseKey);
        }

        return button.IsInteractable()
            ? label
            : NativeButtonTextReader.JoinSections(label, _localization.Get(DisabledKey));
    }
}
