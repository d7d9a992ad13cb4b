/*
 * Describes one local model download attempt and turns it into user-facing status text.
 * LocalModelDownloadResult holds the outcome, the staging and intake paths, byte counts, hashes,
 * the hardware fit result and the intake processing details.
 * LocalModelCatalogDownloadReadinessProjection decides from a selected catalog entry and an
 * approval flag whether a download may start. LocalModelCatalogDownloadCompletionStatusProjection
 * reads a finished result and picks one status message from its outcome, its manifest acceptance
 * and whether intake processing happened.
 */
using System.Text.Json;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Outcome defaults to Blocked, so a result built without setting it reads as blocked and gets the
/// blocked text from the completion projection.
/// </summary>
public sealed record LocalModelDownloadResult
{
    /// <summary>
    /// Each Display attribute only supplies a label for the property; it adds no validation.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }
    [System.ComponentModel.DataAnnotations.Display(Name = "Outcome")]
    public LocalModelDownloadOutcome Outcome { get; init; } = LocalModelDownloadOutcome.Blocked;
    [System.ComponentModel.DataAnnotations.Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;
    [System.ComponentModel.DataAnnotations.Display(Name = "Boundary")]
    public LocalModelCatalogBoundary Boundary { get; init; } = new();
    [System.ComponentModel.DataAnnotations.Display(Name = "Download Stage Directory")]
    public string DownloadStageDirectory { get; init; } = string.Empty;
    [System.ComponentModel.DataAnnotations.Display(Name = "Intake Directory")]
    public string IntakeDirectory { get; init; } = string.Empty;
    [System.ComponentModel.DataAnnotations.Display(Name = "Partial Path")]
    public string PartialPath { get; init; } = string.Empty;
    [System.ComponentModel.DataAnnotations.Display(Name = "Stage Manifest Path")]
    public string StageManifestPath { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to false, and the completion projection needs it true before it reports that intake
    /// processing began.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Stage Manifest Accepted")]
    public bool StageManifestAccepted { get; init; }
    [System.ComponentModel.DataAnnotations.Display(Name = "Intake Artifact Path")]
    public string IntakeArtifactPath { get; init; } = string.Empty;
    [System.ComponentModel.DataAnnotations.Display(Name = "Intake Ledger Path")]
    public string IntakeLedgerPath { get; init; } = string.Empty;
    [System.ComponentModel.DataAnnotations.Display(Name = "Intake Run ID")]
    public string IntakeRunId { get; init; } = string.Empty;
    [System.ComponentModel.DataAnnotations.Display(Name = "Intake Registry SHA 256")]
    public string IntakeRegistrySha256 { get; init; } = string.Empty;
    [System.ComponentModel.DataAnnotations.Display(Name = "Intake Run Receipt SHA 256")]
    public string IntakeRunReceiptSha256 { get; init; } = string.Empty;
    [System.ComponentModel.DataAnnotations.Display(Name = "Bytes Downloaded")]
    public long BytesDownloaded { get; init; }
    [System.ComponentModel.DataAnnotations.Display(Name = "Bytes Staged")]
    public long BytesStaged { get; init; }
    [System.ComponentModel.DataAnnotations.Display(Name = "Resumed")]
    public bool Resumed { get; init; }
    [System.ComponentModel.DataAnnotations.Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;
    /// <summary>
    /// Stays false unless a producer sets it explicitly.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }
    [System.ComponentModel.DataAnnotations.Display(Name = "Hardware Fit Result")]
    public LocalModelHardwareFitResult HardwareFitResult { get; init; } = new();
    [System.ComponentModel.DataAnnotations.Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
    [System.ComponentModel.DataAnnotations.Display(Name = "Intake Processing Result")]
    public LocalModelIntakeProcessResult? IntakeProcessingResult { get; init; }
    [System.ComponentModel.DataAnnotations.Display(Name = "Intake Processing Evidence")]
    public LocalModelDownloadIntakeProcessingEvidence IntakeProcessingEvidence { get; init; } = new();
}

public sealed record LocalModelCatalogDownloadReadinessProjection
{
    [System.ComponentModel.DataAnnotations.Display(Name = "Can Download Catalog Entry")]
    public bool CanDownloadCatalogEntry { get; init; }
    [System.ComponentModel.DataAnnotations.Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    /// <summary>
    /// The checks run in a fixed order: the selection first, then approval. A null entry with
    /// approval set still returns the selection message, and only when both checks pass is
    /// CanDownloadCatalogEntry true.
    /// </summary>
    public static LocalModelCatalogDownloadReadinessProjection Create(
        LocalModelCatalogEntry? selectedCatalogEntry,
        bool userApprovedDownload)
    {
        if (selectedCatalogEntry is null)
        {
            // CanDownloadCatalogEntry is left at its default of false in this early return and the
            // next one.
            return new LocalModelCatalogDownloadReadinessProjection
            {
                StatusText = "Select a catalog entry before staging a model download."
            };
        }

        if (!userApprovedDownload)
        {
            return new LocalModelCatalogDownloadReadinessProjection
            {
                StatusText = "Check local model download approval before staging a catalog entry."
            };
        }

        return new LocalModelCatalogDownloadReadinessProjection
        {
            CanDownloadCatalogEntry = true,
            StatusText = "Catalog download readiness passed. Download remains staged into app-local intake with runtime disabled."
        };
    }
}

public sealed record LocalModelCatalogDownloadCompletionStatusProjection
{
    [System.ComponentModel.DataAnnotations.Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    /// <summary>
    /// The branches are tested from the most complete state down, and the first match wins. For
    /// example, Completed with an accepted manifest but no intake signal skips the first branch and
    /// returns the staging-only message.
    /// </summary>
    public static LocalModelCatalogDownloadCompletionStatusProjection Create(LocalModelDownloadResult result)
    {
        // A null result throws ArgumentNullException instead of producing a status.
        ArgumentNullException.ThrowIfNull(result);

        // Either signal is enough. A null IntakeProcessingResult still counts as processed when
        // the evidence flag is true.
        var intakeProcessed = result.IntakeProcessingResult is not null ||
                              result.IntakeProcessingEvidence.IntakeProcessed;
        // All three conditions must hold. Completed with a manifest that was not accepted falls
        // through to the next check.
        if (result.Outcome == LocalModelDownloadOutcome.Completed &&
            result.StageManifestAccepted &&
            intakeProcessed)
        {
            return new LocalModelCatalogDownloadCompletionStatusProjection
            {
                StatusText = "Catalog download entered app-local intake processing. Activation and runtime remain separate evidence gates."
            };
        }

        // Reached when the outcome is Completed but manifest acceptance or the intake signal is
        // missing.
        if (result.Outcome == LocalModelDownloadOutcome.Completed)
        {
            return new LocalModelCatalogDownloadCompletionStatusProjection
            {
                StatusText = "Catalog download completed staging but did not report app-local intake processing. Review catalog download evidence before activation."
            };
        }

        if (result.Outcome == LocalModelDownloadOutcome.Paused)
        {
            return new LocalModelCatalogDownloadCompletionStatusProjection
            {
                StatusText = "Catalog download was paused. Staged partial data remains available for restart."
            };
        }

        if (result.Outcome == LocalModelDownloadOutcome.Cancelled)
        {
            return new LocalModelCatalogDownloadCompletionStatusProjection
            {
                StatusText = "Catalog download was canceled. Staged partial data was removed when possible."
            };
        }

        // This is the fallback for Blocked and for any outcome not matched above, so every such
        // outcome gets the blocked message.
        return new LocalModelCatalogDownloadCompletionStatusProjection
        {
            StatusText = "Catalog download was blocked. Review transfer, stage manifest, and hardware fit status before continuing."
        };
    }
}
