/*
 * Tags finding text with a source label that is validated once at construction; Prefix formats one
 * finding and PrefixAll applies it to a batch.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record DisplaySafeFindingSource
{
    public DisplaySafeFindingSource(string label)
    {
        Label = NormalizeLabel(label);
    }

    public string Label { get; }

    public string Prefix(string finding)
    {
        var normalized = (finding ?? string.Empty).Trim();
        // A blank finding yields an empty string; label "Disk" with finding " full " gives "Disk:
        // full".
        return string.IsNullOrWhiteSpace(normalized) ? string.Empty : $"{Label}: {normalized}";
    }

    public IReadOnlyList<string> PrefixAll(IEnumerable<string>? findings)
    {
        // Null input gives an empty array, and blanks and exact duplicates are dropped after
        // prefixing.
        return findings?
            .Select(Prefix)
            .Where(finding => !string.IsNullOrWhiteSpace(finding))
            .Distinct(StringComparer.Ordinal)
            .ToArray()
            ?? Array.Empty<string>();
    }

    private static string NormalizeLabel(string label)
    {
        // Trailing colons are stripped so "Disk:" does not become "Disk:: full".
        var normalized = (label ?? string.Empty).Trim().TrimEnd(':').Trim();
        if (string.IsNullOrWhiteSpace(normalized))
        {
            throw new ArgumentException("Display-safe finding source labels must not be blank.", nameof(label));
        }

        return normalized;
    }
}
