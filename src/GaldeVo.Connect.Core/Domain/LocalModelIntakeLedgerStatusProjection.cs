/*
 * Condenses a ledger's run records into a display summary of its newest run. Create picks the
 * latest record, copies its hashes and selected counts, and composes a one-line status sentence.
 * The helpers clamp negative counts to zero and replace empty run IDs, or those containing "://",
 * with "missing".
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelIntakeLedgerStatusProjection
{
    public const string NoRunsStatus = "No intake processing runs have been recorded.";

    [Display(Name = "Run Count")]
    public int RunCount { get; init; }

    [Display(Name = "Has Latest Run")]
    public bool HasLatestRun { get; init; }

    [Display(Name = "Latest Run ID")]
    public string LatestRunId { get; init; } = string.Empty;

    [Display(Name = "Latest Registry SHA 256")]
    public string LatestRegistrySha256 { get; init; } = string.Empty;

    [Display(Name = "Latest Run Receipt SHA 256")]
    public string LatestRunReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Already Stored Count")]
    public int AlreadyStoredCount { get; init; }

    [Display(Name = "Cleaned Intake Count")]
    public int CleanedIntakeCount { get; init; }

    [Display(Name = "Cleaned Intake File Count")]
    public int CleanedIntakeFileCount { get; init; }

    /// <summary>
    /// Stays at NoRunsStatus when the ledger has no records, because the empty-ledger branch sets
    /// only RunCount.
    /// </summary>
    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = NoRunsStatus;

    public static LocalModelIntakeLedgerStatusProjection Create(LocalModelIntakeLedgerDocument ledger)
    {
        ArgumentNullException.ThrowIfNull(ledger);

        // A null record list is treated as empty, which gives RunCount 0.
        var records = ledger.Records ?? Array.Empty<LocalModelIntakeLedgerRecord>();
        // The newest GeneratedUtc wins, and equal times fall back to the RunId that sorts last
        // ignoring case, so "run-a" and "RUN-B" at the same instant yield "RUN-B".
        var latest = records
            .OrderByDescending(static record => record.GeneratedUtc)
            .ThenByDescending(static record => record.RunId, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();

        if (latest is null)
        {
            return new LocalModelIntakeLedgerStatusProjection()
            {
                RunCount = records.Count
            };
        }

        // RunCount covers all records, while every other field comes from the latest record only;
        // the hashes are trimmed but not passed through FormatDisplayToken. StatusText also
        // reports StoredCount, ProcessingBlockedCount, PendingWriteCount and SkippedCount, which
        // have no fields of their own, and prints the runtime flag as True or False.
        return new LocalModelIntakeLedgerStatusProjection()
        {
            RunCount = records.Count,
            HasLatestRun = true,
            LatestRunId = FormatDisplayToken(latest.RunId),
            LatestRegistrySha256 = latest.RegistrySha256.Trim(),
            LatestRunReceiptSha256 = latest.RunReceiptSha256.Trim(),
            AlreadyStoredCount = ClampCount(latest.AlreadyStoredCount),
            CleanedIntakeCount = ClampCount(latest.CleanedIntakeCount),
            CleanedIntakeFileCount = ClampCount(latest.CleanedIntakeFileCount),
            StatusText =
                $"Latest intake run {FormatDisplayToken(latest.RunId)}: {FormatCount(latest.StoredCount)} stored, " +
                $"{FormatCount(latest.AlreadyStoredCount)} already stored, {FormatCount(latest.CleanedIntakeCount)} artifact(s) and {FormatCount(latest.CleanedIntakeFileCount)} file(s) cleaned from intake, {FormatCount(latest.ProcessingBlockedCount)} blocked, " +
                $"{FormatCount(latest.PendingWriteCount)} pending write, {FormatCount(latest.SkippedCount)} skipped; " +
                $"runtime allowed: {latest.RuntimeExecutionAllowed}."
        };
    }

    /// <summary>
    /// Negative counts become zero, so -3 gives 0, while zero and positive values pass through
    /// unchanged.
    /// </summary>
    private static int ClampCount(int value)
    {
        return Math.Max(0, value);
    }

    /// <summary>
    /// Formats with the invariant culture so the digits in the status text do not change with the
    /// current culture.
    /// </summary>
    private static string FormatCount(int value)
    {
        return ClampCount(value).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Trims first, so " run-7 " shows as "run-7" and whitespace-only input counts as empty.
    /// </summary>
    private static string FormatDisplayToken(string value)
    {
        var normalized = value.Trim();
        return normalized.Length == 0 || normalized.Contains("://", StringComparison.OrdinalIgnoreCase)
            ? "missing"
            : normalized;
    }
}
