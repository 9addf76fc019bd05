/*
 * Announces a card during Sudan redraw selection. It pairs the card description from
 * DesktopControlTextReader with a remaining count, and it supplies the help text.
 */
using System;
using System.Globalization;
using SultansGameAccessibility.Localization;

namespace SultansGameAccessibility.Unity;

internal sealed class SudanRedrawTextReader
{
    private const string SelectionKey = "sudan_redraw.selection";
    private const string HelpKey = "sudan_redraw.help";

    private readonly LocalizationCatalog _localization;
    private readonly DesktopControlTextReader _cardReader;

    internal SudanRedrawTextReader(LocalizationCatalog localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
        _cardReader = new DesktopControlTextReader(localization);
    }

    internal string ReadSelection(Card card)
    {
        ArgumentNullException.ThrowIfNull(card);
        // Computes card_vanishing minus life, for example 5 minus 2 gives 3. The value is not
        // clamped, so a life above card_vanishing gives a negative number.
        var remaining = card.data.card_vanishing - card.life;
        return Format(SelectionKey, _cardReader.ReadCard(card), remaining.ToString(CultureInfo.CurrentUICulture));
    }

    internal string ReadHelp()
    {
        return _localization.Get(HelpKey);
    }

    private string Format(string key, params object[] values)
    {
        return string.Format(CultureInfo.CurrentUICulture, _localization.Get(key), values);
    }
}
