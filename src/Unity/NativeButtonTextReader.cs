/*
 * Shared helpers that turn Unity UI objects and game translation keys into plain newline-separated
 * text for speech. Read collects text from a UI subtree, preferring TextMeshPro components, then
 * legacy Unity Text, and finally the host name of a contact button's web link. Normalize strips
 * rich-text tags and tidies whitespace, and every path that adds text goes through Append, which
 * normalizes the text, skips blank values and separates entries with a single newline.
 * Per-component reads drop repeated strings, so duplicate labels in one subtree are spoken once.
 */
using System.Text.RegularExpressions;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace SultansGameAccessibility.Unity;

public static class NativeButtonTextReader
{
    private static readonly Regex RichTextTag = new("<[^>]*>", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Matches br tags such as &lt;br&gt;, &lt;br/&gt; and &lt; BR / &gt;, with any letter case, so
    /// they become line breaks before the general tag pattern removes other tags.
    /// </summary>
    private static readonly Regex RichTextLineBreak = new("<\\s*br\\s*/?\\s*>", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Whitespace other than carriage returns and newlines; runs of it collapse to a single space.
    /// </summary>
    private static readonly Regex HorizontalWhitespace = new("[^\\S\\r\\n]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Spaces around a newline are removed, so indented lines start at their text.
    /// </summary>
    private static readonly Regex LinePadding = new("[^\\S\\r\\n]*\\n[^\\S\\r\\n]*", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Three or more newlines in a row are reduced to one blank line.
    /// </summary>
    private static readonly Regex ExcessLineBreaks = new("\\n{3,}", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    public static string Read(GameObject root)
    {
        if (root == null)
        {
            return string.Empty;
        }

        // Legacy text is read only when no TextMeshPro text was found, and the contact link only
        // when both are empty.
        var text = ReadTmp(root);
        if (text.Length > 0)
        {
            return text;
        }

        var legacyText = ReadLegacy(root);
        return legacyText.Length > 0
            ? legacyText
            : ReadContactLink(root);
    }

    public static string ReadGameTranslation(string key)
    {
        // Blank keys, or a datapool that doesn't exist yet, give empty; the translation goes
        // through Append, so it comes back normalized or empty.
        if (string.IsNullOrWhiteSpace(key))
        {
            return string.Empty;
        }

        var datapool = GameApplication.datapool;
        if (datapool == null)
        {
            return string.Empty;
        }

        var result = new System.Text.StringBuilder();
        Append(result, datapool.Translate(key));
        return result.ToString();
    }

    public static string Normalize(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        // Example: "A <b>bold</b>   word<br>next" becomes "A bold word\nnext": line endings are
        // unified, br tags become newlines, the other tags are removed, and spaces are collapsed
        // before trimming.
        var normalized = value
            .Replace("\r\n", "\n", StringComparison.Ordinal)
            .Replace('\r', '\n');
        normalized = RichTextLineBreak.Replace(normalized, "\n");
        normalized = RichTextTag.Replace(normalized, string.Empty);
        normalized = HorizontalWhitespace.Replace(normalized, " ");
        normalized = LinePadding.Replace(normalized, "\n");
        normalized = ExcessLineBreaks.Replace(normalized, "\n\n");
        return normalized.Trim();
    }

    /// <summary>
    /// Blank and whitespace-only sections are skipped and the rest are normalized and joined by
    /// newlines, so callers can pass optional parts as empty strings.
    /// </summary>
    public static string JoinSections(params string[] values)
    {
        ArgumentNullException.ThrowIfNull(values);

        var result = new System.Text.StringBuilder();
        for (var index = 0; index < values.Length; index++)
        {
            Append(result, values[index]);
        }

        return result.ToString();
    }

    private static string ReadTmp(GameObject root)
    {
        var builder = new System.Text.StringBuilder();
        var seenValues = new HashSet<string>(StringComparer.Ordinal);
        // false leaves out components on inactive objects; the loop still checks each component's
        // enabled flag and its object's active state.
        var items = root.GetComponentsInChildren<TMPro.TMP_Text>(false);
        if (items == null)
        {
            return string.Empty;
        }

        for (var index = 0; index < items.Length; index++)
        {
            var item = items[index];
            if (
                item == null
                || !item.enabled
                || item.gameObject == null
                || !item.gameObject.activeInHierarchy)
            {
                continue;
            }

            // Repeated values are compared after normalization, so two labels that differ only in
            // tags or spacing are read once.
            AppendUnique(builder, seenValues, ReadCurrentValue(item));
        }

        return builder.ToString();
    }

    private static string ReadCurrentValue(TMPro.TMP_Text text)
    {
        var translate = text.GetComponent<TextTranslate>();
        var datapool = GameApplication.datapool;
        // A TextTranslate component with a key and no format is read straight from the datapool;
        // with a format, without a key, or without a datapool, the displayed text is used.
        if (translate == null
            || datapool == null
            || string.IsNullOrWhiteSpace(translate.key)
            || !string.IsNullOrWhiteSpace(translate.format))
        {
            return text.text;
        }

        var value = datapool.Translate(translate.key);
        // A blank translation falls back to the displayed text.
        return string.IsNullOrWhiteSpace(value)
            ? text.text
            : value;
    }

    private static string ReadContactLink(GameObject root)
    {
        var contactButton = root.GetComponent<ContactButton>();
        // Only absolute http or https links count; a missing button, a relative link or any other
        // scheme gives empty.
        if (!Uri.TryCreate(contactButton?.Link, UriKind.Absolute, out var destination)
            || destination.Scheme != Uri.UriSchemeHttp
               && destination.Scheme != Uri.UriSchemeHttps)
        {
            return string.Empty;
        }

        // Only the host name is spoken, in Unicode form for internationalized domains, not the
        // full link.
        return destination.IdnHost;
    }

    private static string ReadLegacy(GameObject root)
    {
        var builder = new System.Text.StringBuilder();
        var seenValues = new HashSet<string>(StringComparer.Ordinal);
        var items = root.GetComponentsInChildren<UnityEngine.UI.Text>(false);
        if (items == null)
        {
            return string.Empty;
        }

        for (var index = 0; index < items.Length; index++)
        {
            var item = items[index];
            if (
                item == null
                || !item.enabled
                || item.gameObject == null
                || !item.gameObject.activeInHierarchy)
            {
                continue;
            }

            AppendUnique(builder, seenValues, item.text);
        }

        return builder.ToString();
    }

    private static void AppendUnique(
        System.Text.StringBuilder builder,
        HashSet<string> seenValues,
        string? value)
    {
        var normalized = Normalize(value);
        if (normalized.Length > 0 && seenValues.Add(normalized))
        {
            Append(builder, normalized);
        }
    }

    private static void Append(System.Text.StringBuilder builder, string? value)
    {
        // Blank input and text that normalizes to nothing add no separator, so the result never
        // gains stray empty lines.
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        var normalized = Normalize(value);
        if (normalized.Length == 0)
        {
            return;
        }

        if (builder.Length > 0)
        {
            builder.Append('\n');
        }

        builder.Append(normalized);
    }
}
