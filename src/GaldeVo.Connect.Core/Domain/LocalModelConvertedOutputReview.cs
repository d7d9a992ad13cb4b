/*
 * Turns converted-output intake results into read-only records that carry status text for display.
 * The review projection reduces a review result to trimmed evidence fields and two status
 * sentences, and it shows blank or URL-like tokens as "missing". The readiness projection allows
 * stage/process only for a non-empty path without "://" and only with user approval. The
 * completion projection reports acceptance or blocking, based only on the stage/process result's
 * derived `IntakeProcessAccepted` flag.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelConvertedOutputReviewDisplayProjection
{
    [Display(Name = "Ready For Intake Review")]
    public bool ReadyForIntakeReview { get; init; }

    [Display(Name = "Selected File Name")]
    public string SelectedFileName { get; init; } = "none recorded";

    [Display(Name = "Output SHA 256")]
    public string OutputSha256 { get; init; } = string.Empty;

    [Display(Name = "Target Format")]
    public string TargetFormat { get; init; } = string.Empty;

    [Display(Name = "Output Byte Count")]
    public long OutputByteCount { get; init; }

    [Display(Name = "Handoff Status Text")]
    public string HandoffStatusText { get; init; } = string.Empty;

    [Display(Name = "Review Status Text")]
    public string ReviewStatusText { get; init; } = string.Empty;

    /// <summary>
    /// Builds the review sentence from readiness, folder, selected file and folder-stage readiness,
    /// then appends the findings text only when it is non-empty. For example, a ready result with
    /// folder "out", file "model.gguf", folder readiness true and no findings gives "Ready: folder
    /// out; selected artifact model.gguf; folder ready True." Booleans are interpolated as "True"
    /// or "False".
    /// </summary>
    public static LocalModelConvertedOutputReviewDisplayProjection Create(
        LocalModelConvertedOutputIntakeReviewResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        // The file and folder names are masked through `FormatDisplayToken`, while the hash and
        // format below are only trimmed.
        string selectedFileName = FormatDisplayToken(result.HandoffEvidence.OutputFileName);
        string folderName = FormatDisplayToken(result.SourceFolderName);
        string findings = LocalModelFolderReviewDisplayProjection.CreateFindingsText(result.Findings);
        string statusText = $"{(result.ReadyForIntakeReview ? "Ready" : "Blocked")}: folder {folderName}; " +
            $"selected artifact {selectedFileName}; folder ready {result.FolderReview.ReadyForStage}.";
        if (findings.Length > 0)
        {
            statusText = $"{statusText} {findings}";
        }

        return new LocalModelConvertedOutputReviewDisplayProjection
        {
            ReadyForIntakeReview = result.ReadyForIntakeReview,
            SelectedFileName = selectedFileName,
            OutputSha256 = result.HandoffEvidence.OutputSha256.Trim(),
            TargetFormat = result.HandoffEvidence.TargetFormat.Trim(),
            OutputByteCount = Math.Max(0L, result.HandoffEvidence.OutputByteCount),
            HandoffStatusText =
                $"Handoff accepted {result.HandoffEvidence.IsAccepted}; registry bound {result.SourceRegistryBound}; " +
                $"target {FormatDisplayToken(result.HandoffEvidence.TargetFormat)}; runtime allowed {result.RuntimeExecutionAllowed}.",
            ReviewStatusText = statusText
        };
    }

    private static string FormatDisplayToken(string value)
    {
        string trimmed = value.Trim();
        return trimmed.Length == 0 || trimmed.Contains("://", StringComparison.OrdinalIgnoreCase)
            ? "missing"
            : trimmed;
    }
}

/// <summary>
/// Holds the outcome of a converted-output stage/process run. `Stage` and `Process` stay null until
/// those steps produce results, and the two started flags are derived from that.
/// </summary>
public sealed record LocalModelConvertedOutputStageProcessResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Review")]
    public LocalModelConvertedOutputIntakeReviewResult Review { get; init; } = new();

    [Display(Name = "Stage")]
    public LocalModelFolderIntakeStageResult? Stage { get; init; }

    [Display(Name = "Process")]
    public LocalModelIntakeProcessResult? Process { get; init; }

    [Display(Name = "Converted Artifact Target")]
    public LocalModelConvertedOutputIntakeTarget ConvertedArtifactTarget { get; init; } = new();

    [Display(Name = "Converted Artifact Acceptance")]
    public LocalModelConvertedOutputIntakeTargetAcceptance ConvertedArtifactAcceptance { get; init; } = new();

    [Display(Name = "Stage Started")]
    public bool StageStarted => Stage is not null;

    [Display(Name = "Process Started")]
    public bool ProcessStarted => Process is not null;

    [Display(Name = "Intake Process Accepted")]
    public bool IntakeProcessAccepted =>
        Process is not null &&
        Process.ProcessingBlockedCount == 0 &&
        Process.StoredCount + Process.AlreadyStoredCount > 0 &&
        ConvertedArtifactAcceptance.Accepted;

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}

public sealed record LocalModelConvertedOutputStageProcessReadinessProjection
{
    [Display(Name = "Can Stage Process Converted Output")]
    public bool CanStageProcessConvertedOutput { get; init; }

    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    public static LocalModelConvertedOutputStageProcessReadinessProjection Create(
        string convertedOutputFolderPath,
        bool userApprovedStageProcess)
    {
        // A null path is treated as empty. Because the path is checked before approval, an
        // approved request with no usable folder gets the folder-selection message rather than the
        // approval message.
        string trimmedFolderPath = convertedOutputFolderPath?.Trim() ?? string.Empty;
        if (trimmedFolderPath.Length == 0 ||
            trimmedFolderPath.Contains("://", StringComparison.OrdinalIgnoreCase))
        {
            return new LocalModelConvertedOutputStageProcessReadinessProjection
            {
                StatusText = "Select a converted model output folder before stage/process."
            };
        }

        if (!userApprovedStageProcess)
        {
            return new LocalModelConvertedOutputStageProcessReadinessProjection
            {
                StatusText = "Check converted output stage/process approval before copying files into app-local intake."
            };
        }

        // This is the only branch that sets `CanStageProcessConvertedOutput` to true; both early
        // returns leave it false.
        return new LocalModelConvertedOutputStageProcessReadinessProjection
        {
            CanStageProcessConvertedOutput = true,
            StatusText = "Converted output stage/process readiness passed. Copy remains app-local and owner-approved."
        };
    }
}

public sealed record LocalModelConvertedOutputStageProcessCompletionStatusProjection
{
    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    /// <summary>
    /// Throws on a null result. Otherwise it chooses between the two messages using only
    /// `IntakeProcessAccepted`, so a started process that fails any acceptance condition is
    /// reported as blocked.
    /// </summary>
    public static LocalModelConvertedOutputStageProcessCompletionStatusProjection Create(
        LocalModelConvertedOutputStageProcessResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        return new LocalModelConvertedOutputStageProcessCompletionStatusProjection
        {
            StatusText = result.IntakeProcessAccepted
                ? "Converted output entered immutable intake storage. Activation and runtime remain separate evidence gates."
                : "Converted output stage/process was blocked. Review converted output stage/process status before continuing."
        };
    }
}
