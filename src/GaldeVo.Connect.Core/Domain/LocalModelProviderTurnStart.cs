/*
 * Two immutable records describe the input and output of starting one local model provider turn: a
 * request holding the prompt, user approvals, runtime placement preferences, context-inclusion
 * toggles and budgets, and a result reporting the outcome, chat turn, worker session, hashes and
 * findings. They contain no logic; defaults come only from property initializers, and each Display
 * attribute supplies a human-readable label for its property.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Properties are init-only, so changed copies are made with a with-expression. Approval flags have
/// no initializer and start false, so nothing is approved unless a caller sets it.
/// </summary>
public sealed record LocalModelProviderTurnRequest
{
    [Display(Name = "Prompt Text")]
    public string PromptText { get; init; } = string.Empty;

    /// <summary>
    /// This flag and the next are independent booleans, and nothing in this record makes them
    /// mutually exclusive.
    /// </summary>
    [Display(Name = "Use Deterministic Smoke Prompt For Worker")]
    public bool UseDeterministicSmokePromptForWorker { get; init; }

    [Display(Name = "Use Request Prompt Text For Worker")]
    public bool UseRequestPromptTextForWorker { get; init; }

    [Display(Name = "User Approved Runtime Start")]
    public bool UserApprovedRuntimeStart { get; init; }

    [Display(Name = "User Approved Worker Start")]
    public bool UserApprovedWorkerStart { get; init; }

    [Display(Name = "User Approved Local API")]
    public bool UserApprovedLocalApi { get; init; }

    /// <summary>
    /// Enum properties without an initializer take whichever member has the numeric value zero.
    /// </summary>
    [Display(Name = "Requested Local API Binding")]
    public LocalModelLocalApiBinding RequestedLocalApiBinding { get; init; }

    [Display(Name = "Runtime Offload Preference")]
    public LocalModelRuntimeOffloadPreference RuntimeOffloadPreference { get; init; }

    [Display(Name = "Runtime Preferred Backend ID")]
    public string RuntimePreferredBackendId { get; init; } = string.Empty;

    [Display(Name = "Runtime Preferred Device ID")]
    public string RuntimePreferredDeviceId { get; init; } = string.Empty;

    [Display(Name = "Sampling")]
    public LocalChatSamplingOptions Sampling { get; init; } = new();

    /// <summary>
    /// Defaults to 4096. There is no range check here, so zero or negative values pass through
    /// unchanged.
    /// </summary>
    [Display(Name = "Context Window Tokens")]
    public int ContextWindowTokens { get; init; } = 4096;

    /// <summary>
    /// Unlike the approval flags, the context and memory toggles and evidence persistence default
    /// to true.
    /// </summary>
    [Display(Name = "Include Loaded SOLVELIA Profile Memory")]
    public bool IncludeLoadedSolveliaProfileMemory { get; init; } = true;

    [Display(Name = "Include Long Term Wiki Memory")]
    public bool IncludeLongTermWikiMemory { get; init; } = true;

    [Display(Name = "Include Registered Local File Context")]
    public bool IncludeRegisteredLocalFileContext { get; init; } = true;

    [Display(Name = "Persist Prepared Turn Evidence")]
    public bool PersistPreparedTurnEvidence { get; init; } = true;

    /// <summary>
    /// Measured in characters, unlike the token-based context window; the default is 32,000.
    /// </summary>
    [Display(Name = "Prompt Assembly Budget Characters")]
    public int PromptAssemblyBudgetCharacters { get; init; } = 32_000;

    [Display(Name = "Requested Model Entry ID")]
    public string RequestedModelEntryId { get; init; } = string.Empty;

    [Display(Name = "Structured Output Required")]
    public bool StructuredOutputRequired { get; init; }

    /// <summary>
    /// Stored as raw text and not parsed or validated by this record; it is empty by default.
    /// </summary>
    [Display(Name = "Structured Output Schema JSON")]
    public string StructuredOutputSchemaJson { get; init; } = string.Empty;

    [Display(Name = "Cancellation Requested By User")]
    public bool CancellationRequestedByUser { get; init; }
}

/// <summary>
/// Boundary and ChatTurn start as fresh instances, while WorkerSession is nullable, so a result can
/// carry no session.
/// </summary>
public sealed record LocalModelProviderTurnStartResult
{
    /// <summary>
    /// With no initializer, this holds default(DateTimeOffset) until it is assigned.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Boundary")]
    public LocalModelProviderBoundary Boundary { get; init; } = new();

    [Display(Name = "Outcome")]
    public LocalModelProviderTurnOutcome Outcome { get; init; }

    [Display(Name = "Chat Turn")]
    public LocalChatTurnResult ChatTurn { get; init; } = new();

    [Display(Name = "Worker Session")]
    public LocalModelWorkerSessionStartResult? WorkerSession { get; init; }

    [Display(Name = "Active Entry ID")]
    public string ActiveEntryId { get; init; } = string.Empty;

    [Display(Name = "Worker Contract")]
    public string WorkerContract { get; init; } = string.Empty;

    /// <summary>
    /// The hashes are plain strings whose format is not enforced here; they are empty by default.
    /// </summary>
    [Display(Name = "Prompt SHA 256")]
    public string PromptSha256 { get; init; } = string.Empty;

    [Display(Name = "Request Handoff SHA 256")]
    public string RequestHandoffSha256 { get; init; } = string.Empty;

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Local API Enabled")]
    public bool LocalApiEnabled { get; init; }

    [Display(Name = "Local API Binding")]
    public LocalModelLocalApiBinding LocalApiBinding { get; init; }

    [Display(Name = "Streaming Ready")]
    public bool StreamingReady { get; init; }

    [Display(Name = "Cancellation Enabled")]
    public bool CancellationEnabled { get; init; }

    /// <summary>
    /// Starts as an empty collection rather than null.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
