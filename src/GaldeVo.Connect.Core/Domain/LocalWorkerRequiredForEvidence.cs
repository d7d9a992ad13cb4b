/*
 * Builds and checks statements that must start with the exact prefix "Required For ", returning an
 * accepted or rejected record whose properties carry JSON names. CreateStatement yields text that
 * Create will accept whenever the purpose is not blank.
 */
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalWorkerRequiredForEvidence(
    [property: JsonPropertyName("isAccepted")]
    bool IsAccepted,
    [property: JsonPropertyName("requiredFor")]
    string RequiredFor,
    [property: JsonPropertyName("findings")]
    IReadOnlyList<string> Findings)
{
    public const string RequiredForPrefix = "Required For ";

    public static string CreateStatement(string purpose)
    {
        var normalized = purpose.Trim();
        return string.IsNullOrWhiteSpace(normalized)
            ? string.Empty
            : RequiredForPrefix + normalized;
    }

    public static LocalWorkerRequiredForEvidence Create(string? value, string label, string findingPrefix)
    {
        var normalized = value?.Trim() ?? string.Empty;
        var findings = new List<string>();

        if (string.IsNullOrWhiteSpace(normalized))
        {
            findings.Add($"{findingPrefix}: {label} is required.");
        }
        else if (!normalized.StartsWith(RequiredForPrefix, StringComparison.Ordinal))
        {
            findings.Add($"{findingPrefix}: {label} must use Required For wording.");
        }

        // On rejection RequiredFor is set to empty, so only accepted evidence carries the
        // statement text.
        return findings.Count == 0
            ? new LocalWorkerRequiredForEvidence(true, normalized, Array.Empty<string>())
            : new LocalWorkerRequiredForEvidence(false, string.Empty, findings);
    }
}
