/*
 * Decides, for one card and rite id, whether placing the card should raise an event cue, by
 * reading that rite's JSON rule file and testing its settlement conditions against live game
 * state. HasEvent loads and caches the rule document for the rite. It then builds a
 * LiveConditionState over the card, the current player and a tag-name-to-code map built on first
 * use, and searches the prior settlements before the normal ones. Conditions give a three-valued
 * result in which Unsupported spreads up through all/any groups and blocks the cue instead of
 * being guessed. Classifications and load or evaluation failures are reported through the
 * diagnostic callback.
 */
namespace SultansGameAccessibility.Modules;

using System.Text.Json;

// Decides whether a card placed in a rite would lead to an event. The rite's
// rule file is read, prior settlements are checked first, and a settlement
// is selected only when its evaluated condition is true. Only concrete
// rite, loot, event or option output authorizes the cue.
internal sealed class IThinkEventCueEligibility : IDisposable
{
    /// <summary>
    /// Three-valued result: Unsupported marks a condition the evaluator cannot interpret, so
    /// callers refuse the cue rather than treat an unknown as false; Invert leaves Unsupported
    /// unchanged.
    /// </summary>
    private enum ConditionEvaluation
    {
        False,
        True,
        Unsupported
    }

    /// <summary>
    /// Operator taken from a condition key's suffix by RemoveComparisonSuffix; a key with no suffix
    /// compares with GreaterOrEqual.
    /// </summary>
    private enum NumericComparison
    {
        Equal,
        NotEqual,
        Less,
        Greater,
        LessOrEqual,
        GreaterOrEqual
    }

    /// <summary>
    /// Outcome of scanning one settlement array; Unsupported means the scan stopped at an entry it
    /// could not judge, even if a later entry would have matched.
    /// </summary>
    private enum SettlementSearch
    {
        NoMatch,
        Match,
        Unsupported
    }

    /// <summary>
    /// Read-only view used by leaf conditions; it keeps the card, player and tag map it was given
    /// and reads their members on each call, so values reflect the game state at evaluation time.
    /// </summary>
    private sealed class LiveConditionState(
        Card card,
        Player player,
        IReadOnlyDictionary<string, string> tagCodes)
    {
        internal int CardId => card.id;
        internal string CardType => card.Type ?? string.Empty;
        internal int CardRare => card.Rare;

        internal int GetCardTag(string tag)
        {
            return ReadCardTag(card, tag);
        }

        /// <summary>
        /// A missing counter dictionary or an absent id reads as 0, so {"counter.5": 1} with
        /// counter 5 never set evaluates 0 &gt;= 1, which is false.
        /// </summary>
        internal int GetCounter(int id)
        {
            return player.counter is not null
                && player.counter.TryGetValue(id, out int value)
                    ? value
                    : 0;
        }

        /// <summary>
        /// True when any rite in the player's list has the id; null entries compare unequal and are
        /// skipped.
        /// </summary>
        internal bool HasRite(int id)
        {
            Il2CppSystem.Collections.Generic.List<Rite>? rites = player.rites;
            if (rites is null)
            {
                return false;
            }

            for (int index = 0; index < rites.Count; index++)
            {
                if (rites[index]?.id == id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts in the player's own card list and, only when includeRiteCards is set, in the card
        /// list of every rite as well; a null rite list leaves just the player's count.
        /// </summary>
        internal int CountCards(
            bool includeRiteCards,
            int cardId,
            string cardTag)
        {
            int count = CountCards(player.cards, cardId, cardTag);
            if (!includeRiteCards)
            {
                return count;
            }

            Il2CppSystem.Collections.Generic.List<Rite>? rites = player.rites;
            if (rites is null)
            {
                return count;
            }

            for (int riteIndex = 0; riteIndex < rites.Count; riteIndex++)
            {
                count += CountCards(rites[riteIndex]?.cards, cardId, cardTag);
            }

            return count;
        }

        /// <summary>
        /// cardId 0 accepts any card id. With a tag, each card adds its tag value only when
        /// positive; without one, each adds its count, with a minimum of 1. Example: counts 3 and 0
        /// give 3 + 1 = 4; tag values 2 and -1 give 2.
        /// </summary>
        private int CountCards(
            Il2CppSystem.Collections.Generic.List<Card>? cards,
            int cardId,
            string cardTag)
        {
            if (cards is null)
            {
                return 0;
            }

            int count = 0;
            for (int index = 0; index < cards.Count; index++)
            {
                Card? candidate = cards[index];
                if (candidate is null
                    || cardId > 0 && candidate.id != cardId)
                {
                    continue;
                }

                if (cardTag.Length > 0)
                {
                    int value = ReadCardTag(candidate, cardTag);
                    if (value > 0)
                    {
                        count += value;
                    }
                }
                else
                {
                    count += Math.Max(candidate.count, 1);
                }
            }

            return count;
        }

        private int ReadCardTag(Card target, string tag)
        {
            // Tags may be stored under their name or their code. The game's
            // own lookup comes first; otherwise the card data tags and the
            // card's direct tags are summed.
            string lookup = tagCodes.TryGetValue(tag, out string? code) ? code : tag;
            // A nonzero result from the game's lookup is returned as is, so the dictionary sums
            // below only run when that lookup gives 0.
            int value = CardExtensions.GetTag(target, lookup, false);
            if (value != 0)
            {
                return value;
            }

            int dataValue = 0;
            Il2CppSystem.Collections.Generic.Dictionary<string, int>? dataTags = target.data?.tag;
            // The raw name is tried only when it differs from the mapped code; a key that is
            // present with value 0 still sets the flag.
            bool includeData = dataTags is not null
                && (dataTags.TryGetValue(lookup, out dataValue)
                    || (!string.Equals(lookup, tag, StringComparison.Ordinal)
                        && dataTags.TryGetValue(tag, out dataValue)));

            int directValue = 0;
            Il2CppSystem.Collections.Generic.Dictionary<string, int>? directTags = target.tag;
            bool includeDirect = directTags is not null
                && (directTags.TryGetValue(lookup, out directValue)
                    || (!string.Equals(lookup, tag, StringComparison.Ordinal)
                        && directTags.TryGetValue(tag, out directValue)));

            // If either dictionary holds the key, both values are added, a missing one counting 0;
            // for example data 2 and direct 1 give 3.
            return includeData || includeDirect ? dataValue + directValue : 0;
        }
    }

    /// <summary>
    /// Rule files are read from the streaming-assets folder as config/rite/&lt;riteId&gt;.json.
    /// </summary>
    private const string RuleDirectory = "config/rite";
    private const string TagCatalogPath = "config/tag.json";

    private readonly Action<string> _diagnostic;
    /// <summary>
    /// Parsed rule document for _loadedRiteId only; it is disposed and replaced when another rite
    /// id is requested.
    /// </summary>
    private JsonDocument? _configuration;
    /// <summary>
    /// Starts at 0, which HasEvent never passes because it rejects ids &lt;= 0, so the first real
    /// rite always triggers a load.
    /// </summary>
    private int _loadedRiteId;
    /// <summary>
    /// Remembers a failed read for the current rite id so the file is not read again until the rite
    /// id changes.
    /// </summary>
    private bool _loadFailed;
    /// <summary>
    /// Built on first use and never rebuilt, even when the catalog could not be read.
    /// </summary>
    private Dictionary<string, string>? _tagCodes;

    internal IThinkEventCueEligibility(Action<string> diagnostic)
    {
        _diagnostic = diagnostic
            ?? throw new ArgumentNullException(nameof(diagnostic));
    }

    /// <summary>
    /// Returns true only when the rules load, no prior settlement matches or is unsupported, and
    /// the first matching normal settlement names an event operation; every other path, including
    /// any exception, returns false. stage records which step was running so a failure log names
    /// it.
    /// </summary>
    internal bool HasEvent(Card card, int riteId)
    {
        ArgumentNullException.ThrowIfNull(card);
        string stage = "configuration";
        try
        {
            Player? player = GameApplication.player;
            // A missing player, a non-positive rite id or an unusable rule file returns false
            // without a classification log.
            if (riteId <= 0
                || player is null
                || !TryGetConfiguration(riteId, out JsonElement configuration))
            {
                return false;
            }

            // The tag map is built once per instance and shared by all later checks.
            LiveConditionState state = new(card, player, GetTagCodes());

            // Prior settlements take precedence when a card can match both sets.
            stage = "prior";
            SettlementSearch priorSearch = FindFirstSettlement(
                configuration,
                "settlement_prior",
                state,
                out _);
            if (priorSearch == SettlementSearch.Match)
            {
                LogClassification(card.id, "priority_block");
                return false;
            }

            // An unsupported prior condition blocks too, because that prior entry might have
            // matched and taken precedence.
            if (priorSearch == SettlementSearch.Unsupported)
            {
                LogClassification(card.id, "unsupported_prior");
                return false;
            }

            // Normal settlements are reached only when no prior settlement matched and none was
            // unsupported.
            stage = "normal";
            SettlementSearch normalSearch = FindFirstSettlement(
                configuration,
                "settlement",
                state,
                out JsonElement settlement);
            if (normalSearch == SettlementSearch.Unsupported)
            {
                LogClassification(card.id, "unsupported_normal");
                return false;
            }

            if (normalSearch != SettlementSearch.Match)
            {
                LogClassification(card.id, "no_match");
                return false;
            }

            stage = "operation";
            // Only the first matching settlement is inspected; a later settlement with event
            // operations is never considered.
            bool result = HasEventOperation(settlement);
            LogClassification(card.id, result ? "event" : "non_event");
            return result;
        }
        catch (Exception exception)
        {
            // Only the exception's type name and the stage are logged, and the card gets no cue.
            _diagnostic(
                $"DESKTOP_CARD_CUE_CHECK_FAILED stage={stage} "
                + $"exception={exception.GetType().Name}");
            return false;
        }
    }

    /// <summary>
    /// Releases only the cached rule document; the tag map stays. A second call finds the field
    /// null and does nothing.
    /// </summary>
    public void Dispose()
    {
        _configuration?.Dispose();
        _configuration = null;
    }

    private bool TryGetConfiguration(
        int riteId,
        out JsonElement configuration)
    {
        // Reloads only when the rite id differs from the last one requested, so repeated checks
        // for the same rite reuse the document or the remembered failure.
        if (_loadedRiteId != riteId)
        {
            _configuration?.Dispose();
            _configuration = null;
            // The id is stored before reading, so a failed read is cached against this rite id as
            // well.
            _loadedRiteId = riteId;
            _loadFailed = false;
            try
            {
                string path = Path.Combine(
                    UnityEngine.Application.streamingAssetsPath,
                    RuleDirectory,
                    riteId.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + ".json");
                // The parser accepts trailing commas and skips comments in the rule file; nesting
                // deeper than 128 levels fails the load.
                _configuration = JsonDocument.Parse(
                    File.ReadAllText(path),
                    new JsonDocumentOptions
                    {
                        AllowTrailingCommas = true,
                        CommentHandling = JsonCommentHandling.Skip,
                        MaxDepth = 128
                    });
                _diagnostic(
                    "DESKTOP_CARD_CUE_RULES_READY "
                    + $"rite_id={riteId}");
            }
            catch (Exception exception)
            {
                _configuration?.Dispose();
                _configuration = null;
                _loadFailed = true;
                _diagnostic(
                    "DESKTOP_CARD_CUE_RULES_FAILED "
                    + $"exception={exception.GetType().Name}");
            }
        }

        // A failed or missing load returns false each time until the rite id changes.
        if (_loadFailed || _configuration is null)
        {
            configuration = default;
            return false;
        }

        configuration = _configuration.RootElement;
        // A root that parsed but is not an object, such as an array, stays cached yet still
        // returns false.
        return configuration.ValueKind == JsonValueKind.Object;
    }

    private IReadOnlyDictionary<string, string> GetTagCodes()
    {
        Dictionary<string, string>? cached = _tagCodes;
        if (cached is not null)
        {
            return cached;
        }

        // Tag names are mapped to their codes once; a missing catalog leaves
        // tags to be read by the names used in the rules.
        Dictionary<string, string> codes = new(StringComparer.Ordinal);
        // Any read or parse error is logged and leaves the map as built so far, so tags fall back
        // to their rule names.
        try
        {
            using JsonDocument document = JsonDocument.Parse(
                File.ReadAllText(Path.Combine(
                    UnityEngine.Application.streamingAssetsPath,
                    TagCatalogPath)),
                new JsonDocumentOptions
                {
                    AllowTrailingCommas = true,
                    CommentHandling = JsonCommentHandling.Skip,
                    MaxDepth = 64
                });
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                throw new InvalidDataException("Tag catalog must be an object.");
            }

            // Each top-level property is a family object with string name and code. Both the name
            // and the code map to the code, so rules written either way reach the same lookup:
            // {"f":{"name":"alpha","code":"a1"}} gives alpha to a1 and a1 to a1.
            foreach (JsonProperty family in document.RootElement.EnumerateObject())
            {
                if (family.Value.ValueKind != JsonValueKind.Object
                    || !family.Value.TryGetProperty("name", out JsonElement name)
                    || !family.Value.TryGetProperty("code", out JsonElement code)
                    || name.ValueKind != JsonValueKind.String
                    || code.ValueKind != JsonValueKind.String)
                {
                    continue;
                }

                string tagName = name.GetString() ?? string.Empty;
                string tagCode = code.GetString() ?? string.Empty;
                if (tagName.Length == 0 || tagCode.Length == 0)
                {
                    continue;
                }

                // A later family with the same name or code overwrites the earlier entry.
                codes[tagName] = tagCode;
                codes[tagCode] = tagCode;
            }

            _diagnostic(
                "DESKTOP_CARD_CUE_TAGS_READY "
                + $"count={codes.Count}");
        }
        catch (Exception exception)
        {
            _diagnostic(
                "DESKTOP_CARD_CUE_TAGS_FAILED "
                + $"exception={exception.GetType().Name}");
        }

        // Cached even when empty after a failure, so the catalog file is read at most once per
        // instance.
        _tagCodes = codes;
        return codes;
    }

    /// <summary>
    /// Returns the first object entry whose condition is true; an entry without "condition" matches
    /// at once. A missing or non-array property means NoMatch. A non-object entry or an Unsupported
    /// condition ends the search as Unsupported, while a False entry is skipped.
    /// </summary>
    private static SettlementSearch FindFirstSettlement(
        JsonElement configuration,
        string propertyName,
        LiveConditionState state,
        out JsonElement settlement)
    {
        settlement = default;
        if (!configuration.TryGetProperty(
                propertyName,
                out JsonElement settlements)
            || settlements.ValueKind != JsonValueKind.Array)
        {
            return SettlementSearch.NoMatch;
        }

        foreach (JsonElement candidate in settlements.EnumerateArray())
        {
            if (candidate.ValueKind != JsonValueKind.Object)
            {
                return SettlementSearch.Unsupported;
            }

            ConditionEvaluation evaluation = candidate.TryGetProperty(
                    "condition",
                    out JsonElement condition)
                ? EvaluateAll(condition, state)
                : ConditionEvaluation.True;
            if (evaluation == ConditionEvaluation.Unsupported)
            {
                return SettlementSearch.Unsupported;
            }

            if (evaluation == ConditionEvaluation.True)
            {
                settlement = candidate;
                return SettlementSearch.Match;
            }
        }

        return SettlementSearch.NoMatch;
    }

    /// <summary>
    /// AND over array elements or object properties. False returns at once, even after an
    /// Unsupported item; otherwise any Unsupported makes the result Unsupported. Example: [True,
    /// Unsupported] gives Unsupported, [Unsupported, False] gives False, and an empty array or
    /// object gives True.
    /// </summary>
    private static ConditionEvaluation EvaluateAll(
        JsonElement conditions,
        LiveConditionState state)
    {
        if (conditions.ValueKind == JsonValueKind.Array)
        {
            bool unsupported = false;
            foreach (JsonElement condition in conditions.EnumerateArray())
            {
                ConditionEvaluation evaluation = EvaluateAll(condition, state);
                if (evaluation == ConditionEvaluation.False)
                {
                    return ConditionEvaluation.False;
                }

                unsupported |=
                    evaluation == ConditionEvaluation.Unsupported;
            }

            return unsupported
                ? ConditionEvaluation.Unsupported
                : ConditionEvaluation.True;
        }

        if (conditions.ValueKind != JsonValueKind.Object)
        {
            return ConditionEvaluation.Unsupported;
        }

        bool objectUnsupported = false;
        foreach (JsonProperty condition in conditions.EnumerateObject())
        {
            ConditionEvaluation evaluation = EvaluateProperty(condition, state);
            if (evaluation == ConditionEvaluation.False)
            {
                return ConditionEvaluation.False;
            }

            objectUnsupported |=
                evaluation == ConditionEvaluation.Unsupported;
        }

        return objectUnsupported
            ? ConditionEvaluation.Unsupported
            : ConditionEvaluation.True;
    }

    /// <summary>
    /// OR: object properties are each evaluated as one condition, and array elements each as an AND
    /// clause via EvaluateAll. True returns at once; otherwise any Unsupported wins over False, an
    /// empty group gives False, and a scalar is Unsupported.
    /// </summary>
    private static ConditionEvaluation EvaluateAny(
        JsonElement conditions,
        LiveConditionState state)
    {
        bool unsupported = false;
        if (conditions.ValueKind == JsonValueKind.Object)
        {
            foreach (JsonProperty condition in conditions.EnumerateObject())
            {
                ConditionEvaluation evaluation = EvaluateProperty(condition, state);
                if (evaluation == ConditionEvaluation.True)
                {
                    return ConditionEvaluation.True;
                }

                unsupported |=
                    evaluation == ConditionEvaluation.Unsupported;
            }
        }
        else if (conditions.ValueKind == JsonValueKind.Array)
        {
            foreach (JsonElement clause in conditions.EnumerateArray())
            {
                ConditionEvaluation evaluation = EvaluateAll(clause, state);
                if (evaluation == ConditionEvaluation.True)
                {
                    return ConditionEvaluation.True;
                }

                unsupported |=
                    evaluation == ConditionEvaluation.Unsupported;
            }
        }
        else
        {
            return ConditionEvaluation.Unsupported;
        }

        return unsupported
            ? ConditionEvaluation.Unsupported
            : ConditionEvaluation.False;
    }

    /// <summary>
    /// A leading "!" or "~" negates the rest of the key; only that first character is removed
    /// before the key is dispatched.
    /// </summary>
    private static ConditionEvaluation EvaluateProperty(
        JsonProperty condition,
        LiveConditionState state)
    {
        string key = condition.Name;
        bool negated = key.StartsWith("!", StringComparison.Ordinal)
            || key.StartsWith("~", StringComparison.Ordinal);
        if (negated)
        {
            key = key[1..];
        }

        // After prefix removal, "all" and "any" open nested groups; for example {"!any": {...}} is
        // true only when no member is true and none is unsupported.
        ConditionEvaluation evaluation = key switch
        {
            "all" => EvaluateAll(condition.Value, state),
            "any" => EvaluateAny(condition.Value, state),
            _ => EvaluateLeaf(key, condition.Value, state)
        };
        return negated ? Invert(evaluation) : evaluation;
    }

    private static ConditionEvaluation EvaluateLeaf(
        string key,
        JsonElement expected,
        LiveConditionState state)
    {
        // The suffix is stripped first, so "rare>" becomes "rare" with Greater. The operator only
        // affects the counter, card-count, rare and tag keys; "rite", "is" and "type" ignore it.
        NumericComparison comparison = RemoveComparisonSuffix(ref key);
        string leaf = key;
        // The "s1." prefix refers to the placed card itself; other slots
        // are not supported.
        if (leaf.StartsWith("s1.", StringComparison.Ordinal))
        {
            leaf = leaf[3..];
        }
        else if (leaf.StartsWith("s", StringComparison.Ordinal)
            && leaf.Contains('.', StringComparison.Ordinal))
        {
            return ConditionEvaluation.Unsupported;
        }

        // The counter, rite and card-count keys test the key with its slot prefix, not the leaf.
        // So "s1.counter.5" falls through to the tag path and is Unsupported there because of its
        // dot.
        if (key.StartsWith("counter.", StringComparison.Ordinal))
        {
            // The id must be plain positive digits and the amount an integer or integer string;
            // {"counter.7>": "2"} tests counter 7 > 2.
            if (!TryParsePositiveInt(key["counter.".Length..], out int id)
                || !TryReadInt(expected, out int amount))
            {
                return ConditionEvaluation.Unsupported;
            }

            return FromBoolean(Compare(
                state.GetCounter(id),
                amount,
                comparison));
        }

        // True when the player holds any listed rite id.
        if (key == "rite")
        {
            return MatchAnyInt(expected, state.HasRite);
        }

        // "have" keys count rite cards as well as the player's list; "table_have" keys count the
        // player's list only.
        if (key == "have"
            || key.StartsWith("have.", StringComparison.Ordinal)
            || key == "table_have"
            || key.StartsWith("table_have.", StringComparison.Ordinal))
        {
            return EvaluateCardCount(key, expected, comparison, state);
        }

        // Matches the placed card's id against one id or any id in a list.
        if (leaf == "is")
        {
            return MatchAnyInt(expected, id => state.CardId == id);
        }

        if (leaf == "type")
        {
            return MatchAnyString(expected, type =>
                string.Equals(state.CardType, type, StringComparison.Ordinal));
        }

        if (leaf == "rare")
        {
            return MatchAnyInt(expected, rare => Compare(
                state.CardRare,
                rare,
                comparison));
        }

        // Any other leaf is a tag name on the placed card and needs an integer expected value;
        // {"s1.x=": 3} tests tag x == 3. A leaf that is empty or still dotted is Unsupported.
        if (leaf.Length == 0
            || leaf.Contains('.', StringComparison.Ordinal)
            || !TryReadInt(expected, out int value))
        {
            return ConditionEvaluation.Unsupported;
        }

        return FromBoolean(Compare(state.GetCardTag(leaf), value, comparison));
    }

    private static ConditionEvaluation EvaluateCardCount(
        string key,
        JsonElement expected,
        NumericComparison comparison,
        LiveConditionState state)
    {
        if (!TryReadInt(expected, out int amount))
        {
            return ConditionEvaluation.Unsupported;
        }

        // Splits into at most three parts: prefix, card id, tag, so a tag part may itself contain
        // dots. {"have.12.x>=": 2} sums tag x over cards with id 12 in the player's list and all
        // rites and tests >= 2; plain "have" counts every card.
        string[] parts = key.Split('.', 3);
        bool includeRiteCards = string.Equals(
            parts[0],
            "have",
            StringComparison.Ordinal);
        int cardId = 0;
        // A card id part that is zero, signed or not digits makes the whole condition Unsupported.
        if (parts.Length >= 2 && !TryParsePositiveInt(parts[1], out cardId))
        {
            return ConditionEvaluation.Unsupported;
        }

        string cardTag = parts.Length == 3 ? parts[2] : string.Empty;
        return FromBoolean(Compare(
            state.CountCards(includeRiteCards, cardId, cardTag),
            amount,
            comparison));
    }

    /// <summary>
    /// Two-character operators are tested before single ones so "&gt;=" is not read as "=" and
    /// "&lt;&gt;" not as "&gt;". Only one suffix is removed, and a key with none keeps
    /// GreaterOrEqual: "rare" and "rare&gt;=" give the same test.
    /// </summary>
    private static NumericComparison RemoveComparisonSuffix(ref string key)
    {
        (string Symbol, NumericComparison Operator)[] operators =
        [
            (">=", NumericComparison.GreaterOrEqual),
            ("<=", NumericComparison.LessOrEqual),
            ("<>", NumericComparison.NotEqual),
            ("!=", NumericComparison.NotEqual),
            ("=", NumericComparison.Equal),
            (">", NumericComparison.Greater),
            ("<", NumericComparison.Less)
        ];

        foreach ((string symbol, NumericComparison value) in operators)
        {
            if (key.EndsWith(symbol, StringComparison.Ordinal))
            {
                key = key[..^symbol.Length];
                return value;
            }
        }

        return NumericComparison.GreaterOrEqual;
    }

    private static bool Compare(
        int actual,
        int expected,
        NumericComparison comparison)
    {
        return comparison switch
        {
            NumericComparison.Equal => actual == expected,
            NumericComparison.NotEqual => actual != expected,
            NumericComparison.Less => actual < expected,
            NumericComparison.Greater => actual > expected,
            NumericComparison.LessOrEqual => actual <= expected,
            NumericComparison.GreaterOrEqual => actual >= expected,
            _ => false
        };
    }

    /// <summary>
    /// A single integer, or integer string, is tested once. An array returns True at its first
    /// matching item; a non-integer item reached before any match makes it Unsupported, and an
    /// empty or unmatched array gives False. Any other JSON kind is Unsupported.
    /// </summary>
    private static ConditionEvaluation MatchAnyInt(
        JsonElement value,
        Func<int, bool> predicate)
    {
        if (TryReadInt(value, out int single))
        {
            return FromBoolean(predicate(single));
        }

        if (value.ValueKind != JsonValueKind.Array)
        {
            return ConditionEvaluation.Unsupported;
        }

        foreach (JsonElement item in value.EnumerateArray())
        {
            if (!TryReadInt(item, out int candidate))
            {
                return ConditionEvaluation.Unsupported;
            }

            if (predicate(candidate))
            {
                return ConditionEvaluation.True;
            }
        }

        return ConditionEvaluation.False;
    }

    /// <summary>
    /// Same rules as MatchAnyInt, applied to string values.
    /// </summary>
    private static ConditionEvaluation MatchAnyString(
        JsonElement value,
        Func<string, bool> predicate)
    {
        if (value.ValueKind == JsonValueKind.String)
        {
            return FromBoolean(predicate(value.GetString() ?? string.Empty));
        }

        if (value.ValueKind != JsonValueKind.Array)
        {
            return ConditionEvaluation.Unsupported;
        }

        foreach (JsonElement item in value.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.String)
            {
                return ConditionEvaluation.Unsupported;
            }

            if (predicate(item.GetString() ?? string.Empty))
            {
                return ConditionEvaluation.True;
            }
        }

        return ConditionEvaluation.False;
    }

    /// <summary>
    /// Accepts JSON numbers that fit an int and strings holding integer text, with a sign and
    /// surrounding spaces allowed; 2.5 or values beyond int range fail, "-3" gives -3.
    /// </summary>
    private static bool TryReadInt(
        JsonElement value,
        out int result)
    {
        if (value.ValueKind == JsonValueKind.Number
            && value.TryGetInt32(out result))
        {
            return true;
        }

        if (value.ValueKind == JsonValueKind.String
            && int.TryParse(
                value.GetString(),
                System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture,
                out result))
        {
            return true;
        }

        result = 0;
        return false;
    }

    /// <summary>
    /// NumberStyles.None allows digits only, so "+5", " 5" and "0" all fail.
    /// </summary>
    private static bool TryParsePositiveInt(string text, out int value)
    {
        return int.TryParse(
                text,
                System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture,
                out value)
            && value > 0;
    }

    private static ConditionEvaluation Invert(ConditionEvaluation evaluation)
    {
        return evaluation switch
        {
            ConditionEvaluation.True => ConditionEvaluation.False,
            ConditionEvaluation.False => ConditionEvaluation.True,
            _ => ConditionEvaluation.Unsupported
        };
    }

    private static ConditionEvaluation FromBoolean(bool value)
    {
        return value ? ConditionEvaluation.True : ConditionEvaluation.False;
    }

    /// <summary>
    /// Checks "result" first, then "action"; only the names of the operations count, not their
    /// values.
    /// </summary>
    private static bool HasEventOperation(JsonElement settlement)
    {
        return HasEventOperation(settlement, "result")
            || HasEventOperation(settlement, "action");
    }

    private static bool HasEventOperation(
        JsonElement settlement,
        string propertyName)
    {
        if (!settlement.TryGetProperty(propertyName, out JsonElement operations)
            || operations.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        // A single rite, loot, event_on or option operation is enough; any other operation name is
        // ignored.
        foreach (JsonProperty operation in operations.EnumerateObject())
        {
            if (operation.Name == "rite"
                || operation.Name == "loot"
                || operation.Name == "event_on"
                || operation.Name == "option")
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Writes one line per classified card with its id and the outcome label chosen in HasEvent.
    /// </summary>
    private void LogClassification(int cardId, string result)
    {
        _diagnostic(
            $"DESKTOP_CARD_CUE_CLASSIFIED card_id={cardId} "
            + $"result={result}");
    }
}
