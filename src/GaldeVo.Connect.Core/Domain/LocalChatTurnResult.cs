/*
 * Holds the result of one local chat turn as an immutable record: the boundary and outcome, the
 * readiness, model-selection and viability evidence behind them, the envelope sent to the worker,
 * which features were on, and where each memory store lives with its record count. Display
 * attributes supply each property's label. Because properties are init-only, a changed result is
 * made with a with-expression.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

public sealed record LocalChatTurnResult {
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Boundary")]
    public LocalChatBoundary Boundary { get; init; } = new();

    [Display(Name = "Outcome")]
    public LocalChatTurnOutcome Outcome { get; init; }

    [Display(Name = "Runtime Readiness")]
    public LocalModelRuntimeReadiness RuntimeReadiness { get; init; } = new();

    [Display(Name = "Model Selection Evidence")]
    public LocalChatModelSelectionEvidence ModelSelectionEvidence { get; init; } = new();

    [Display(Name = "Viability Evidence")]
    public LocalChatViabilityEvidence ViabilityEvidence { get; init; } = new();

    [Display(Name = "Worker Turn Envelope")]
    public LocalChatWorkerTurnEnvelope WorkerTurnEnvelope { get; init; }

    [Display(Name = "Prompt Assembly")]
    public LocalChatPromptAssembly? PromptAssembly { get; init; }

    [Display(Name = "Streaming Enabled")]
    public bool StreamingEnabled { get; init; }

    [Display(Name = "Cancellation Enabled")]
    public bool CancellationEnabled { get; init; }

    [Display(Name = "Structured Output Validation Enabled")]
    public bool StructuredOutputValidationEnabled { get; init; }

    [Display(Name = "Episodic Ledger Relative Path")]
    public string EpisodicLedgerRelativePath { get; init; } = string.Empty;

    [Display(Name = "Episodic Ledger Record Count")]
    public int EpisodicLedgerRecordCount { get; init; }

    [Display(Name = "Semantic Memory Index Relative Path")]
    public string SemanticMemoryIndexRelativePath { get; init; } = string.Empty;

    [Display(Name = "Semantic Memory Entry Count")]
    public int SemanticMemoryEntryCount { get; init; }

    [Display(Name = "Memory Archive Relative Path")]
    public string MemoryArchiveRelativePath { get; init; } = string.Empty;

    [Display(Name = "Memory Archive Record Count")]
    public int MemoryArchiveRecordCount { get; init; }

    [Display(Name = "Memory Compaction Relative Path")]
    public string MemoryCompactionRelativePath { get; init; } = string.Empty;

    [Display(Name = "Memory Compaction Record Count")]
    public int MemoryCompactionRecordCount { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
