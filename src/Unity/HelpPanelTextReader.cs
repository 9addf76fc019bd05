/*
 * Produces spoken text for the help panel and the desktop help overlay, preferring text the UI
 * currently shows and otherwise rebuilding the content from the game's own translation keys.
 * ReadPage picks the current slide, clamped to the slide list, and builds a title, a page position
 * and the slide body. When a slide has no text, its resource name selects a set of prompt keys,
 * and the catalog's image-only message fills any page that still has nothing. Several methods
 * report through an out parameter which path produced the text.
 */
using System.Globalization;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using SultansGameAccessibility.Localization;
using UnityEngine;

namespace SultansGameAccessibility.Unity;

internal sealed class HelpPanelTextReader
{
    private const string FallbackTitleKey = "help_panel.title";
    private const string PageKey = "help_panel.page";
    private const string ImageOnlyKey = "help_panel.image_only";
    /// <summary>
    /// Prompt keys in the order they are read to rebuild the main help page; keys without a
    /// translation are skipped.
    /// </summary>
    private static readonly string[] MainHelpKeys =
    [
        "MAIN_HELP_SUDAN_BOX_PROMPT",
        "MAIN_HELP_STORY_PROMPT",
        "MAIN_HELP_DEADLINE_PROMPT",
        "MAIN_HELP_HANDCARD_PROMPT",
        "MAIN_HELP_MENU_PROMPT",
        "MAIN_HELP_NEXT_DAY_PROMPT",
        "MAIN_HELP_INFO_PROMPT",
        "MAIN_HELP_ONE_T_PROMPT",
        "MAIN_HELP_BAG_PROMPT",
        "MAIN_HELP_GOLD_PROMPT",
        "MAIN_HELP_BACK_PROMPT"
    ];
    private static readonly string[] RiteHelpKeys =
    [
        "RITE_HELP_MAIN_PROMPT",
        "RITE_HELP_DESC_PROMPT",
        "RITE_HELP_TIME_PROMPT",
        "RITE_HELP_TAG_PROMPT"
    ];
    private static readonly string[] CardOverviewHelpKeys =
    [
        "CARD_INFO_HELP_RARE_PROMPT",
        "CARD_INFO_HELP_MAIN_PROMPT"
    ];
    private static readonly string[] CardEquipmentHelpKeys =
    [
        "CARD_INFO_HELP_EQUIP_PROMPT",
        "CARD_INFO_HELP_EQUIP_SLOT_PROMPT"
    ];
    private static readonly string[] BagHelpKeys =
    [
        "MOBILE_ESCPANEL_HELP_BAG_DESC",
        "MOBILE_ESCPANEL_HELP_BAG_DESC_1"
    ];

    private readonly LocalizationCatalog _localization;

    internal HelpPanelTextReader(LocalizationCatalog localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
    }

    internal string ReadVisiblePanel(HelpPanelController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        // Any readable text on the panel wins; the rebuilt main help is used only when the panel
        // shows nothing.
        var visibleText = NativeButtonTextReader.Read(controller.gameObject);
        return visibleText.Length > 0
            ? visibleText
            : NativeButtonTextReader.JoinSections(
                _localization.Get(FallbackTitleKey),
                ReadGameTranslations(MainHelpKeys));
    }

    internal string ReadDesktopOverlay(GameObject root, out string source)
    {
        ArgumentNullException.ThrowIfNull(root);

        // An inactive root is never read, so hidden overlay text cannot be reported as
        // "visible_ui".
        var visibleText = root.activeInHierarchy
            ? NativeButtonTextReader.Read(root)
            : string.Empty;
        if (visibleText.Length > 0)
        {
            source = "visible_ui";
            return visibleText;
        }

        source = "game_localization";
        return NativeButtonTextReader.JoinSections(
            _localization.Get(FallbackTitleKey),
            ReadGameTranslations(MainHelpKeys));
    }

    internal string ReadPage(
        HelpPanelController controller,
        string type,
        out int pageIndex,
        out int pageCount,
        out string source)
    {
        ArgumentNullException.ThrowIfNull(controller);

        var slides = controller.GetSlides(type);
        pageCount = slides?.Length ?? 0;
        // The target item is clamped into the slide range: a target of 5 with 3 slides gives index
        // 2, and a negative target gives 0.
        pageIndex =
            pageCount == 0 ? 0 : Math.Clamp(controller.targetItem, 0, pageCount - 1);

        var title = ReadVisibleText(controller.Title);
        // Title fallback order: the visible title field, then the game's slide title for this
        // type, then the catalog's generic help title.
        if (title.Length == 0)
        {
            title = ReadGameTranslation("MOBILE_ESCPANEL_HELP_SLIDE_TITLE_" + type);
        }

        if (title.Length == 0)
        {
            title = _localization.Get(FallbackTitleKey);
        }

        var slideText = string.Empty;
        var resource = string.Empty;
        // A null slide entry leaves both the text and the resource empty, so the page falls
        // through to the image-only message.
        if (slides != null && pageCount > 0)
        {
            var slide = slides[pageIndex];
            if (slide != null)
            {
                slideText = NativeButtonTextReader.Normalize(slide.text);
                resource = slide.res ?? string.Empty;
            }
        }

        if (slideText.Length > 0)
        {
            source = "slide_text";
        }
        else
        {
            // Text from the resource-based prompts is marked "game_localization"; an unknown
            // resource, or prompts with no translations, leaves source as "image_only".
            slideText = ReadIllustratedPage(resource);
            source = slideText.Length > 0 ? "game_localization" : "image_only";
        }

        if (slideText.Length == 0)
        {
            slideText = _localization.Get(ImageOnlyKey);
        }

        // With no slides the position section is empty, and JoinSections drops it rather than
        // formatting a page 1 of 0.
        var position = pageCount > 0
            ? string.Format(
                CultureInfo.CurrentUICulture,
                _localization.Get(PageKey),
                pageIndex + 1,
                pageCount)
            : string.Empty;
        return NativeButtonTextReader.JoinSections(title, position, slideText);
    }

    private static string ReadIllustratedPage(string resource)
    {
        // Maps the resource names of illustrated slides to their prompt key sets; any other name
        // gives empty text.
        return resource switch
        {
            "main_1" => ReadGameTranslations(MainHelpKeys),
            "rite_1" => ReadGameTranslations(RiteHelpKeys),
            "card_info_1" => ReadGameTranslations(CardOverviewHelpKeys),
            "card_info_2" => ReadGameTranslations(CardEquipmentHelpKeys),
            "bag" => ReadGameTranslations(BagHelpKeys),
            _ => string.Empty
        };
    }

    private static string ReadGameTranslations(string[] keys)
    {
        var values = new List<string>(keys.Length);
        // Only keys that have a translation are kept, so a set with no translated keys joins to an
        // empty string.
        for (var index = 0; index < keys.Length; index++)
        {
            var value = ReadGameTranslation(keys[index]);
            if (value.Length > 0)
            {
                values.Add(value);
            }
        }

        return NativeButtonTextReader.JoinSections(values.ToArray());
    }

    private static string ReadGameTranslation(string key)
    {
        var translated = NativeButtonTextReader.ReadGameTranslation(key);
        // A result identical to the key itself is treated as untranslated, and the method returns
        // empty.
        return translated.Length > 0
               && !string.Equals(translated, key, StringComparison.Ordinal)
            ? translated
            : string.Empty;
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
