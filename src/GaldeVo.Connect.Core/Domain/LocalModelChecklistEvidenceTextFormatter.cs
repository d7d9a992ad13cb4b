/*
 * Builds one-line evidence sentences from checklist rows. Each method keeps the non-blank
 * RequiredFor labels, removes exact duplicates in first-seen order, joins them with semicolons and
 * prefixes a count written in the invariant culture.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.Globalization;

public static class LocalModelChecklistEvidenceTextFormatter
{
    public static string FormatFirstRun(
        IReadOnlyList<LocalModelFirstRunChecklistItem> items)
    {
        ArgumentNullException.ThrowIfNull(items);

        // Example: labels A, A, blank, B give "2 required rows visible; A; B." An empty list gives
        // 0 and nothing before the period.
        var requiredItems = items
            .Select(item => item.RequiredFor)
            .Where(item => !string.IsNullOrWhiteSpace(item))
            .Distinct(StringComparer.Ordinal)
            .ToArray();
        return
            $"Required For First Local Chat Checklist: {requiredItems.Length.ToString(CultureInfo.InvariantCulture)} required rows visible; {string.Join("; ", requiredItems)}.";
    }

    public static string FormatHubRunReadiness(
        IReadOnlyList<LocalModelHubRunReadinessChecklistItem> items)
    {
        ArgumentNullException.ThrowIfNull(items);

        var requiredItems = items
            .Where(item => !string.IsNullOrWhiteSpace(item.RequiredFor))
            .Select(item =>
                $"{item.RequiredFor}={(item.Ready ? "Ready" : "Required Action")}")
            .Distinct(StringComparer.Ordinal)
            .ToArray();
        // The ready and total counts include rows with blank labels, so they can differ from the
        // listed entries. Duplicates are removed on the whole "label=status" text, so one label
        // can appear twice.
        return
            $"Required For Local Run Readiness Checklist: {items.Count(item => item.Ready).ToString(CultureInfo.InvariantCulture)} of {items.Count.ToString(CultureInfo.InvariantCulture)} required gates ready; {string.Join("; ", requiredItems)}.";
    }
}
