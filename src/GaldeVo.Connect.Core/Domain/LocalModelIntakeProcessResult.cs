/*
 * Holds what one intake processing run produced: the paths used, the registry and ledger
 * documents, entries newly processed or already stored, cleanup lists and skipped candidates. The
 * counts are computed from these lists on every read instead of being stored, so they cannot drift
 * from the lists. Two helpers work from the whole result: one finds this run's record in the
 * ledger by timestamp, and one builds receipt evidence from it.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelIntakeProcessResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Scan Snapshot")]
    public LocalModelIntakeSnapshot ScanSnapshot { get; init; } = new();

    [Display(Name = "Content Store Directory")]
    public string ContentStoreDirectory { get; init; } = string.Empty;

    [Display(Name = "Registry Path")]
    public string RegistryPath { get; init; } = string.Empty;

    [Display(Name = "Intake Ledger Path")]
    public string IntakeLedgerPath { get; init; } = string.Empty;

    [Display(Name = "Registry")]
    public LocalModelRegistryDocument Registry { get; init; } = new();

    [Display(Name = "Intake Ledger")]
    public LocalModelIntakeLedgerDocument IntakeLedger { get; init; } = new();

    [Display(Name = "Processed Entries")]
    public IReadOnlyList<LocalModelRegistryEntry> ProcessedEntries { get; init; } =
        Array.Empty<LocalModelRegistryEntry>();

    [Display(Name = "Already Stored Entries")]
    public IReadOnlyList<LocalModelRegistryEntry> AlreadyStoredEntries { get; init; } =
        Array.Empty<LocalModelRegistryEntry>();

    [Display(Name = "Cleanup Evidence")]
    public LocalModelIntakeCleanupEvidence CleanupEvidence { get; init; } = new();

    [Display(Name = "Skipped Candidates")]
    public IReadOnlyList<LocalModelIntakeCandidate> SkippedCandidates { get; init; } =
        Array.Empty<LocalModelIntakeCandidate>();

    [Display(Name = "Cleaned Intake Relative Paths")]
    public IReadOnlyList<string> CleanedIntakeRelativePaths { get; init; } =
        Array.Empty<string>();

    [Display(Name = "Cleaned Intake File Relative Paths")]
    public IReadOnlyList<string> CleanedIntakeFileRelativePaths { get; init; } =
        Array.Empty<string>();

    /// <summary>
    /// Counts only processed entries whose status passes the verified-stored rule, so entries
    /// blocked during verification are left out and StoredCount can be lower than
    /// ProcessedEntries.Count.
    /// </summary>
    [Display(Name = "Stored Count")]
    public int StoredCount => ProcessedEntries.Count(entry =>
        LocalModelRegistryStatusRules.HasVerifiedStoredSnapshot(entry.Status));

    [Display(Name = "Already Stored Count")]
    public int AlreadyStoredCount => AlreadyStoredEntries.Count;

    /// <summary>
    /// Uses the same ProcessedEntries list as StoredCount, re-enumerated on each read and matched
    /// on VerificationBlocked alone.
    /// </summary>
    [Display(Name = "Processing Blocked Count")]
    public int ProcessingBlockedCount => ProcessedEntries.Count(entry =>
        entry.Status == LocalModelRegistryStatus.VerificationBlocked);

    [Display(Name = "Cleaned Intake Count")]
    public int CleanedIntakeCount => CleanedIntakeRelativePaths.Count;

    [Display(Name = "Cleaned Intake File Count")]
    public int CleanedIntakeFileCount => CleanedIntakeFileRelativePaths.Count;

    public LocalModelIntakeLedgerRecord? GetCurrentRunLedgerRecord()
    {
        // Matches ledger records to this run by exact GeneratedUtc equality, where DateTimeOffset
        // compares instants regardless of offset. If several records share that instant, the RunId
        // that sorts last case-insensitively wins, for example "run-b" over "RUN-A". Returns null
        // when no record matches.
        return IntakeLedger.Records
            .Where(record => record.GeneratedUtc == GeneratedUtc)
            .OrderByDescending(record => record.RunId, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();
    }

    public LocalModelIntakeRunReceiptEvidence GetCurrentRunReceiptEvidence()
    {
        return LocalModelIntakeRunReceiptEvidence.FromProcess(this);
    }
}
