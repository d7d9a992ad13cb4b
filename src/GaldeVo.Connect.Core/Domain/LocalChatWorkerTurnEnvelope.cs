/*
 * Describes what was handed to the local worker for one turn as an immutable record: session, turn
 * and model identifiers, the worker contract, SHA-256 hashes of the runtime evidence receipt,
 * prompt and output schema, plus sampling, context tracking, source counts and runtime context.
 * Every string starts empty and every nested object starts as a new instance, so unset values read
 * as empty rather than null.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

public sealed record LocalChatWorkerTurnEnvelope {
    [Display(Name = "Session ID")]
    public string SessionId { get; init; } = string.Empty;

    [Display(Name = "Turn ID")]
    public string TurnId { get; init; } = string.Empty;

    [Display(Name = "Model Entry ID")]
    public string ModelEntryId { get; init; } = string.Empty;

    [Display(Name = "Worker Contract")]
    public string WorkerContract { get; init; } = string.Empty;

    [Display(Name = "Runtime Evidence Receipt SHA 256")]
    public string RuntimeEvidenceReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Prompt SHA 256")]
    public string PromptSha256 { get; init; } = string.Empty;

    [Display(Name = "Prompt Character Count")]
    public int PromptCharacterCount { get; init; }

    [Display(Name = "Sampling Options")]
    public LocalChatSamplingOptions Sampling { get; init; } = new();

    [Display(Name = "Context Tracking")]
    public LocalChatContextTracking ContextTracking { get; init; } = new();

    [Display(Name = "Structured Output Required")]
    public bool StructuredOutputRequired { get; init; }

    [Display(Name = "Structured Output Schema SHA 256")]
    public string StructuredOutputSchemaSha256 { get; init; } = string.Empty;

    [Display(Name = "Assembly Source Count")]
    public int AssemblySourceCount { get; init; }

    [Display(Name = "Assembly Compacted Source Count")]
    public int AssemblyCompactedSourceCount { get; init; }

    [Display(Name = "SOLVELIA Runtime Context")]
    public LocalChatSolveliaRuntimeContext SolveliaRuntimeContext { get; init; } = new();
}
