/*
 * Supplies the text helpers used by tutorial narration. They read a text element only when it is
 * shown, filter option lists down to entries that are active, visible and non-blank, and join a
 * prompt with extra lines into one newline-separated announcement. Both option filters call
 * IsVisible and Read for each candidate. Combine relies on Append to drop blank parts, so no empty
 * lines reach speech.
 */
using System.Text;
using SultansGameAccessibility.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

/// <summary>
/// Collects visible tutorial prompt and option text and combines it into one announcement.
/// </summary>
internal static class TutorialNarrationText
{
    internal static string Read(TMP_Text? text)
    {
        // Hidden or missing text yields an empty string rather than stale text from an inactive
        // object. Callers treat length zero as nothing to say.
        if (!IsVisible(text)) return string.Empty;
        return NativeButtonTextReader.Normalize(text?.text);
    }

    internal static bool IsVisible(TMP_Text? text)
    {
        // activeInHierarchy also checks every parent, so text under a hidden panel counts as
        // invisible even when its own component is enabled.
        return text is not null
            && text.gameObject is not null
            && text.enabled
            && text.gameObject.activeInHierarchy;
    }

    internal static List<OptionItemController> GetVisibleOptionItems(OptionController controller)
    {
        var options = new List<OptionItemController>();
        RectTransform? container = controller?.Options;
        if (container is null || container.gameObject is null || !container.gameObject.activeInHierarchy)
            return options;

        // Passing false leaves inactive children out of the search. Each result is still checked
        // on its own below.
        var components = container.GetComponentsInChildren<OptionItemController>(false);
        if (components is null) return options;
        for (int index = 0; index < components.Length; index++)
        {
            OptionItemController? option = components[index];
            if (option is null || option.gameObject is null || !option.gameObject.activeInHierarchy) continue;
            // Regular options must also be interactable, unlike the wizard options below, so
            // disabled choices are not narrated.
            if (!option.IsInteractable() || !IsVisible(option.Text)) continue;
            // An option whose visible text normalizes to nothing is dropped, so the returned list
            // only holds entries that have something to speak.
            if (Read(option.Text).Length == 0) continue;
            options.Add(option);
        }
        return options;
    }

    internal static List<WizardOptionController> GetVisibleWizardOptions(WizardController controller)
    {
        var options = new List<WizardOptionController>();
        RectTransform? container = controller?.OptionsContainer;
        if (container is null || container.gameObject is null || !container.gameObject.activeInHierarchy)
            return options;

        var components = container.GetComponentsInChildren<WizardOptionController>(false);
        if (components is null) return options;
        for (int index = 0; index < components.Length; index++)
        {
            WizardOptionController? option = components[index];
            if (option is null || option.gameObject is null || !option.gameObject.activeInHierarchy) continue;
            if (!IsVisible(option.Text) || Read(option.Text).Length == 0) continue;
            options.Add(option);
        }
        return options;
    }

    internal static string Combine(string primary, IReadOnlyList<string> secondary)
    {
        var builder = new StringBuilder();
        Append(builder, primary);
        for (int index = 0; index < secondary.Count; index++) Append(builder, secondary[index]);
        return builder.ToString();
    }

    private static void Append(StringBuilder builder, string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return;
        // The newline goes only between kept parts. Combine("Prompt", ["", "A"]) gives
        // "Prompt\nA", and all-blank input gives an empty string.
        if (builder.Length > 0) builder.Append('\n');
        builder.Append(value);
    }
}
