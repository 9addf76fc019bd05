/*
 * Picks one JSON translation file for a requested culture and serves its strings by key for the
 * life of the catalog. Load goes through the culture names from GetCandidateCultureNames in order.
 * It takes the first file that exists, reports the chosen culture through the diagnostic callback,
 * and wraps the deserialized dictionary in a catalog. Get then looks keys up in that dictionary
 * and throws instead of returning blank text.
 */
using System.Globalization;
using System.Text.Json;

namespace SultansGameAccessibility.Localization;

/// <summary>
/// Loads the culture-matched translation dictionary for one game session.
/// </summary>
public sealed class LocalizationCatalog
{
    private const string FallbackCultureName = "en-US";
    private const string SimplifiedChineseCultureName = "zh-Hans";

    /// <summary>
    /// Set once by the constructor from the single selected file, so a catalog never switches
    /// culture after Load.
    /// </summary>
    private readonly IReadOnlyDictionary<string, string> _strings;

    private LocalizationCatalog(IReadOnlyDictionary<string, string> strings)
    {
        _strings = strings;
    }

    /// <summary>
    /// Resolves the requested culture to the first available translation file,
    /// falling back to Simplified Chinese for Chinese cultures and then to English.
    /// </summary>
    public static LocalizationCatalog Load(
        string directory,
        CultureInfo requestedCulture,
        Action<string> diagnostic)
    {
        if (string.IsNullOrWhiteSpace(directory)) throw new ArgumentException("directory");
        ArgumentNullException.ThrowIfNull(requestedCulture);
        ArgumentNullException.ThrowIfNull(diagnostic);

        foreach (string cultureName in GetCandidateCultureNames(requestedCulture))
        {
            string path = Path.Combine(directory, cultureName + ".json");
            // Missing files are skipped so the next candidate is tried. A file that exists but
            // holds invalid JSON is not skipped, because the deserializer's exception leaves Load.
            if (!File.Exists(path)) continue;

            Dictionary<string, string>? values = JsonSerializer.Deserialize<Dictionary<string, string>>(
                File.ReadAllText(path));
            // A file whose whole content is the JSON literal null deserializes to null. That ends
            // the search with an error instead of falling through to the next culture.
            if (values is null)
                throw new InvalidDataException("LOCALIZATION_FILE_EMPTY:" + cultureName);
            diagnostic("LOCALIZATION_SELECTED:" + cultureName);
            return new LocalizationCatalog(values);
        }

        // Reached only when no candidate file exists, for example when neither the requested
        // culture's file nor en-US.json is in the directory.
        throw new FileNotFoundException("LOCALIZATION_FILE_UNAVAILABLE", directory);
    }

    public string Get(string key)
    {
        if (string.IsNullOrWhiteSpace(key)) throw new ArgumentException("key");
        // A key mapped to an empty or whitespace-only value counts as missing, so callers never
        // receive blank text.
        if (!_strings.TryGetValue(key, out string? value) || string.IsNullOrWhiteSpace(value))
            throw new KeyNotFoundException("LOCALIZATION_KEY_UNAVAILABLE:" + key);
        return value;
    }

    private static IEnumerable<string> GetCandidateCultureNames(CultureInfo culture)
    {
        // Traced order: zh-TW yields zh-TW, zh-Hans, en-US. zh-Hans yields zh-Hans, en-US. fr-FR
        // yields fr-FR, en-US. en-US yields only en-US.
        yield return culture.Name;
        if (string.Equals(culture.TwoLetterISOLanguageName, "zh", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(culture.Name, SimplifiedChineseCultureName, StringComparison.OrdinalIgnoreCase))
        {
            yield return SimplifiedChineseCultureName;
        }
        if (!string.Equals(culture.Name, FallbackCultureName, StringComparison.OrdinalIgnoreCase))
            yield return FallbackCultureName;
    }
}
