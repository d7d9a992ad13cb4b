using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// The galdevo.worker.request.v1 object that the app's worker runner writes as one JSON line to a
/// worker's standard input. It carries the prompt in memory only, the reviewed model identity, the
/// receipts that pin the runtime and engine evidence, and the turn's generation settings; the worker
/// checks every part before it loads the model.
/// </summary>
public sealed record LocalWorkerProtocolRequest
{
    public const string CurrentSchemaVersion = "galdevo.worker.request.v1";

    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = CurrentSchemaVersion;

    [Display(Name = "Worker Contract")]
    public string WorkerContract { get; init; } = string.Empty;

    [Display(Name = "Session ID")]
    public string SessionId { get; init; } = string.Empty;

    [Display(Name = "Turn ID")]
    public string TurnId { get; init; } = string.Empty;

    [Display(Name = "Runtime Evidence Receipt SHA 256")]
    public string RuntimeEvidenceReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Worker Engine Manifest Evidence Receipt SHA 256")]
    public string WorkerEngineManifestEvidenceReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Worker Engine Manifest SHA 256")]
    public string WorkerEngineManifestSha256 { get; init; } = string.Empty;

    [Display(Name = "Worker Engine Executable SHA 256")]
    public string WorkerEngineExecutableSha256 { get; init; } = string.Empty;

    [Display(Name = "Prompt Text")]
    public string PromptText { get; init; } = string.Empty;

    [Display(Name = "Prompt SHA 256")]
    public string PromptSha256 { get; init; } = string.Empty;

    [Display(Name = "Prompt Character Count")]
    public int PromptCharacterCount { get; init; }

    /// <summary>Absolute local path of the verified primary model artifact.</summary>
    [Display(Name = "Model Path")]
    public string ModelPath { get; init; } = string.Empty;

    /// <summary>The same artifact relative to the model storage root, as runtime readiness names it.</summary>
    [Display(Name = "Model Relative Path")]
    public string ModelRelativePath { get; init; } = string.Empty;

    [Display(Name = "Model SHA 256")]
    public string ModelSha256 { get; init; } = string.Empty;

    [Display(Name = "Model Byte Count")]
    public long ModelByteCount { get; init; }

    [Display(Name = "Artifact Load Contract")]
    public string ArtifactLoadContract { get; init; } = LocalModelWorkerArtifactLoadContractEvidence.SingleFileWorkerLoadContract;

    [Display(Name = "Associated Artifacts")]
    public IReadOnlyList<LocalWorkerProtocolAssociatedArtifact> AssociatedArtifacts { get; init; } = [];

    /// <summary>Null when the protocol object is missing, which the worker refuses.</summary>
    [Display(Name = "Runtime Offload")]
    public LocalWorkerProtocolRuntimeOffload? RuntimeOffload { get; init; }

    /// <summary>Null when the protocol object is missing, which the worker refuses.</summary>
    [Display(Name = "SOLVELIA Runtime Context")]
    public LocalChatSolveliaRuntimeContext? SolveliaRuntimeContext { get; init; }

    [Display(Name = "Temperature")]
    public double Temperature { get; init; }

    [Display(Name = "Top P")]
    public double TopP { get; init; }

    [Display(Name = "Maximum Output Tokens")]
    public int MaximumOutputTokens { get; init; }

    [Display(Name = "Context Window Tokens")]
    public int ContextWindowTokens { get; init; }

    [Display(Name = "Assembly Source Count")]
    public int AssemblySourceCount { get; init; }

    [Display(Name = "Assembly Compacted Source Count")]
    public int AssemblyCompactedSourceCount { get; init; }
}
