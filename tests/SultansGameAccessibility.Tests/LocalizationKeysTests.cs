/*
 * Scans every C# file under src for localization keys and asserts that en-US.json holds a
 * non-blank string for each of them. KeyCall finds calls to Get and to the listed helpers, and
 * ReadArguments cuts out their argument text. KeyAssignment takes statements that store a key in a
 * variable first. Inside that text, quoted dotted literals are kept, and so are capitalised
 * identifiers naming a string constant declared in the same file.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace SultansGameAccessibility.Tests;

public class LocalizationKeysTests
{
    // A call to Get, to a reader's Format helper (Format, SpeakFormat, FormatSplitQuantity, SpeakKey) or
    // to a helper that hands its key on to Get; the arguments are read up to the matching parenthesis,
    // so keys in ternaries and switches count too.
    private static readonly Regex KeyCall = new(
        @"\b(?:Get|\w*Format\w*|SpeakKey|AddTool|AddCommand|AddSection|ReadLabel|ReadControl|ReadGameText)\(");
    // A key kept in a variable or field first: `actionKey = "..."`, `var key = cond ? "..." : "..."`.
    private static readonly Regex KeyAssignment = new(@"\b\w*[Kk]ey\s*=[^=;>][^;]*;");
    /// <summary>
    /// Requires at least one dot between lowercase segments, so "menu.disabled_suffix" is taken but
    /// a single word such as "hello" is not.
    /// </summary>
    private static readonly Regex KeyLiteral = new(@"""([a-z][a-z0-9_]*(?:\.[a-z0-9_]+)+)""");
    /// <summary>
    /// Constants are looked up only in the file being scanned, so a constant declared in another
    /// file is not resolved.
    /// </summary>
    private static readonly Regex KeyConstant = new(@"const string (\w+)\s*=\s*""([a-z][a-z0-9_]*(?:\.[a-z0-9_]+)+)""");
    /// <summary>
    /// Any capitalised word matches; only those found among the file's constants add a key.
    /// </summary>
    private static readonly Regex Identifier = new(@"\b[A-Z]\w*\b");

    [Fact]
    public void EnglishFileHoldsEveryKeyTheSourcePassesToGetOrFormat()
    {
        // Climbs from the test output folder until it finds the solution file; at the drive root
        // GetDirectoryName returns null, and the throw ends the climb.
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "SultansGameAccessibility.sln")))
            root = Path.GetDirectoryName(root) ?? throw new DirectoryNotFoundException("SultansGameAccessibility.sln");
        string src = Path.Combine(root, "src");
        var strings = JsonSerializer.Deserialize<Dictionary<string, string>>(
            File.ReadAllText(Path.Combine(src, "localization", "en-US.json")))!;

        var keys = new SortedSet<string>(StringComparer.Ordinal);
        foreach (string file in Directory.EnumerateFiles(src, "*.cs", SearchOption.AllDirectories))
        {
            string text = File.ReadAllText(file);
            // ToDictionary throws if one file declares the same constant name twice.
            var constants = KeyConstant.Matches(text).ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            // call.Index + call.Length is just past the opening parenthesis, which is why
            // ReadArguments starts at depth 1.
            var passed = KeyCall.Matches(text).Select(call => ReadArguments(text, call.Index + call.Length))
                .Concat(KeyAssignment.Matches(text).Select(assignment => assignment.Value));
            foreach (string code in passed)
            {
                keys.UnionWith(KeyLiteral.Matches(code).Select(m => m.Groups[1].Value));
                keys.UnionWith(Identifier.Matches(code)
                    .Where(m => constants.ContainsKey(m.Value)).Select(m => constants[m.Value]));
            }
        }

        // A floor on the count: if the regexes stopped matching the source, the test would
        // otherwise pass with few or no keys checked.
        Assert.True(keys.Count > 250, "only " + keys.Count + " keys found: the scan no longer matches the source");
        // A key counts as missing when it is absent or its value is empty or whitespace.
        var missing = keys.Where(key => !strings.TryGetValue(key, out string? value) || string.IsNullOrWhiteSpace(value)).ToList();
        Assert.True(missing.Count == 0, "en-US.json lacks " + string.Join(", ", missing));
    }

    /// <summary>
    /// Counts parentheses from depth 1 and returns the text up to the matching close. For
    /// Get("a.b", F(x)) it returns "a.b", F(x). Parentheses inside string literals are counted too,
    /// and text with no match returns the rest of the file.
    /// </summary>
    private static string ReadArguments(string text, int start)
    {
        int depth = 1;
        for (int index = start; index < text.Length; index++)
        {
            if (text[index] == '(') depth++;
            else if (text[index] == ')' && --depth == 0) return text[start..index];
        }

        return text[start..];
    }
}
