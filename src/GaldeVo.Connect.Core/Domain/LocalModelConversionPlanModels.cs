/*
 * Two immutable records describe a local model conversion plan: one holds boundary settings and
 * statement text for the whole plan, the other holds per-entry evidence about one source artifact.
 * Every property is init-only, so values are fixed when an instance is created or copied with a
 * with-expression. Each property carries a Display name for labeling, and neither record contains
 * any logic.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Each permission flag below is a plain bool with no initializer, so a default boundary has all of
/// them false and only an explicit init turns one on.
/// </summary>
public sealed record LocalModelConversionBoundary
{
    [Display(Name = "Plan Relative Path")]
    public string PlanRelativePath { get; init; } = "Models\\Conversion\\local-model-conversion-plan.json";

    [Display(Name = "Conversion Execution Allowed")]
    public bool ConversionExecutionAllowed { get; init; }

    [Display(Name = "Activation Allowed")]
    public bool ActivationAllowed { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    [Display(Name = "Framework Repository Execution Allowed")]
    public bool FrameworkRepositoryExecutionAllowed { get; init; }

    [Display(Name = "Allowed Target Formats")]
    public IReadOnlyList<string> AllowedTargetFormats { get; init; } = ["gguf", "onnx"];

    [Display(Name = "Sandbox Required Source Formats")]
    public IReadOnlyList<string> SandboxRequiredSourceFormats { get; init; } = ["RawFrameworkArtifact", "SourceRepository", "Archive"];

    [Display(Name = "Required Output Sidecars")]
    public IReadOnlyList<string> RequiredOutputSidecars { get; init; } = [".license.json", ".inventory.json"];

    [Display(Name = "Required Proof Statement")]
    public string RequiredProofStatement { get; init; } = "Required For Safetensors Runtime Conversion: immutable source snapshot, matching source sidecars, a separate verified sandbox receipt, and a new GGUF or ONNX output snapshot with license, inventory, revision, hardware fit, and SHA-256 evidence.";

    [Display(Name = "Sandboxed Framework Conversion Statement")]
    public string SandboxedFrameworkConversionStatement { get; init; } = "Required For Raw Framework Conversion: PyTorch, TensorFlow, arbitrary Python, source repositories, and archives stay blocked from direct intake/runtime until a separate verified sandbox produces a new GGUF or ONNX output snapshot with required sidecars.";

    [Display(Name = "Boundary Statement")]
    public string BoundaryStatement { get; init; } = "Safetensors conversion planning records evidence only; it does not run Python, PyTorch, TensorFlow, converters, provider APIs, telemetry, commands, or runtime workers.";
}

/// <summary>
/// String properties default to empty and list properties to empty arrays, so an instance built
/// without initializers has no null members.
/// </summary>
public sealed record LocalModelConversionCandidate
{
    [Display(Name = "Entry ID")]
    public string EntryId { get; init; } = string.Empty;

    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name = "Source Format")]
    public LocalModelArtifactFormat SourceFormat { get; init; }

    [Display(Name = "Source SHA 256")]
    public string SourceSha256 { get; init; } = string.Empty;

    [Display(Name = "Registry Status")]
    public LocalModelRegistryStatus RegistryStatus { get; init; }

    [Display(Name = "Stored Artifact Relative Path")]
    public string StoredArtifactRelativePath { get; init; } = string.Empty;

    [Display(Name = "Stored License Sidecar SHA 256")]
    public string StoredLicenseSidecarSha256 { get; init; } = string.Empty;

    [Display(Name = "Stored Inventory Sidecar SHA 256")]
    public string StoredInventorySidecarSha256 { get; init; } = string.Empty;

    [Display(Name = "Readiness")]
    public LocalModelConversionReadiness Readiness { get; init; }

    /// <summary>
    /// This flag and the two allow flags below default to false when not set.
    /// </summary>
    [Display(Name = "Source Snapshot Healthy")]
    public bool SourceSnapshotHealthy { get; init; }

    [Display(Name = "Direct Runtime Allowed")]
    public bool DirectRuntimeAllowed { get; init; }

    [Display(Name = "Conversion Execution Allowed")]
    public bool ConversionExecutionAllowed { get; init; }

    [Display(Name = "Allowed Target Formats")]
    public IReadOnlyList<string> AllowedTargetFormats { get; init; } = Array.Empty<string>();

    [Display(Name = "Required Evidence")]
    public IReadOnlyList<string> RequiredEvidence { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Hash properties are plain strings, so an empty string means no value was supplied.
    /// </summary>
    [Display(Name = "Plan Receipt SHA 256")]
    public string PlanReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
