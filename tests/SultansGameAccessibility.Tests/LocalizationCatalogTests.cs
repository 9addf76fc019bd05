/*
 * Writes three small JSON catalogs into a fresh temporary folder and checks which one
 * LocalizationCatalog.Load picks for a culture, what it logs, and what Get refuses.
 */
using System.Globalization;
using SultansGameAccessibility.Localization;
using Xunit;

namespace SultansGameAccessibility.Tests;

public class LocalizationCatalogTests
{
    [Fact]
    public void CatalogPicksTheCultureThenSimplifiedChineseThenEnglishAndRefusesMissingOrBlankKeys()
    {
        // A new GUID in the folder name keeps separate runs from sharing files; the finally block
        // deletes the folder recursively.
        string directory = Path.Combine(Path.GetTempPath(), "localization-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(directory);
        try
        {
            File.WriteAllText(Path.Combine(directory, "en-US.json"), """{ "hello": "Hello", "blank": "  " }""");
            File.WriteAllText(Path.Combine(directory, "zh-Hans.json"), """{ "hello": "你好" }""");
            File.WriteAllText(Path.Combine(directory, "fr-FR.json"), """{ "hello": "Bonjour" }""");
            var log = new List<string>();
            string Hello(string culture) =>
                LocalizationCatalog.Load(directory, CultureInfo.GetCultureInfo(culture), log.Add).Get("hello");

            // fr-FR has its own file; zh-TW has none and falls to zh-Hans; de-DE has neither and
            // falls to en-US.
            Assert.Equal("Bonjour", Hello("fr-FR"));
            Assert.Equal("你好", Hello("zh-TW"));
            Assert.Equal("Hello", Hello("de-DE"));
            // Each Load adds one LOCALIZATION_SELECTED line naming the file it chose, in call
            // order.
            Assert.Equal(
                new[] { "LOCALIZATION_SELECTED:fr-FR", "LOCALIZATION_SELECTED:zh-Hans", "LOCALIZATION_SELECTED:en-US" },
                log);

            var english = LocalizationCatalog.Load(directory, CultureInfo.GetCultureInfo("en-US"), log.Add);
            // A key that is absent and a key whose value is only spaces both throw
            // KeyNotFoundException; a blank key argument throws ArgumentException instead.
            Assert.Throws<KeyNotFoundException>(() => english.Get("missing"));
            Assert.Throws<KeyNotFoundException>(() => english.Get("blank"));
            Assert.Throws<ArgumentException>(() => english.Get(" "));
        }
        finally
        {
            Directory.Delete(directory, true);
        }
    }
}
