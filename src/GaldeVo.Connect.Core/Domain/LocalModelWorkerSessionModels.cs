/*
 * Plain immutable data records describe a local model worker session: a request carrying the
 * prompt, a prepared turn, runtime expectations, an offload plan and a start-approval flag; a
 * start result describing the session and the hash strings it reports; and stream events, each
 * tied to a session ID and a sequence number. No behaviour lives here, and the Display attributes
 * supply human-readable labels for each property.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Every reference-typed property defaults to an empty string or a new instance, so a freshly built
/// request has no null members.
/// </summary>
public sealed record LocalModelWorkerSessionRequest
{
    [Display(Name = "Prompt Text")]
    public string PromptText { get; init; } = string.Empty;

    [Display(Name = "Prepared Turn")]
    public LocalChatTurnResult PreparedTurn { get; init; } = new();

    [Display(Name = "Runtime Artifact Expectation")]
    public LocalModelRuntimeArtifactExpectation RuntimeArtifactExpectation { get; init; } = new();

    [Display(Name = "Runtime Offload Plan")]
    public LocalModelRuntimeOffloadPlan RuntimeOffloadPlan { get; init; } = new();

    /// <summary>
    /// Being a plain bool, this is false unless set in an initializer, so approval must be given
    /// explicitly.
    /// </summary>
    [Display(Name = "User Approved Worker Start")]
    public bool UserApprovedWorkerStart { get; init; }
}

/// <summary>
/// GeneratedUtc is default(DateTimeOffset) and State is the enum's zero value until an initializer
/// sets them.
/// </summary>
public sealed record LocalModelWorkerSessionStartResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Boundary")]
    public LocalModelWorkerBoundary Boundary { get; init; } = new();

    [Display(Name = "State")]
    public LocalModelWorkerSessionState State { get; init; }

    [Display(Name = "Session ID")]
    public string SessionId { get; init; } = string.Empty;

    [Display(Name = "Model Entry ID")]
    public string ModelEntryId { get; init; } = string.Empty;

    [Display(Name = "Worker Contract")]
    public string WorkerContract { get; init; } = string.Empty;

    /// <summary>
    /// The hash properties are plain strings with no format check, and each is empty until
    /// assigned.
    /// </summary>
    [Display(Name = "Runtime Evidence Receipt SHA 256")]
    public string RuntimeEvidenceReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Worker Engine Manifest Evidence Receipt SHA 256")]
    public string WorkerEngineManifestEvidenceReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Worker Engine Manifest SHA 256")]
    public string WorkerEngineManifestSha256 { get; init; } = string.Empty;

    [Display(Name = "Worker Engine Executable SHA 256")]
    public string WorkerEngineExecutableSha256 { get; init; } = string.Empty;

    [Display(Name = "Prompt SHA 256")]
    public string PromptSha256 { get; init; } = string.Empty;

    [Display(Name = "Runtime Offload Plan")]
    public LocalModelRuntimeOffloadPlan RuntimeOffloadPlan { get; init; } = new();

    [Display(Name = "Streaming Enabled")]
    public bool StreamingEnabled { get; init; }

    [Display(Name = "Cancellation Enabled")]
    public bool CancellationEnabled { get; init; }

    /// <summary>
    /// The empty collection expression keeps Findings non-null by default.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}

public sealed record LocalModelWorkerStreamEvent
{
    [Display(Name = "Session ID")]
    public string SessionId { get; init; } = string.Empty;

    /// <summary>
    /// Kind defaults to Token and Sequence to 0, so an event built without initializers reads as
    /// the first token event.
    /// </summary>
    [Display(Name = "Kind")]
    public LocalModelWorkerStreamEventKind Kind { get; init; } = LocalModelWorkerStreamEventKind.Token;

    [Display(Name = "Sequence")]
    public int Sequence { get; init; }

    [Display(Name = "Content")]
    public string Content { get; init; } = string.Empty;

    [Display(Name = "Terminal")]
    public bool Terminal { get; init; }

    /// <summary>
    /// This is the only nullable member, and it stays null unless evidence is attached.
    /// </summary>
    [Display(Name = "Generated Output Evidence")]
    public LocalModelWorkerGeneratedOutputEvidence? GeneratedOutputEvidence { get; init; }

    [Display(Name = "Runtime Adapter Device Observation")]
    public LocalModelRuntimeAdapterDeviceObservation RuntimeAdapterDeviceObservation { get; init; } = new();

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
