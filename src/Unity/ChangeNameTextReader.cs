/*
 * Builds spoken text for the rename prompt: an overview of the title and current name, help text
 * with the input hint and buttons, and descriptions of the input and each button. The title and
 * placeholder fall back to the game's own translations for the prompt keys, while the other
 * phrases come from the mod catalog. Buttons are recognised as confirm or cancel by comparing
 * instance IDs with the controller's buttons. The confirm button also reads the current name, and
 * any non-interactable button gets a disabled suffix.
 */
using SultansGameAccessibility.Localization;

namespace SultansGameAccessibility.Unity;

internal sealed class ChangeNameTextReader(LocalizationCatalog localization)
{
    /// <summary>
    /// Keys looked up in the game's own translations rather than the mod catalog.
    /// </summary>
    private const string TitleKey = "PROMPT_CHANGE_NAME_TITLE";
    private const string PlaceholderKey = "PROMPT_CHANGE_NAME_INPUT_PLACEHOLDER";
    /// <summary>
    /// Keys resolved through the mod's localization catalog.
    /// </summary>
    private const string CurrentNameKey = "change_name.current_name";
    private const string ConfirmControlKey = "change_name.confirm_control";
    private const string CancelControlKey = "change_name.cancel_control";
    private const string InputHintKey = "change_name.input_hint";
    private const string ConfirmHintKey = "change_name.confirm_hint";
    private const string HelpHintKey = "change_name.help_hint";
    private const string DisabledKey = "change_name.disabled_suffix";

    private readonly LocalizationCatalog _localization = localization
        ?? throw new ArgumentNullException(nameof(localization));

    internal string ReadOverview(PromptChangeNameController controller) =>
        NativeButtonTextReader.JoinSections(ReadTitle(controller), ReadNameField(controller));

    /// <summary>
    /// The cancel button is described only while its object is active. The confirm button is always
    /// passed, and a null one reads as empty.
    /// </summary>
    internal string ReadHelp(PromptChangeNameController controller) =>
        NativeButtonTextReader.JoinSections(
            ReadOverview(controller),
            _localization.Get(InputHintKey),
            ReadHelpButton(controller, controller.Confirm),
            IsActive(controller.Cancel?.gameObject)
                ? ReadHelpButton(controller, controller.Cancel)
                : string.Empty,
            _localization.Get(HelpHintKey));

    internal string ReadNameField(PromptChangeNameController controller)
    {
        // An empty input reads as the game's placeholder text, and any visible illegal-name tip is
        // appended after the name.
        string name = NativeButtonTextReader.Normalize(controller.Input?.text);
        if (name.Length == 0) name = NativeButtonTextReader.ReadGameTranslation(PlaceholderKey);

        return NativeButtonTextReader.JoinSections(
            Format(CurrentNameKey, name),
            ReadVisibleText(controller.IllegalTips));
    }

    internal string ReadButton(
        PromptChangeNameController controller,
        UnityEngine.UI.Button? button)
    {
        if (button is null)
        {
            return string.Empty;
        }

        string label = ReadControlLabel(controller, button);
        // Buttons are matched by instance ID, so a null Confirm never matches.
        bool confirm = controller.Confirm?.GetInstanceID() == button.GetInstanceID();
        if (confirm)
        {
            label = NativeButtonTextReader.JoinSections(label, ReadNameField(controller));
        }

        return WithState(label, button);
    }

    internal string ReadInput(PromptChangeNameController controller) =>
        ReadNameField(controller);

    /// <summary>
    /// Works like ReadButton, except the confirm button gets the confirm hint instead of the
    /// current name.
    /// </summary>
    private string ReadHelpButton(
        PromptChangeNameController controller,
        UnityEngine.UI.Button? button)
    {
        if (button is null)
        {
            return string.Empty;
        }

        string label = ReadControlLabel(controller, button);
        if (controller.Confirm?.GetInstanceID() == button.GetInstanceID())
        {
            label = NativeButtonTextReader.JoinSections(label, _localization.Get(ConfirmHintKey));
        }

        return WithState(label, button);
    }

    private string ReadControlLabel(
        PromptChangeNameController controller,
        UnityEngine.UI.Button button)
    {
        // Visible button text takes priority. The role-specific fallback applies only when the
        // button has no readable label, and an unrecognised button with no label stays empty.
        string label = NativeButtonTextReader.Read(button.gameObject);
        if (label.Length == 0 && controller.Confirm?.GetInstanceID() == button.GetInstanceID())
        {
            return _localization.Get(ConfirmControlKey);
        }
        if (label.Length == 0 && controller.Cancel?.GetInstanceID() == button.GetInstanceID())
        {
            return _localization.Get(CancelControlKey);
        }

        return label;
    }

    /// <summary>
    /// Appends the disabled suffix when the button cannot be interacted with.
    /// </summary>
    private string WithState(string text, UnityEngine.UI.Selectable selectable) =>
        selectable.IsInteractable()
            ? text
            : NativeButtonTextReader.JoinSections(text, _localization.Get(DisabledKey));

    private static string ReadTitle(PromptChangeNameController controller)
    {
        string title = ReadVisibleText(controller.Prompt);
        return title.Length > 0
            ? title
            : NativeButtonTextReader.ReadGameTranslation(TitleKey);
    }

    private string Format(string key, params object[] values) =>
        string.Format(
            System.Globalization.CultureInfo.CurrentUICulture,
            _localization.Get(key),
            values);

    /// <summary>
    /// Missing, disabled or inactive text components read as empty, which triggers the title
    /// fallback.
    /// </summary>
    private static string ReadVisibleText(TMPro.TMP_Text? text) =>
        text?.gameObject is null
        || !text.enabled
        || !text.gameObject.activeInHierarchy
            ? string.Empty
            : NativeButtonTextReader.Normalize(text.text);

    private static bool IsActive(UnityEngine.GameObject? gameObject) =>
        gameObject is not null && gameObject.activeInHierarchy;
}
