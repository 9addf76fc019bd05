/*
 * Builds the spoken text for the save-archive screen, its name-input dialog and its confirmation
 * dialog from the live TextMeshPro and button controls. Visible text is read through
 * NativeButtonTextReader and combined with JoinSections, and localized fallback strings fill in
 * when a control shows no text. Hidden or disabled text components contribute an empty string.
 * WithState appends a localized disabled suffix to any selectable that is not interactable.
 * Description text has its column gaps replaced with a localized field separator before
 * normalization.
 */
using System.Text.RegularExpressions;
using SultansGameAccessibility.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SultansGameAccessibility.Unity;

internal sealed class UserArchiveTextReader
{
    /// <summary>
    /// Matches one run of column spacing made of tabs, two or more spaces, Unicode space
    /// characters, or a TextMeshPro space tag with surrounding horizontal whitespace, but never
    /// line breaks. For example, "Day 3    Gold" becomes "Day 3", then the separator, then "Gold",
    /// in a single replacement.
    /// </summary>
    private static readonly Regex ArchiveColumnGap = new(
        @"(?:\t+| {2,}|[\u00A0\u1680\u2000-\u200A\u202F\u205F\u3000]+|[^\S\r\n]*<\s*space(?:\s*=\s*[^>]*)?>[^\S\r\n]*)+",
        RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>
    /// Keys into the localization catalog. The strings returned by Get are what gets spoken.
    /// </summary>
    private const string OverviewKey = "user_archive.overview";
    private const string UnreadableKey = "user_archive.unreadable_control";
    private const string DisabledKey = "user_archive.disabled_suffix";
    private const string DeleteKey = "user_archive.delete_control";
    private const string ConfirmationKey = "user_archive.confirmation";
    private const string NameInputKey = "user_archive.name_input";
    private const string EmptyNameKey = "user_archive.empty_name";
    private const string ConfirmControlKey = "user_archive.confirm_control";
    private const string CancelControlKey = "user_archive.cancel_control";
    private const string ModifyNameControlKey = "user_archive.modify_name_control";
    private const string EditingKey = "user_archive.editing";
    private const string FieldSeparatorKey = "user_archive.field_separator";

    private readonly LocalizationCatalog _localization;

    internal UserArchiveTextReader(LocalizationCatalog localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
    }

    internal string ReadOverview(UserArchiveController controller)
    {
        // Falls back to the localized overview text when the joined title and description are
        // empty.
        var text = NativeButtonTextReader.JoinSections(ReadText(controller.Title), ReadText(controller.Desc));
        return text.Length > 0 ? text : _localization.Get(OverviewKey);
    }

    internal string ReadItem(UserArchiveItemController item)
    {
        // Picks the source by which child is active. A filled slot reads its number, name and
        // description, an empty slot reads its placeholder content, and otherwise the whole item
        // object is read.
        var text = item.Content?.activeInHierarchy == true
            ? NativeButtonTextReader.JoinSections(ReadText(item.TextNo), ReadText(item.TextName), ReadDescription(item.TextDesc))
            : item.EmptyContent?.activeInHierarchy == true
                ? NativeButtonTextReader.Read(item.EmptyContent)
                : NativeButtonTextReader.Read(item.gameObject);
        return WithState(text, item);
    }

    internal string ReadArchiveButton(Button button, UserArchiveItemController owner)
    {
        var text = NativeButtonTextReader.Read(button.gameObject);
        // A textless button is named by its identity. The owner's delete button gets the delete
        // label, and a button whose persistent onClick calls OnModifyName on the owner gets the
        // modify-name label. Any other textless button falls through to the unreadable label in
        // WithState.
        if (text.Length == 0 && owner?.DeleteButton != null
                             && owner.DeleteButton.GetInstanceID() == button.GetInstanceID())
            text = _localization.Get(DeleteKey);
        else if (text.Length == 0 && owner != null && HasPersistentHandler(button, owner, "OnModifyName"))
            text = _localization.Get(ModifyNameControlKey);
        return WithState(text, button);
    }

    internal string ReadConfirmationPrompt(ConfirmController controller)
    {
        return NativeButtonTextReader.JoinSections(_localization.Get(ConfirmationKey), ReadText(controller.Content));
    }

    internal string ReadConfirmationOverview(ConfirmController controller)
    {
        return NativeButtonTextReader.JoinSections(ReadConfirmationPrompt(controller),
            ReadText(controller.ConfirmText), ReadText(controller.CancelText));
    }

    internal string ReadNameInputOverview(UserArchiveNameInputController controller)
    {
        return NativeButtonTextReader.JoinSections(_localization.Get(NameInputKey), ReadNameValue(controller.Input),
            ReadNameInputButton(controller, controller.Confirm), ReadNameInputButton(controller, controller.Cancel));
    }

    internal string ReadNameField(TMP_InputField input)
    {
        return NativeButtonTextReader.JoinSections(_localization.Get(NameInputKey), WithState(ReadNameValue(input), input));
    }

    internal string ReadButton(Button button) => WithState(NativeButtonTextReader.Read(button.gameObject), button);

    internal string ReadNameInputButton(UserArchiveNameInputController controller, Button button)
    {
        var text = NativeButtonTextReader.Read(button.gameObject);
        // Uses the same identity fallback as ReadArchiveButton, matching against the dialog's
        // Confirm and Cancel buttons.
        if (text.Length == 0 && controller.Confirm != null && controller.Confirm.GetInstanceID() == button.GetInstanceID())
            text = _localization.Get(ConfirmControlKey);
        else if (text.Length == 0 && controller.Cancel != null && controller.Cancel.GetInstanceID() == button.GetInstanceID())
            text = _localization.Get(CancelControlKey);
        return WithState(text, button);
    }

    internal string ReadEditingState() => _localization.Get(EditingKey);

    private string ReadNameValue(TMP_InputField input)
    {
        // Prefers the typed text, then the placeholder's text, then a localized empty-name label.
        var text = NativeButtonTextReader.Normalize(input?.text);
        if (text.Length > 0)
            return text;
        text = NativeButtonTextReader.Read(input?.placeholder?.gameObject);
        return text.Length > 0 ? text : _localization.Get(EmptyNameKey);
    }

    private string ReadDescription(TMP_Text text)
    {
        if (text?.gameObject == null || !text.enabled || !text.gameObject.activeInHierarchy) return string.Empty;
        // Uses the same visibility test as ReadText. Column gaps are swapped for the separator
        // first, and the result is normalized afterwards.
        return NativeButtonTextReader.Normalize(ArchiveColumnGap.Replace(text.text, _localization.Get(FieldSeparatorKey)));
    }

    private static bool HasPersistentHandler(Button button, UserArchiveItemController owner, string methodName)
    {
        var clicked = button.onClick;
        // Inspects only the persistent listeners stored on the button, not listeners added at
        // runtime. A null onClick gives a count of zero.
        var count = clicked?.GetPersistentEventCount() ?? 0;
        for (var index = 0; index < count; index++)
        {
            var target = clicked!.GetPersistentTarget(index);
            // Matches on the target's instance ID and the exact method name, ignoring any
            // arguments.
            if (target != null && target.GetInstanceID() == owner.GetInstanceID() &&
                string.Equals(clicked.GetPersistentMethodName(index), methodName, StringComparison.Ordinal))
                return true;
        }

        return false;
    }

    private string WithState(string text, Selectable selectable)
    {
        // Empty text becomes the unreadable label, so a control is never announced as silence. For
        // example, a non-interactable button showing "Delete" reads as "Delete" joined with the
        // disabled suffix.
        var content = text.Length > 0 ? text : _localization.Get(UnreadableKey);
        return selectable.IsInteractable()
            ? content
            : NativeButtonTextReader.JoinSections(content, _localization.Get(DisabledKey));
    }

    private static string ReadText(TMP_Text text)
    {
        // Null, disabled or hierarchy-inactive text yields an empty string, which the callers
        // above treat as missing text.
        return text?.gameObject == null || !text.enabled || !text.gameObject.activeInHierarchy
            ? string.Empty
            : NativeButtonTextReader.Normalize(text.text);
    }
}
