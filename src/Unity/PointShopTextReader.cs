/*
 * Builds spoken text for the point shop: an overview with the point total and key hints, a
 * description of each item with its cost and current action, and an announcement when the filter
 * changes. Item fields are read only while visible and empty sections are dropped by JoinSections.
 * The current action is chosen from the item's visible buttons in a fixed priority order, with a
 * disabled suffix when that button can't be used. Counts and values fill catalog templates
 * formatted for the current UI culture.
 */
using System.Globalization;
using SultansGameAccessibility.Localization;
using UnityEngine.UI;

namespace SultansGameAccessibility.Unity;

internal sealed class PointShopTextReader
{
    private readonly LocalizationCatalog _localization;

    internal PointShopTextReader(LocalizationCatalog localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
    }

    internal string ReadOverview(PointShopController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        var title = NativeButtonTextReader.ReadGameTranslation("POINT_SHOP_TITLE");
        var description = NativeButtonTextReader.ReadGameTranslation("POINT_SHOP_DESC");
        return NativeButtonTextReader.JoinSections(
            title.Length > 0 ? title : _localization.Get("point_shop.overview"),
            description,
            ReadPointCount(controller),
            _localization.Get("point_shop.navigation_hint"),
            _localization.Get("point_shop.submit_hint"),
            _localization.Get("point_shop.filter_hint"),
            _localization.Get("point_shop.card_info_hint"),
            _localization.Get("point_shop.return_hint"));
    }

    internal string ReadItem(PointShopItemController item)
    {
        ArgumentNullException.ThrowIfNull(item);

        var title = ReadVisibleText(item.Name);
        var description = ReadVisibleText(item.Desc);
        var costValue = ReadVisibleText(item.Cost);
        // Sections in order: name, activated marker if shown, description, cost, then current
        // action; a hidden cost leaves out the cost section entirely.
        return NativeButtonTextReader.JoinSections(
            title.Length > 0 ? title : _localization.Get("point_shop.unreadable_item"),
            item.Activated?.activeInHierarchy == true
                ? _localization.Get("point_shop.state.activated")
                : string.Empty,
            description,
            costValue.Length > 0
                ? Format("point_shop.cost", costValue)
                : string.Empty,
            ReadCurrentAction(item, costValue));
    }

    internal string ReadFilterChanged(PointShopController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        // When both toggles are on, "purchased" wins because it is checked first; with neither on,
        // the filter is reported as showing all.
        var filterKey = controller.OnlyShowBuy?.isOn == true
            ? "point_shop.filter.purchased"
            : controller.OnlyShowUnBuy?.isOn == true
                ? "point_shop.filter.unpurchased"
                : "point_shop.filter.all";
        return Format(
            "point_shop.filter.changed",
            _localization.Get(filterKey),
            controller.Count);
    }

    internal string ReadCardInfoUnavailable()
    {
        return _localization.Get("point_shop.card_info_unavailable");
    }

    private string ReadPointCount(PointShopController controller)
    {
        var value = ReadVisibleText(controller.PointCount);
        // A hidden or empty point counter gives no section rather than a formatted template with
        // no value.
        return value.Length <= 0
            ? string.Empty
            : Format("point_shop.point_count", value);
    }

    private string ReadCurrentAction(PointShopItemController item, string costValue)
    {
        Button? button;
        string actionKey;
        // Priority is deactivate, then activate, then buy; an item with none of these buttons
        // visible is reported as having no available action.
        if (IsVisible(item.BtnDeactivate))
        {
            button = item.BtnDeactivate;
            actionKey = "point_shop.action.deactivate";
        }
        else if (IsVisible(item.BtnActivate))
        {
            button = item.BtnActivate;
            actionKey = "point_shop.action.activate";
        }
        else if (IsVisible(item.BtnBuy))
        {
            button = item.BtnBuy;
            actionKey = "point_shop.action.buy";
        }
        else
        {
            return _localization.Get("point_shop.action.unavailable");
        }

        var label = NativeButtonTextReader.Read(button.gameObject);
        // A button whose visible text is only the cost, e.g. a buy button that shows just the
        // price, is named by its catalog action instead of repeating that price.
        if (label.Length == 0 || string.Equals(label, costValue, StringComparison.Ordinal))
        {
            label = _localization.Get(actionKey);
        }

        var action = Format("point_shop.current_action", label);
        // The action is still announced when its button isn't interactable, with the disabled
        // suffix after it.
        return button.IsInteractable()
            ? action
            : NativeButtonTextReader.JoinSections(action, _localization.Get("point_shop.disabled_suffix"));
    }

    private string Format(string key, params object[] values)
    {
        return string.Format(
            CultureInfo.CurrentUICulture,
            _localization.Get(key),
            values);
    }

    private static bool IsVisible(Selectable? selectable)
    {
        // A button counts as visible only when the component exists and is enabled and its object
        // is active in the hierarchy.
        return selectable?.gameObject != null
            && selectable.enabled
            && selectable.gameObject.activeInHierarchy;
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
