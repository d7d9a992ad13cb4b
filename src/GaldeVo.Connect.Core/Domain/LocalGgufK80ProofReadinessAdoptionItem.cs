/*
 * Holds one readiness entry as an immutable sealed record. Every property is init-only, so values
 * are fixed when the object is built and can change only through a with-expression copy. Record
 * semantics give value equality across all properties. Each Display attribute supplies the
 * readable label that DataAnnotations-aware consumers show in place of the property name.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalGgufK80ProofReadinessAdoptionItem
{
    [Display(Name = "Code")]
    public string Code { get; init; } = string.Empty;

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = string.Empty;

    [Display(Name = "Is Satisfied")]
    public bool IsSatisfied { get; init; }

    [Display(Name = "Evidence State")]
    public string EvidenceState { get; init; } = string.Empty;

    [Display(Name = "Evidence Identity")]
    public string EvidenceIdentity { get; init; } = string.Empty;

    [Display(Name = "Required Evidence Artifact")]
    public string RequiredEvidenceArtifact { get; init; } = string.Empty;

    [Display(Name = "Expected Native Generation Binary File Name")]
    public string ExpectedNativeGenerationBinaryFileName { get; init; } = string.Empty;

    [Display(Name = "Expected Proof Receipt File Name")]
    public string ExpectedProofReceiptFileName { get; init; } = string.Empty;

    [Display(Name = "Expected Generation Execution Artifact File Name")]
    public string ExpectedGenerationExecutionArtifactFileName { get; init; } = string.Empty;

    [Display(Name = "Authority Boundary")]
    public string AuthorityBoundary { get; init; } = string.Empty;

    [Display(Name = "Blocks Worker Process Launch")]
    public bool BlocksWorkerProcessLaunch { get; init; }

    [Display(Name = "Blocks Model Session Allocation")]
    public bool BlocksModelSessionAllocation { get; init; }

    [Display(Name = "Blocks Prompt Tokenization")]
    public bool BlocksPromptTokenization { get; init; }

    [Display(Name = "Blocks Inference")]
    public bool BlocksInference { get; init; }

    [Display(Name = "Blocks GGUF GPU Inference Claim")]
    public bool BlocksGgufGpuInferenceClaim { get; init; }

    [Display(Name = "Finding")]
    public string Finding { get; init; } = string.Empty;
}
