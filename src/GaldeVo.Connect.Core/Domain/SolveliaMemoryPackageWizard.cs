/*
 * Immutable result records for a memory package wizard: a package preview, the preparation of an
 * export capture, and the completion of that capture. They hold no logic. Each property carries a
 * DataAnnotations Display name, which serves as its label for metadata-driven display. Each record
 * defaults Outcome to Blocked and its strings and Findings to empty values. The completion record
 * nests a preview result.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Record equality compares Findings and Candidate by reference, so two previews holding equal but
/// separate lists are not equal.
/// </summary>
public sealed record SolveliaMemoryPackagePreviewResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Intake Directory")]
    public string IntakeDirectory { get; init; } = string.Empty;

    [Display(Name = "Outcome")]
    public SolveliaMemoryPackageOutcome Outcome { get; init; } = SolveliaMemoryPackageOutcome.Blocked;

    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    [Display(Name = "Candidate")]
    public SolveliaMemoryPackageCandidate? Candidate { get; init; }

    [Display(Name = "Ready For Import Approval")]
    public bool ReadyForImportApproval { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Auto Export Allowed")]
    public bool AutoExportAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}

/// <summary>
/// Describes where an export is expected to land, through IntakeDirectory, TargetPath and FileName,
/// before any file exists. It has no size or hash fields.
/// </summary>
public sealed record SolveliaWizardExportCapturePrepareResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Outcome")]
    public SolveliaMemoryPackageOutcome Outcome { get; init; } = SolveliaMemoryPackageOutcome.Blocked;

    [Display(Name = "Intake Directory")]
    public string IntakeDirectory { get; init; } = string.Empty;

    [Display(Name = "Target Path")]
    public string TargetPath { get; init; } = string.Empty;

    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    [Display(Name = "Browser Download UI Suppressed")]
    public bool BrowserDownloadUiSuppressed { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Auto Export Allowed")]
    public bool AutoExportAllowed { get; init; }

    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}

public sealed record SolveliaWizardExportCaptureCompleteResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Outcome")]
    public SolveliaMemoryPackageOutcome Outcome { get; init; } = SolveliaMemoryPackageOutcome.Blocked;

    [Display(Name = "Intake Directory")]
    public string IntakeDirectory { get; init; } = string.Empty;

    [Display(Name = "Captured Path")]
    public string CapturedPath { get; init; } = string.Empty;

    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to zero, the same value an empty file would report, so check ExportCaptured before
    /// trusting it.
    /// </summary>
    [Display(Name = "Captured Size Bytes")]
    public long CapturedSizeBytes { get; init; }

    [Display(Name = "Captured SHA 256")]
    public string CapturedSha256 { get; init; } = string.Empty;

    [Display(Name = "Export Captured")]
    public bool ExportCaptured { get; init; }

    [Display(Name = "Ready For Import Approval")]
    public bool ReadyForImportApproval { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Auto Export Allowed")]
    public bool AutoExportAllowed { get; init; }

    [Display(Name = "Preview")]
    public SolveliaMemoryPackagePreviewResult? Preview { get; init; }

    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
