using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Inspectable non-executing safetensors-to-target.gguf conversion planning
/// document.
/// </summary>
public sealed record LocalModelConversionPlanDocument
{
    /// <summary>
    /// Gets the deterministic schema version for a serialized conversion-planning
    /// document.
    /// </summary>
    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = "galdevo.local-model-conversion-plan.v1";

    /// <summary>
    /// Gets the UTC timestamp captured when the receipt was assembled.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>
    /// Gets the deterministic safetensors-to-target.gguf conversion-planning
    /// boundary.
    /// </summary>
    [Display(Name = "Boundary")]
    public LocalModelConversionBoundary Boundary { get; init; } = new();

    /// <summary>
    /// Gets the count of registry entries the receipt was assembled from.
    /// </summary>
    [Display(Name = "Registry Entry Count")]
    public int RegistryEntryCount { get; init; }

    /// <summary>
    /// Gets the count of safetensors-format imports the receipt was assembled
    /// from.
    /// </summary>
    [Display(Name = "Safetensors Import Count")]
    public int SafetensorsImportCount { get; init; }

    /// <summary>
    /// Gets the count of intake ledger records the receipt was assembled from.
    /// </summary>
    [Display(Name = "Intake Ledger Record Count")]
    public int IntakeLedgerRecordCount { get; init; }

    /// <summary>
    /// Gets a value indicating whether conversion execution is allowed.
    /// </summary>
    [Display(Name = "Conversion Execution Allowed")]
    public bool ConversionExecutionAllowed { get; init; }

    /// <summary>
    /// Gets a value indicating whether runtime execution is allowed.
    /// </summary>
    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    /// <summary>
    /// Gets the conversion-planning candidates emitted into the receipt.
    /// </summary>
    [Display(Name = "Candidates")]
    public IReadOnlyList<LocalModelConversionCandidate> Candidates { get; init; } =
        Array.Empty<LocalModelConversionCandidate>();

    /// <summary>
    /// Gets blocked framework-artifact sources excluded from the candidate set.
    /// The receipt surfaces these blocked sources so the non-executable boundary
    /// remains inspectable rather than silently dropped.
    /// </summary>
    [Display(Name = "Blocked Framework Sources")]
    public IReadOnlyList<LocalModelConversionBlockedSource> BlockedFrameworkSources { get; init; } =
        Array.Empty<LocalModelConversionBlockedSource>();

    /// <summary>
    /// Gets the count of candidates that are ready for sandboxed conversion.
    /// </summary>
    [Display(Name = "Ready Count")]
    public int ReadyCount => Candidates.Count(
        candidate => candidate.Readiness == LocalModelConversionReadiness.ReadyForSandboxedConversion);

    /// <summary>
    /// Gets the count of candidates that remain blocked.
    /// </summary>
    [Display(Name = "Blocked Count")]
    public int BlockedCount => Candidates.Count(
        candidate => candidate.Readiness == LocalModelConversionReadiness.Blocked);

    /// <summary>
    /// Gets the count of framework-artifact sources excluded from the candidate
    /// set, as listed in <see cref="BlockedFrameworkSources"/>.
    /// </summary>
    [Display(Name = "Blocked Framework Source Count")]
    public int BlockedFrameworkSourceCount => BlockedFrameworkSources.Count;

    /// <summary>
    /// Gets the deterministic SHA-256 of the receipt document body.
    /// </summary>
    [Display(Name = "Plan Receipt SHA 256")]
    public string PlanReceiptSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Gets assembly-time findings for the receipt document itself.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
