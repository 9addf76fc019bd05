/*
 * Describes a confirmation dialog: an overview with a heading, the dialog's visible message and
 * both option labels, and a selection text for the focused button. Option labels come from the
 * dialog's visible confirm and cancel text, with localized defaults when that text is hidden or
 * empty.
 */
using SultansGameAccessibility.Localization;

namespace SultansGameAccessibility.Unity;

internal sealed class ConfirmDialogTextReader(LocalizationCatalog localization)
{
    private const string OverviewKey = "confirm_dialog.overview";
    private const string UnreadableContentKey = "confirm_dialog.unreadable_content";
    private const string OptionsKey = "confirm_dialog.options";
    private const string ConfirmControlKey = "confirm_dialog.confirm_control";
    private const string CancelControlKey = "confirm_dialog.cancel_control";
    private const string CurrentSelectionKey = "confirm_dialog.current_selection";
    private const string DisabledSuffixKey = "confirm_dialog.disabled_suffix";

    private readonly LocalizationCatalog _localization = localization
        ?? throw new ArgumentNullException(nameof(localization));

    internal string ReadOverview(ConfirmController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        // Hidden or blank content is replaced by a localized placeholder, so the overview always
        // has a message part.
        string content = ReadVisibleText(controller.Content);
        if (content.Length == 0)
        {
            content = _localization.Get(UnreadableContentKey);
        }

        return NativeButtonTextReader.JoinSections(
            _localization.Get(OverviewKey),
            content,
            Format(
                OptionsKey,
                ReadRoleLabel(controller, confirm: true),
                ReadRoleLabel(controller, confirm: false)));
    }

    /// <summary>
    /// The confirm flag, not the button, decides which label is read. The button is used only for
    /// the disabled check.
    /// </summary>
    internal string ReadSelection(
        ConfirmController controller,
        UnityEngine.UI.Button button,
        bool confirm)
    {
        ArgumentNullException.ThrowIfNull(controller);
        ArgumentNullException.ThrowIfNull(button);

        string text = Format(
            CurrentSelectionKey,
            ReadRoleLabel(controller, confirm));
        return button.IsInteractable()
            ? text
            : NativeButtonTextReader.JoinSections(
                text,
                _localization.Get(DisabledSuffixKey));
    }

    private string ReadRoleLabel(ConfirmController controller, bool confirm)
    {
        string label = ReadVisibleText(confirm
            ? controller.ConfirmText
            : controller.CancelText);
        return label.Length > 0
            ? label
            : _localization.Get(confirm ? ConfirmControlKey : CancelControlKey);
    }

    /// <summary>
    /// Fills a localized pattern using the current UI culture.
    /// </summary>
    private string Format(string key, params object[] values) =>
        string.Format(
            System.Globalization.CultureInfo.CurrentUICulture,
            _localization.Get(key),
            values);

    /// <summary>
    /// Missing, disabled or inactive text components read as empty, which triggers the fallbacks
    /// above.
    /// </summary>
    private static string ReadVisibleText(TMPro.TMP_Text? text) =>
        text?.gameObject is null
        || !text.enabled
        || !text.gameObject.activeInHierarchy
            ? string.Empty
            : NativeButtonTextReader.Normalize(text.text);
}
