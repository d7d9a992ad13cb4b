/*
 * Holds, as an immutable record, the details of a local model source that intake blocked: where it
 * came from, which intake run made the decision, the block receipt hash and the findings. Nothing
 * here checks values, so the defaults alone give a blocked state.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelConversionBlockedSource
{
    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name = "Relative Path")]
    public string RelativePath { get; init; } = string.Empty;

    [Display(Name = "Source Format")]
    public LocalModelArtifactFormat SourceFormat { get; init; }

    /// <summary>
    /// Defaults to Blocked with a before-verification disposition, so an instance built without
    /// setting these still reads as blocked.
    /// </summary>
    [Display(Name = "Intake Decision")]
    public LocalModelIntakeDecision IntakeDecision { get; init; } =
        LocalModelIntakeDecision.Blocked;

    [Display(Name = "Intake Disposition")]
    public LocalModelIntakeDispositionKind IntakeDisposition { get; init; } =
        LocalModelIntakeDispositionKind.BlockedBeforeVerification;

    [Display(Name = "Source Intake Run ID")]
    public string SourceIntakeRunId { get; init; } = string.Empty;

    [Display(Name = "Source Intake Generated UTC")]
    public DateTimeOffset SourceIntakeGeneratedUtc { get; init; }

    /// <summary>
    /// Sandboxed conversion is required by default, while the two allowance flags below stay false
    /// unless set.
    /// </summary>
    [Display(Name = "Requires Sandboxed Conversion")]
    public bool RequiresSandboxedConversion { get; init; } = true;

    [Display(Name = "Direct Runtime Allowed")]
    public bool DirectRuntimeAllowed { get; init; }

    [Display(Name = "Conversion Execution Allowed")]
    public bool ConversionExecutionAllowed { get; init; }

    [Display(Name = "Allowed Target Formats")]
    public IReadOnlyList<string> AllowedTargetFormats { get; init; } = Array.Empty<string>();

    [Display(Name = "Block Receipt SHA 256")]
    public string BlockReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
