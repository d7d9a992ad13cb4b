/*
 * Turns short dogfood answers into the full per-prompt report JSON after checking that they belong
 * to the queued prompt. It accepts three input forms: a keyed compact object, an ultra-compact
 * object marked by a "v" lane-bit string, and a bare list of five pass/fail bits. Each form
 * expands to the same shape. That shape holds five lane pass flags with canned issue text,
 * observed and missing UI signal and evidence names mapped from indexes into the prompt's expected
 * lists, fix recommendations with a default, and the prompt's own next id. Text scanners locate
 * the first balanced JSON object or the first run of five 0/1 digits in free text. The file also
 * keeps state for a full-model run: it swaps cancellation sources and publishes the current prompt
 * and progress figures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.App.ViewModels;

public sealed partial class UxSmokeTestViewModel : ViewModelBase
{
    /// <summary>
    /// Handles the keyed compact form, where every key is required: "p", "next", "f", "c", "find",
    /// "understand", "do", "os", "ms", "oe", "me" and "fix". Wrong shapes throw FormatException and
    /// binding mismatches throw InvalidOperationException. A root that carries "v" is sent to the
    /// ultra-compact path instead.
    /// </summary>
    private static string ExpandCompactDogfoodResponseJson(LocalUiDogfoodPromptQueueItem prompt, string compactJson)
    {
        // The document is disposed on return, so the root element is only used inside this call,
        // including by the ultra-compact expander it delegates to.
        using var document = JsonDocument.Parse(compactJson);
        if (document.RootElement.ValueKind != JsonValueKind.Object)
        {
            throw new FormatException("Compact dogfood response must be a JSON object.");
        }

        var root = document.RootElement;
        // Only the presence of "v" is checked here; its value must be a string of lane bits, which
        // ReadCompactLaneBits enforces later.
        if (root.TryGetProperty("v", out _))
        {
            return ExpandUltraCompactDogfoodResponseJson(prompt, root);
        }

        // Unlike the ultra-compact path, this form accepts no "p" or "this" alias: the id must
        // match the queued prompt exactly, using ordinal comparison.
        var promptId = ReadCompactString(root, "p");
        if (!string.Equals(promptId, prompt.PromptId, StringComparison.Ordinal))
        {
            throw new InvalidOperationException("Compact dogfood response prompt id did not match the queued prompt.");
        }

        var nextPromptId = ReadCompactString(root, "next");
        // The next id may be the queued prompt's real next id or the literal "next", compared
        // case-insensitively.
        ValidateCompactNextPromptId(prompt, nextPromptId);

        var functionalityPass = ReadCompactBool(root, "f");
        var clarityPass = ReadCompactBool(root, "c");
        var easyToFindPass = ReadCompactBool(root, "find");
        var easyToUnderstandPass = ReadCompactBool(root, "understand");
        var easyToDoPass = ReadCompactBool(root, "do");
        // Indexes outside the expected list are dropped. For example, with three expected signals
        // and "os" [0, 7], only signal 0 is reported as observed.
        var observedUiSignals = MapCompactIndexes(prompt.ExpectedUiSignals, ReadCompactIndexes(root, "os"));
        // Every expected signal that is not observed is reported as missing, whatever "ms" lists.
        // With three signals, "os" [0] and "ms" [] the result is signals 1 and 2.
        var missingUiSignals = MapCompactMissingIndexes(prompt.ExpectedUiSignals, ReadCompactIndexes(root, "os"), ReadCompactIndexes(root, "ms"));
        var observedUiEvidenceTargets = MapCompactIndexes(prompt.ExpectedUiEvidenceTargets, ReadCompactIndexes(root, "oe"));
        var missingUiEvidenceTargets = MapCompactMissingIndexes(prompt.ExpectedUiEvidenceTargets, ReadCompactIndexes(root, "oe"), ReadCompactIndexes(root, "me"));
        // The "fix" array must be present, but it may be empty or hold only blank strings; that
        // case falls back to the default text below.
        var fixRecommendations = ReadCompactStringArray(root, "fix");
        if (fixRecommendations.Count == 0)
        {
            // Any failing lane yields a route-specific improvement hint; if all five lanes pass,
            // the prompt is kept as regression coverage.
            fixRecommendations = HasAnyFailedLane(functionalityPass, clarityPass, easyToFindPass, easyToUnderstandPass, easyToDoPass)
                ? new[] { $"Improve {prompt.RouteDisplayName} so the expected action and evidence targets are easier to verify." }
                : new[] { "Keep this prompt as rerunnable regression coverage." };
        }

        // The anonymous member names become the JSON property names as written. nextPromptId comes
        // from the queued prompt rather than the response, which is possible because the response
        // value was already validated or given as the "next" alias.
        return JsonSerializer.Serialize(new
        {
            promptId = prompt.PromptId,
            functionalityPass,
            functionalityIssues = BuildCompactLaneIssue(functionalityPass, "functionality", prompt),
            clarityPass,
            clarityIssues = BuildCompactLaneIssue(clarityPass, "clarity", prompt),
            easyToFindPass,
            easyToFindIssues = BuildCompactLaneIssue(easyToFindPass, "easy-to-find", prompt),
            easyToUnderstandPass,
            easyToUnderstandIssues = BuildCompactLaneIssue(easyToUnderstandPass, "easy-to-understand", prompt),
            easyToDoPass,
            easyToDoIssues = BuildCompactLaneIssue(easyToDoPass, "easy-to-do", prompt),
            observedUiSignals,
            missingUiSignals,
            observedUiEvidenceTargets,
            missingUiEvidenceTargets,
            fixRecommendations,
            nextPromptId = prompt.NextPromptId
        });
    }

    /// <summary>
    /// Expands a bare bit list: the first five bits are the lanes in the order functionality,
    /// clarity, find, understand, do, and any further bits are ignored. With no index data
    /// available, every expected signal and evidence target counts as observed, so both missing
    /// lists are empty and the fix text is always the default.
    /// </summary>
    private static string ExpandBitDogfoodResponseJson(LocalUiDogfoodPromptQueueItem prompt, IReadOnlyList<bool> laneBits)
    {
        if (laneBits.Count < 5)
        {
            throw new FormatException("Compact dogfood lane bit string must include five pass/fail bits.");
        }

        var functionalityPass = laneBits[0];
        var clarityPass = laneBits[1];
        var easyToFindPass = laneBits[2];
        var easyToUnderstandPass = laneBits[3];
        var easyToDoPass = laneBits[4];
        // This builds indexes 0..Count-1, so the mapping below yields the whole expected list.
        var observedUiSignalIndexes = Enumerable.Range(0, prompt.ExpectedUiSignals.Count).ToArray();
        var observedUiEvidenceTargetIndexes = Enumerable.Range(0, prompt.ExpectedUiEvidenceTargets.Count).ToArray();
        var fixRecommendations = HasAnyFailedLane(functionalityPass, clarityPass, easyToFindPass, easyToUnderstandPass, easyToDoPass)
            ? new[] { $"Improve {prompt.RouteDisplayName} so the expected action and evidence targets are easier to verify." }
            : new[] { "Keep this prompt as rerunnable regression coverage." };

        return JsonSerializer.Serialize(new
        {
            promptId = prompt.PromptId,
            functionalityPass,
            functionalityIssues = BuildCompactLaneIssue(functionalityPass, "functionality", prompt),
            clarityPass,
            clarityIssues = BuildCompactLaneIssue(clarityPass, "clarity", prompt),
            easyToFindPass,
            easyToFindIssues = BuildCompactLaneIssue(easyToFindPass, "easy-to-find", prompt),
            easyToUnderstandPass,
            easyToUnderstandIssues = BuildCompactLaneIssue(easyToUnderstandPass, "easy-to-understand", prompt),
            easyToDoPass,
            easyToDoIssues = BuildCompactLaneIssue(easyToDoPass, "easy-to-do", prompt),
            observedUiSignals = MapCompactIndexes(prompt.ExpectedUiSignals, observedUiSignalIndexes),
            missingUiSignals = Array.Empty<string>(),
            observedUiEvidenceTargets = MapCompactIndexes(prompt.ExpectedUiEvidenceTargets, observedUiEvidenceTargetIndexes),
            missingUiEvidenceTargets = Array.Empty<string>(),
            fixRecommendations,
            nextPromptId = prompt.NextPromptId
        });
    }

    /// <summary>
    /// Handles the ultra-compact form. "p" and "next" are optional bindings, and "v" holds the lane
    /// bits. "os" and "oe" are required but may be "*", while "ms", "me" and "fix" may be left out.
    /// </summary>
    private static string ExpandUltraCompactDogfoodResponseJson(LocalUiDogfoodPromptQueueItem prompt, JsonElement root)
    {
        ValidateOptionalCompactPromptId(prompt, root);
        ValidateOptionalCompactNextPromptId(prompt, root);
        var bits = ReadCompactLaneBits(root);
        var functionalityPass = bits[0];
        var clarityPass = bits[1];
        var easyToFindPass = bits[2];
        var easyToUnderstandPass = bits[3];
        var easyToDoPass = bits[4];
        // A "*" value marks every expected signal as observed. For example, with four signals it
        // gives indexes 0, 1, 2, 3.
        var observedUiSignalIndexes = ReadCompactIndexesOrAll(root, "os", prompt.ExpectedUiSignals);
        var missingUiSignalIndexes = ReadOptionalCompactIndexes(root, "ms");
        var observedEvidenceIndexes = ReadCompactIndexesOrAll(root, "oe", prompt.ExpectedUiEvidenceTargets);
        var missingEvidenceIndexes = ReadOptionalCompactIndexes(root, "me");
        var fixRecommendations = ReadOptionalCompactFixes(root);
        if (fixRecommendations.Count == 0)
        {
            fixRecommendations = HasAnyFailedLane(functionalityPass, clarityPass, easyToFindPass, easyToUnderstandPass, easyToDoPass)
                ? new[] { $"Improve {prompt.RouteDisplayName} so the expected action and evidence targets are easier to verify." }
                : new[] { "Keep this prompt as rerunnable regression coverage." };
        }

        return JsonSerializer.Serialize(new
        {
            promptId = prompt.PromptId,
            functionalityPass,
            functionalityIssues = BuildCompactLaneIssue(functionalityPass, "functionality", prompt),
            clarityPass,
            clarityIssues = BuildCompactLaneIssue(clarityPass, "clarity", prompt),
            easyToFindPass,
            easyToFindIssues = BuildCompactLaneIssue(easyToFindPass, "easy-to-find", prompt),
            easyToUnderstandPass,
            easyToUnderstandIssues = BuildCompactLaneIssue(easyToUnderstandPass, "easy-to-understand", prompt),
            easyToDoPass,
            easyToDoIssues = BuildCompactLaneIssue(easyToDoPass, "easy-to-do", prompt),
            observedUiSignals = MapCompactIndexes(prompt.ExpectedUiSignals, observedUiSignalIndexes),
            missingUiSignals = MapCompactMissingIndexes(prompt.ExpectedUiSignals, observedUiSignalIndexes, missingUiSignalIndexes),
            observedUiEvidenceTargets = MapCompactIndexes(prompt.ExpectedUiEvidenceTargets, observedEvidenceIndexes),
            missingUiEvidenceTargets = MapCompactMissingIndexes(prompt.ExpectedUiEvidenceTargets, observedEvidenceIndexes, missingEvidenceIndexes),
            fixRecommendations,
            nextPromptId = prompt.NextPromptId
        });
    }

    /// <summary>
    /// When "p" is absent, no binding check is made. When it is present, it must be a string equal
    /// to the queued id (ordinal) or the alias "p" or "this" (case-insensitive).
    /// </summary>
    private static void ValidateOptionalCompactPromptId(LocalUiDogfoodPromptQueueItem prompt, JsonElement root)
    {
        if (!root.TryGetProperty("p", out var element))
        {
            return;
        }

        if (element.ValueKind != JsonValueKind.String)
        {
            throw new FormatException("Compact dogfood response prompt binding must be a string when present.");
        }

        var promptId = element.GetString() ?? string.Empty;
        if (!string.Equals(promptId, prompt.PromptId, StringComparison.Ordinal)
            && !string.Equals(promptId, "p", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(promptId, "this", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Compact dogfood response prompt id did not match the queued prompt.");
        }
    }

    /// <summary>
    /// Missing "next" skips the check; a non-string value is a format error rather than a mismatch.
    /// </summary>
    private static void ValidateOptionalCompactNextPromptId(LocalUiDogfoodPromptQueueItem prompt, JsonElement root)
    {
        if (!root.TryGetProperty("next", out var element))
        {
            return;
        }

        if (element.ValueKind != JsonValueKind.String)
        {
            throw new FormatException("Compact dogfood response next prompt binding must be a string when present.");
        }

        ValidateCompactNextPromptId(prompt, element.GetString() ?? string.Empty);
    }

    /// <summary>
    /// The shared next-id rule for both object forms: the id must equal the queued prompt's next id
    /// exactly, or be the word "next" in any case.
    /// </summary>
    private static void ValidateCompactNextPromptId(LocalUiDogfoodPromptQueueItem prompt, string nextPromptId)
    {
        if (!string.Equals(nextPromptId, prompt.NextPromptId, StringComparison.Ordinal)
            && !string.Equals(nextPromptId, "next", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Compact dogfood response next prompt id did not match the queued prompt.");
        }
    }

    /// <summary>
    /// Reads "v", trims surrounding whitespace, and requires the first five characters to be '1' or
    /// '0'; anything after them is ignored. For example, "10110x" gives true, false, true, true,
    /// false.
    /// </summary>
    private static IReadOnlyList<bool> ReadCompactLaneBits(JsonElement root)
    {
        var text = ReadCompactString(root, "v").Trim();
        if (text.Length < 5)
        {
            throw new FormatException("Compact dogfood response lane bit string must include five pass/fail bits.");
        }

        var result = new List<bool>(5);
        for (var index = 0; index < 5; index++)
        {
            result.Add(text[index] switch
            {
                '1' => true,
                '0' => false,
                _ => throw new FormatException("Compact dogfood response lane bit string must use only 1 or 0.")
            });
        }

        return result;
    }

    /// <summary>
    /// Finds the first '{' and returns the text up to its matching '}', counting nested braces but
    /// ignoring any inside quoted strings. For example, 'see {"a":"}"} end' yields '{"a":"}"}'. If
    /// no brace closes the object, it returns false with an empty result.
    /// </summary>
    private static bool TryExtractFirstJsonObject(string text, out string json)
    {
        json = string.Empty;
        var objectStart = -1;
        var depth = 0;
        var inString = false;
        var escaped = false;

        for (var index = 0; index < text.Length; index++)
        {
            var ch = text[index];
            // Text before the first brace is skipped without tracking quotes, so the first '{'
            // anywhere starts the object.
            if (objectStart < 0)
            {
                if (ch == '{')
                {
                    objectStart = index;
                    depth = 1;
                }
                continue;
            }

            if (inString)
            {
                // A backslash marks the next character as escaped, so \" inside a string does not
                // end it.
                if (escaped)
                {
                    escaped = false;
                    continue;
                }

                if (ch == '\\')
                {
                    escaped = true;
                    continue;
                }

                if (ch == '"')
                {
                    inString = false;
                }

                continue;
            }

            if (ch == '"')
            {
                inString = true;
                continue;
            }

            if (ch == '{')
            {
                depth++;
                continue;
            }

            if (ch == '}')
            {
                depth--;
                if (depth == 0)
                {
                    json = text[objectStart..(index + 1)];
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The property must exist with string kind; a number or null throws FormatException, not a
    /// conversion error.
    /// </summary>
    private static string ReadCompactString(JsonElement root, string propertyName)
    {
        if (!root.TryGetProperty(propertyName, out var element) || element.ValueKind != JsonValueKind.String)
        {
            throw new FormatException($"Compact dogfood response is missing string property '{propertyName}'.");
        }

        return element.GetString() ?? string.Empty;
    }

    /// <summary>
    /// Only JSON true and false are accepted; the strings "true" and 1 are rejected.
    /// </summary>
    private static bool ReadCompactBool(JsonElement root, string propertyName)
    {
        if (!root.TryGetProperty(propertyName, out var element)
            || element.ValueKind is not (JsonValueKind.True or JsonValueKind.False))
        {
            throw new FormatException($"Compact dogfood response is missing boolean property '{propertyName}'.");
        }

        return element.GetBoolean();
    }

    /// <summary>
    /// Requires the property to be an array of non-negative Int32 values. Duplicates are dropped
    /// while first-seen order is kept, so [2, 0, 2] becomes [2, 0]. Values too large for Int32 and
    /// fractions fail TryGetInt32 and throw.
    /// </summary>
    private static IReadOnlyList<int> ReadCompactIndexes(JsonElement root, string propertyName)
    {
        if (!root.TryGetProperty(propertyName, out var element) || element.ValueKind != JsonValueKind.Array)
        {
            throw new FormatException($"Compact dogfood response is missing integer array property '{propertyName}'.");
        }

        var indexes = new List<int>();
        foreach (var value in element.EnumerateArray())
        {
            if (value.ValueKind != JsonValueKind.Number || !value.TryGetInt32(out var index) || index < 0)
            {
                throw new FormatException($"Compact dogfood response property '{propertyName}' must contain non-negative integer indexes.");
            }

            if (!indexes.Contains(index))
            {
                indexes.Add(index);
            }
        }

        return indexes;
    }

    /// <summary>
    /// A missing property throws. The string "*" expands to every index, while any other string
    /// goes on to the array reader, which rejects it.
    /// </summary>
    private static IReadOnlyList<int> ReadCompactIndexesOrAll(JsonElement root, string propertyName, IReadOnlyList<string> values)
    {
        if (!root.TryGetProperty(propertyName, out var element))
        {
            throw new FormatException($"Compact dogfood response is missing index property '{propertyName}'.");
        }

        if (element.ValueKind == JsonValueKind.String
            && string.Equals(element.GetString(), "*", StringComparison.Ordinal))
        {
            return Enumerable.Range(0, values.Count).ToArray();
        }

        return ReadCompactIndexArray(element, propertyName);
    }

    /// <summary>
    /// An absent property means no indexes; a present one must be a valid index array.
    /// </summary>
    private static IReadOnlyList<int> ReadOptionalCompactIndexes(JsonElement root, string propertyName)
    {
        if (!root.TryGetProperty(propertyName, out var element))
        {
            return Array.Empty<int>();
        }

        return ReadCompactIndexArray(element, propertyName);
    }

    /// <summary>
    /// Applies the same rules as ReadCompactIndexes to an element that has already been fetched:
    /// non-negative Int32 only, and duplicates removed in first-seen order.
    /// </summary>
    private static IReadOnlyList<int> ReadCompactIndexArray(JsonElement value, string propertyName)
    {
        if (value.ValueKind != JsonValueKind.Array)
        {
            throw new FormatException($"Compact dogfood response property '{propertyName}' must be an integer array.");
        }

        var indexes = new List<int>();
        foreach (var item in value.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.Number || !item.TryGetInt32(out var index) || index < 0)
            {
                throw new FormatException($"Compact dogfood response property '{propertyName}' must contain non-negative integer indexes.");
            }

            if (!indexes.Contains(index))
            {
                indexes.Add(index);
            }
        }

        return indexes;
    }

    /// <summary>
    /// Non-string items throw, while blank strings are skipped and the rest are trimmed, so ["  a
    /// ", ""] becomes ["a"].
    /// </summary>
    private static IReadOnlyList<string> ReadCompactStringArray(JsonElement root, string propertyName)
    {
        if (!root.TryGetProperty(propertyName, out var element) || element.ValueKind != JsonValueKind.Array)
        {
            throw new FormatException($"Compact dogfood response is missing string array property '{propertyName}'.");
        }

        var values = new List<string>();
        foreach (var item in element.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.String)
            {
                throw new FormatException($"Compact dogfood response property '{propertyName}' must contain strings.");
            }

            var value = item.GetString();
            if (!string.IsNullOrWhiteSpace(value))
            {
                values.Add(value.Trim());
            }
        }

        return values;
    }

    /// <summary>
    /// "fix" may be absent, a single string or an array of strings. A blank single string or an
    /// array of blanks gives an empty list, which makes the caller use the default text.
    /// </summary>
    private static IReadOnlyList<string> ReadOptionalCompactFixes(JsonElement root)
    {
        if (!root.TryGetProperty("fix", out var element))
        {
            return Array.Empty<string>();
        }

        if (element.ValueKind == JsonValueKind.String)
        {
            var value = element.GetString();
            return string.IsNullOrWhiteSpace(value)
                ? Array.Empty<string>()
                : new[] { value.Trim() };
        }

        if (element.ValueKind != JsonValueKind.Array)
        {
            throw new FormatException("Compact dogfood response property 'fix' must be a string or string array.");
        }

        var values = new List<string>();
        foreach (var item in element.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.String)
            {
                throw new FormatException("Compact dogfood response property 'fix' must contain strings.");
            }

            var value = item.GetString();
            if (!string.IsNullOrWhiteSpace(value))
            {
                values.Add(value.Trim());
            }
        }

        return values;
    }

    /// <summary>
    /// Returns the first five characters of the first unbroken run of at least five '0' or '1'
    /// characters. Any other character, including a space or '2', resets the run. For example,
    /// "1101 11011" skips the four-character run and yields 1, 1, 0, 1, 1.
    /// </summary>
    private static bool TryExtractCompactLaneBits(string text, out IReadOnlyList<bool> bits)
    {
        bits = Array.Empty<bool>();
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        var runStart = -1;
        var runLength = 0;
        for (var index = 0; index < text.Length; index++)
        {
            var bit = text[index];
            if (bit is '0' or '1')
            {
                if (runStart < 0)
                {
                    runStart = index;
                    runLength = 0;
                }

                runLength++;
                if (runLength >= 5)
                {
                    bits = text.Substring(runStart, 5).Select(bit => bit == '1').ToArray();
                    return true;
                }
            }
            else
            {
                runStart = -1;
                runLength = 0;
            }
        }

        return false;
    }

    /// <summary>
    /// Drops out-of-range indexes, maps the rest to values in index order, then removes repeated
    /// strings using ordinal comparison. For example, values [a, b] and indexes [1, 5, 0, 1] give
    /// [b, a].
    /// </summary>
    private static IReadOnlyList<string> MapCompactIndexes(IReadOnlyList<string> values, IReadOnlyList<int> indexes)
    {
        return indexes
            .Where(index => index >= 0 && index < values.Count)
            .Select(index => values[index])
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// The result holds every in-range expected index that was not observed, sorted ascending, so
    /// each expected index ends up either observed or missing. For example, values [a, b, c] with
    /// observed [1] give [a, c].
    /// </summary>
    private static IReadOnlyList<string> MapCompactMissingIndexes(
        IReadOnlyList<string> values,
        IReadOnlyList<int> observedIndexes,
        IReadOnlyList<int> missingIndexes)
    {
        var observed = observedIndexes.Where(index => index >= 0 && index < values.Count).ToHashSet();
        var missing = missingIndexes.Where(index => index >= 0 && index < values.Count && !observed.Contains(index)).ToHashSet();
        for (var index = 0; index < values.Count; index++)
        {
            if (!observed.Contains(index))
            {
                missing.Add(index);
            }
        }

        return missing
            .OrderBy(index => index)
            .Select(index => values[index])
            .ToList();
    }

    /// <summary>
    /// A passing lane gets "none"; a failing lane gets a sentence naming the lane and the prompt's
    /// route.
    /// </summary>
    private static string BuildCompactLaneIssue(
        bool passed,
        string laneName,
        LocalUiDogfoodPromptQueueItem prompt)
    {
        return passed
            ? "none"
            : $"Improve {laneName} on {prompt.RouteDisplayName} so the expected action is clear and the listed evidence targets are easy to verify.";
    }

    /// <summary>
    /// The same any-lane-failed test as HasFailedDogfoodLane, applied to loose flags before a
    /// result record exists.
    /// </summary>
    private static bool HasAnyFailedLane(
        bool functionalityPass,
        bool clarityPass,
        bool easyToFindPass,
        bool easyToUnderstandPass,
        bool easyToDoPass)
    {
        return !functionalityPass || !clarityPass || !easyToFindPass || !easyToUnderstandPass || !easyToDoPass;
    }

    private static bool HasFailedDogfoodLane(LocalUiDogfoodPromptRunItemResult result)
    {
        return !result.FunctionalityPass
            || !result.ClarityPass
            || !result.EasyToFindPass
            || !result.EasyToUnderstandPass
            || !result.EasyToDoPass;
    }

    /// <summary>
    /// Matches the listed exception types and any type derived from them. The expanders in this
    /// file throw FormatException and InvalidOperationException.
    /// </summary>
    private static bool IsReturnedPromptReportImportException(Exception exception)
    {
        return exception is ArgumentException
            or FormatException
            or InvalidOperationException
            or IOException
            or UnauthorizedAccessException;
    }

    /// <summary>
    /// Fixed guidance text that lists every field of the expanded report shape and the rules for
    /// failed lanes.
    /// </summary>
    private static string BuildReturnedPromptReportImportFailureNextAction()
    {
        return "Fix the returned report so every prompt line includes promptId, functionalityPass/functionalityIssues, clarityPass/clarityIssues, easyToFindPass/easyToFindIssues, easyToUnderstandPass/easyToUnderstandIssues, easyToDoPass/easyToDoIssues, observedUiSignals, missingUiSignals, observedUiEvidenceTargets, missingUiEvidenceTargets, fixRecommendations, and nextPromptId; every expected UI signal and evidence target must be listed as observed or missing; every failed lane needs concrete issue text and cannot say none, n/a, ok, passed, or blank; then import again.";
    }

    /// <summary>
    /// Disposes the previous source before replacing it; the new source is both stored and returned
    /// to the caller's run.
    /// </summary>
    private CancellationTokenSource ResetFullModelDogfoodCancellation()
    {
        activeFullModelDogfoodCancellation?.Dispose();
        activeFullModelDogfoodCancellation = new CancellationTokenSource();
        return activeFullModelDogfoodCancellation;
    }

    /// <summary>
    /// The field is cleared only if it still holds this run's source, so a finishing older run
    /// cannot clear a newer run's source. The passed source is always disposed.
    /// </summary>
    private void DisposeFullModelDogfoodCancellation(CancellationTokenSource runCancellation)
    {
        if (ReferenceEquals(activeFullModelDogfoodCancellation, runCancellation))
        {
            activeFullModelDogfoodCancellation = null;
        }

        runCancellation.Dispose();
    }

    private void SetFullModelCurrentPrompt(LocalUiDogfoodPromptQueueItem prompt, int runPosition, int targetCount)
    {
        FullModelCurrentPromptId = prompt.PromptId;
        FullModelCurrentRoute = prompt.RouteDisplayName;
        // The run position is zero-padded to four digits with invariant culture. For example,
        // position 7 of 120 reads "Running prompt 0007 of 120: ...".
        FullModelCurrentPromptStatus = $"Running prompt {runPosition.ToString("0000", CultureInfo.InvariantCulture)} of {targetCount.ToString(CultureInfo.InvariantCulture)}: {prompt.RouteDisplayName}.";
    }

    /// <summary>
    /// A negative target becomes 0, and the completed count is clamped to 0..target. The percent is
    /// rounded to one decimal: 1 of 3 gives 33.3 with 2 remaining, and 5 of 3 gives 100 with 0
    /// remaining.
    /// </summary>
    private void UpdateFullModelPromptProgress(int completedCount, int targetCount)
    {
        var safeTarget = Math.Max(0, targetCount);
        var safeCompleted = safeTarget == 0 ? 0 : Math.Clamp(completedCount, 0, safeTarget);
        FullModelPromptRunTargetCount = safeTarget;
        FullModelPromptRunRemainingCount = Math.Max(0, safeTarget - safeCompleted);
        FullModelPromptRunProgressPercent = safeTarget == 0
            ? 0
            : Math.Round(safeCompleted * 100d / safeTarget, 1);
    }
}
