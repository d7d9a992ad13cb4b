/*
 * Describes one intake processing run as an immutable record: its identifying hashes and time,
 * counts per disposition, cleanup evidence with the intake paths it cleaned, two permission flags,
 * and the dispositions of each candidate. Each property carries a Display label. Every string,
 * list and nested object defaults to an empty value rather than null, so a record built with only
 * some initializers can still be read in full. LocalModelIntakeLedgerStatusProjection reads the
 * newest of these records to build its summary.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Counts are plain ints with no range check here; the status projection clamps negative values to
/// zero when it reads them.
/// </summary>
public sealed record LocalModelIntakeLedgerRecord
{
    [Display(Name = "Run ID")]
    public string RunId { get; init; } = string.Empty;

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Registry SHA 256")]
    public string RegistrySha256 { get; init; } = string.Empty;

    [Display(Name = "Run Receipt SHA 256")]
    public string RunReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Candidate Count")]
    public int CandidateCount { get; init; }

    [Display(Name = "Processed Count")]
    public int ProcessedCount { get; init; }

    [Display(Name = "Stored Count")]
    public int StoredCount { get; init; }

    [Display(Name = "Already Stored Count")]
    public int AlreadyStoredCount { get; init; }

    [Display(Name = "Processing Blocked Count")]
    public int ProcessingBlockedCount { get; init; }

    [Display(Name = "Skipped Count")]
    public int SkippedCount { get; init; }

    [Display(Name = "Blocked Before Verification Count")]
    public int BlockedBeforeVerificationCount { get; init; }

    [Display(Name = "Needs Sidecar Count")]
    public int NeedsSidecarCount { get; init; }

    [Display(Name = "Metadata Only Count")]
    public int MetadataOnlyCount { get; init; }

    [Display(Name = "Pending Write Count")]
    public int PendingWriteCount { get; init; }

    [Display(Name = "Cleanup Evidence")]
    public LocalModelIntakeCleanupEvidence CleanupEvidence { get; init; } = new();

    [Display(Name = "Cleaned Intake Count")]
    public int CleanedIntakeCount { get; init; }

    [Display(Name = "Cleaned Intake Relative Paths")]
    public IReadOnlyList<string> CleanedIntakeRelativePaths { get; init; } = Array.Empty<string>();

    [Display(Name = "Cleaned Intake File Count")]
    public int CleanedIntakeFileCount { get; init; }

    [Display(Name = "Cleaned Intake File Relative Paths")]
    public IReadOnlyList<string> CleanedIntakeFileRelativePaths { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Both permission flags default to false unless an initializer sets them.
    /// </summary>
    [Display(Name = "Activation Allowed")]
    public bool ActivationAllowed { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Candidates")]
    public IReadOnlyList<LocalModelIntakeLedgerCandidateDisposition> Candidates { get; init; } =
        Array.Empty<LocalModelIntakeLedgerCandidateDisposition>();
}
