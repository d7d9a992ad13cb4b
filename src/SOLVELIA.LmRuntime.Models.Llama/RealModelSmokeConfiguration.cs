/*
 * Holds the inputs and the recorded output of a smoke run against a local GGUF model. The options
 * give the file and prompt to use, how far to go and what to compare against. The artifact records
 * file facts, tokenizer results, per-stage measurements and match outcomes. These types only carry
 * values; nothing here validates or acts on them. Defaults for the schema label, claim status and
 * command identity mean an artifact built without setting them still carries those fields.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using SOLVELIA.LmRuntime.Abstractions;
using SOLVELIA.LmRuntime.Gguf;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// String settings default to non-null values, so reading Prompt, the labels or the gate name never
/// yields null, while the optional paths and AllowedRoot stay null unless set.
/// </summary>
public sealed class RealModelSmokeOptions
{
    [Display(Name="Model Path")] public string ModelPath { get; init; }=string.Empty;
    [Display(Name="Allowed Root")] public string? AllowedRoot { get; init; }
    /// <summary>
    /// No initializer is given, so this is 0 unless set; nothing in this type interprets that
    /// value.
    /// </summary>
    [Display(Name="Maximum File Byte Count")] public long MaximumFileByteCount { get; init; }
    [Display(Name="Compute Model Sha256")] public bool ComputeModelSha256 { get; init; } = true;
    [Display(Name="Prompt")] public string Prompt { get; init; } = "Hello";
    [Display(Name="Stage")] public RealModelSmokeStage Stage { get; init; }
    [Display(Name="Expected Token Identifiers Path")] public string? ExpectedTokenIdsPath { get; init; }
    [Display(Name="Expected One Token Path")] public string? ExpectedOneTokenPath { get; init; }
    /// <summary>
    /// On by default, and paired with EnvironmentGateName below, which supplies the variable name
    /// used for the gate.
    /// </summary>
    [Display(Name="Require Environment Gate")] public bool RequireEnvironmentGate { get; init; } = true;
    [Display(Name="Package Version")] public string PackageVersion { get; init; } = RuntimePackageVersion.Current;
    [Display(Name="Commit Identity")] public string CommitIdentity { get; init; } = "source-archive-no-git-commit";
    [Display(Name="Provenance Label")] public string ProvenanceLabel { get; init; } = "operator-supplied-local-model";
    [Display(Name="License Review Status")] public string LicenseReviewStatus { get; init; } = "not_supplied";
    [Display(Name="Environment Gate Name")] public string EnvironmentGateName { get; init; } = "DRARALOR_LLM_REAL_MODEL_TESTS";
    [Display(Name="Redact Model Path")] public bool RedactModelPath { get; init; }
}

/// <summary>
/// Stage is kept as a string rather than the RealModelSmokeStage enum, so any label can be recorded
/// alongside its measurements.
/// </summary>
public sealed class RealModelSmokeStageEvidence
{
    [Display(Name="Stage")] public string Stage { get; init; } = string.Empty;
    [Display(Name="Elapsed Stopwatch Ticks")] public long ElapsedStopwatchTicks { get; init; }
    [Display(Name="Managed Allocated Byte Count")] public long ManagedAllocatedByteCount { get; init; }
}

/// <summary>
/// Collections default to empty instances, and the nullable members stay null unless set, so an
/// absent hash, token or match result stays distinct from a zero token or a false match.
/// </summary>
public sealed class RealModelSmokeArtifact
{
    [Display(Name="Schema")] public string Schema { get; init; }="solvelia.lmruntime.real-model-smoke.v1";
    [Display(Name="Package Version")] public string PackageVersion { get; init; } = RuntimePackageVersion.Current;
    [Display(Name="Commit Identity")] public string CommitIdentity { get; init; }=string.Empty;
    [Display(Name="Provenance Label")] public string ProvenanceLabel { get; init; }=string.Empty;
    [Display(Name="License Review Status")] public string LicenseReviewStatus { get; init; }=string.Empty;
    [Display(Name="Claim Status")] public string ClaimStatus { get; init; }="generated_review_required";
    [Display(Name="Generated UTC")] public DateTimeOffset GeneratedUtc { get; init; }
    [Display(Name="Model Path")] public string ModelPath { get; init; }=string.Empty;
    [Display(Name="File Byte Count")] public long FileByteCount { get; init; }
    [Display(Name="Model Sha256")] public string? ModelSha256 { get; init; }
    [Display(Name="Gguf Version")] public uint GgufVersion { get; init; }
    [Display(Name="Architecture")] public string Architecture { get; init; }=string.Empty;
    [Display(Name="Alignment")] public uint Alignment { get; init; }
    [Display(Name="Tokenizer Family")] public string? TokenizerFamily { get; init; }
    /// <summary>
    /// Each artifact gets its own new Dictionary, exposed only through the read-only interface.
    /// </summary>
    [Display(Name="Storage Type Counts")] public IReadOnlyDictionary<string,int> StorageTypeCounts { get; init; }=new Dictionary<string,int>();
    [Display(Name="Binding Diagnostics")] public IReadOnlyList<string> BindingDiagnostics { get; init; }=Array.Empty<string>();
    [Display(Name="Prompt Tokens")] public IReadOnlyList<int> PromptTokenIds { get; init; }=Array.Empty<int>();
    [Display(Name="Prompt Sha256")] public string PromptSha256 { get; init; }=string.Empty;
    [Display(Name="Selected Token")] public int? SelectedTokenId { get; init; }
    [Display(Name="Selected Token Text")] public string? SelectedTokenText { get; init; }
    [Display(Name="Stage Evidence")] public IReadOnlyList<RealModelSmokeStageEvidence> StageEvidence { get; init; }=Array.Empty<RealModelSmokeStageEvidence>();
    /// <summary>
    /// Nullable so that "not compared" stays distinct from a comparison that failed; the one-token
    /// flag below works the same way.
    /// </summary>
    [Display(Name="Expected Token Identifiers Matched")] public bool? ExpectedTokenIdsMatched { get; init; }
    [Display(Name="Expected One Token Matched")] public bool? ExpectedOneTokenMatched { get; init; }
    /// <summary>
    /// Success and the completed stage are separate values, so a failed run can still record how
    /// far it got.
    /// </summary>
    [Display(Name="Succeeded")] public bool Succeeded { get; init; }
    [Display(Name="Completed Stage")] public RealModelSmokeStage CompletedStage { get; init; }
    [Display(Name="Unsupported Diagnostics")] public IReadOnlyList<string> UnsupportedDiagnostics { get; init; }=Array.Empty<string>();
    [Display(Name="Command Identity")] public string CommandIdentity { get; init; }="draralor-llm real-model inspect";
    [Display(Name="Environment Variable Names")] public IReadOnlyList<string> EnvironmentVariableNames { get; init; }=Array.Empty<string>();
    [Display(Name="Diagnostics")] public IReadOnlyList<string> Diagnostics { get; init; }=Array.Empty<string>();
}
