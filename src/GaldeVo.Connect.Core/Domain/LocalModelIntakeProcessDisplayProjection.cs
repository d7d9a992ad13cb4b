/*
 * Turns an intake process result into a one-line status string. The string starts with an optional
 * caller prefix and then lists counts read from the result, its scan snapshot and its intake
 * ledger. Each count is clamped at zero and written with invariant-culture digits.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelIntakeProcessDisplayProjection
{
    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    public static LocalModelIntakeProcessDisplayProjection Create(
        string? prefix,
        LocalModelIntakeProcessResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        // A prefix such as "  Nightly " becomes "Nightly", while null, blank or any text
        // containing "://" is replaced by "Processed intake".
        var visiblePrefix = FormatPrefix(prefix);
        return new LocalModelIntakeProcessDisplayProjection
        {
            StatusText =
                $"{visiblePrefix}: {FormatCount(result.StoredCount)} stored, " +
                $"{FormatCount(result.AlreadyStoredCount)} already stored, " +
                $"{FormatCount(result.CleanedIntakeCount)} artifact(s) and " +
                $"{FormatCount(result.CleanedIntakeFileCount)} file(s) cleaned from intake, " +
                $"{FormatCount(result.ProcessingBlockedCount)} blocked during sidecar verification, " +
                $"{FormatCount(result.ScanSnapshot.PendingWriteCount)} pending write, " +
                $"{FormatCount(result.SkippedCandidates?.Count ?? 0)} skipped. " +
                $"Ledger runs: {FormatCount(result.IntakeLedger.Records?.Count ?? 0)}."
        };
    }

    private static string FormatPrefix(string? prefix)
    {
        var normalized = prefix?.Trim() ?? string.Empty;
        if (normalized.Length == 0 ||
            normalized.Contains("://", StringComparison.OrdinalIgnoreCase))
        {
            return "Processed intake";
        }

        return normalized;
    }

    private static string FormatCount(int value)
    {
        // A negative value such as -3 prints as "0", and the invariant culture keeps the text the
        // same on every locale.
        return Math.Max(0, value).ToString(CultureInfo.InvariantCulture);
    }
}
