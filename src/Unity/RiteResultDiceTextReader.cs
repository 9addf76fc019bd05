/*
 * Builds the spoken text for the dice count prompt on a rite result. It covers an overview of the
 * current count, target status and remaining gold and redraw uses; labels for each prompt button;
 * and short announcements when a gold or redraw action becomes pending or is canceled. Counts are
 * read straight from controller properties and formatted into localized templates with the current
 * UI culture. Sections are joined with NativeButtonTextReader.JoinSections. Buttons are recognised
 * by comparing instance IDs against the controller's button fields and the parent panel's next
 * button.
 */
using System.Globalization;
using SultansGameAccessibility.Localization;
using TMPro;

namespace SultansGameAccessibility.Unity;

internal sealed class RiteResultDiceTextReader
{
    private readonly LocalizationCatalog _localization;

    internal RiteResultDiceTextReader(LocalizationCatalog localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
    }

    /// <summary>
    /// Target status here uses the current count only, without any pending gold.
    /// </summary>
    internal string ReadOverview(RiteResultDiceCountPromptController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        return NativeButtonTextReader.JoinSections(
            _localization.Get("rite_result_dice.overview"),
            ReadVisibleText(controller.Tips),
            Format("rite_result_dice.current", controller.CurrentCount),
            ReadTargetStatus(controller, controller.CurrentCount),
            Format("rite_result_dice.gold_remaining", controller.GoldTotalCount),
            Format("rite_result_dice.redraw_remaining", controller.RedrawTotalCount));
    }

    /// <summary>
    /// Returns the visible preparation text, or an empty string when it is hidden or absent.
    /// </summary>
    internal string ReadPreparationPrompt(RiteResultDicePromptController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        return ReadVisibleText(controller.DempDiceTips);
    }

    /// <summary>
    /// Resolves the Button on the selectable's object, so a selectable without one, or a button
    /// that matches no known field, yields an empty string. Gold and redraw buttons read their
    /// native label (or the fallback) plus the remaining uses. The gold button also reads the
    /// pending amount when GoldAddCount is above 0. Example: current 3 with 2 added reads 2 and a
    /// resulting 5.
    /// </summary>
    internal string ReadControl(
        RiteResultDiceCountPromptController controller,
        RiteResultPanelController? parent,
        UnityEngine.UI.Selectable selectable)
    {
        ArgumentNullException.ThrowIfNull(controller);
        ArgumentNullException.ThrowIfNull(selectable);

        var button = selectable.gameObject?.GetComponent<UnityEngine.UI.Button>();
        if (button is null)
        {
            return string.Empty;
        }

        string control;
        if (Same(button, controller.GoldButton))
        {
            control = NativeButtonTextReader.JoinSections(
                ReadLabel(button, "rite_result_dice.control.gold"),
                Format("rite_result_dice.gold_remaining", controller.GoldTotalCount),
                controller.GoldAddCount > 0
                    ? Format(
                        "rite_result_dice.gold_pending_short",
                        controller.GoldAddCount,
                        controller.CurrentCount + controller.GoldAddCount)
                    : null);
        }
        else if (Same(button, controller.RedrawButton))
        {
            control = NativeButtonTextReader.JoinSections(
                ReadLabel(button, "rite_result_dice.control.redraw"),
                Format("rite_result_dice.redraw_remaining", controller.RedrawTotalCount));
        }
        else if (Same(button, controller.GoldConfirmButton))
        {
            control = Format(
                "rite_result_dice.control.gold_confirm",
                controller.GoldAddCount);
        }
        else if (Same(button, controller.GoldCancelButton))
        {
            control = _localization.Get("rite_result_dice.control.gold_cancel");
        }
        else if (Same(button, controller.RedrawConfirmButton))
        {
            control = _localization.Get("rite_result_dice.control.redraw_confirm");
        }
        else if (Same(button, controller.RedrawCancelButton))
        {
            control = _localization.Get("rite_result_dice.control.redraw_cancel");
        }
        else if (Same(button, parent?.btnNext))
        {
            // This returns early, so the continue button never receives the disabled suffix.
            return ReadLabel(button, "rite_result_dice.control.continue");
        }
        else
        {
            return string.Empty;
        }

        // Every other matched button gets the dice-specific disabled suffix when it is not
        // interactable.
        return button.IsInteractable()
            ? control
            : NativeButtonTextReader.JoinSections(
                control,
                _localization.Get("rite_result_dice.disabled_suffix"));
    }

    /// <summary>
    /// The count after adding gold drives the target status. Example: LowTargetCount 6, current 3
    /// and 2 added gives 5, which reads as missing by 1.
    /// </summary>
    internal string ReadGoldPending(RiteResultDiceCountPromptController controller)
    {
        return NativeButtonTextReader.JoinSections(
            Format(
                "rite_result_dice.gold_pending",
                controller.GoldAddCount,
                controller.CurrentCount + controller.GoldAddCount,
                controller.GoldTotalCount),
            ReadTargetStatus(
                controller,
                controller.CurrentCount + controller.GoldAddCount));
    }

    /// <summary>
    /// Reports the count without the canceled gold, together with the total gold left.
    /// </summary>
    internal string ReadGoldCanceled(RiteResultDiceCountPromptController controller) =>
        Format(
            "rite_result_dice.gold_canceled",
            controller.CurrentCount,
            controller.GoldTotalCount);

    internal string ReadRedrawPending(RiteResultDiceCountPromptController controller) =>
        Format("rite_result_dice.redraw_pending", controller.RedrawTotalCount);

    internal string ReadRedrawCanceled(RiteResultDiceCountPromptController controller) =>
        Format("rite_result_dice.redraw_canceled", controller.RedrawTotalCount);

    /// <summary>
    /// Counts below LowTargetCount report the target and the shortfall; equal or higher counts
    /// report that the target is reached. Example: with a target of 4, a count of 1 reads missing
    /// 3, and a count of 4 reads reached.
    /// </summary>
    private string ReadTargetStatus(
        RiteResultDiceCountPromptController controller,
        int count)
    {
        return count < controller.LowTargetCount
            ? Format(
                "rite_result_dice.target_missing",
                controller.LowTargetCount,
                controller.LowTargetCount - count)
            : Format("rite_result_dice.target_reached", controller.LowTargetCount);
    }

    /// <summary>
    /// Prefers the button's own on-screen text and falls back to the localized key when that text
    /// is empty.
    /// </summary>
    private string ReadLabel(UnityEngine.UI.Button button, string fallbackKey)
    {
        var label = NativeButtonTextReader.Read(button.gameObject);
        return label.Length > 0 ? label : _localization.Get(fallbackKey);
    }

    private string Format(string key, params object[] values) =>
        string.Format(CultureInfo.CurrentUICulture, _localization.Get(key), values);

    /// <summary>
    /// A null second control never matches, so unassigned controller fields are passed over.
    /// Otherwise the comparison is by instance ID.
    /// </summary>
    private static bool Same(
        UnityEngine.UI.Selectable first,
        UnityEngine.UI.Selectable? second) =>
        second is not null
        && first.GetInstanceID() == second.GetInstanceID();

    /// <summary>
    /// Returns an empty string when the component or its object is missing, or when either is
    /// disabled or inactive.
    /// </summary>
    private static string ReadVisibleText(TMP_Text? text)
    {
        return text?.gameObject is not null
            && text.enabled
            && text.gameObject.activeInHierarchy
                ? NativeButtonTextReader.Normalize(text.text)
                : string.Empty;
    }
}
