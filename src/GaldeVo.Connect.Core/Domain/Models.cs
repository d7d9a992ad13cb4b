/*
 * Three immutable records describe a local model worker: two carry integrity evidence for handing
 * off a start request and a stream, and one describes the worker's boundary settings. Each
 * evidence record pairs yes/no check flags with a Findings list. Acceptance is derived from that
 * list alone, not from the flags. The Display attributes give each property a readable label.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelWorkerStartHandoffIntegrityEvidence
{
    /// <summary>
    /// True exactly when Findings is empty, so no findings gives true and one or more gives false;
    /// the boolean flags below never affect it.
    /// </summary>
    [Display(Name = "Accepted")]
    public bool IsAccepted => Findings.Count == 0;

    [Display(Name = "Session Identity Present")]
    public bool SessionIdentityPresent { get; init; }

    [Display(Name = "Turn Identity Present")]
    public bool TurnIdentityPresent { get; init; }

    [Display(Name = "Prompt Matches Envelope")]
    public bool PromptMatchesEnvelope { get; init; }

    [Display(Name = "Worker Contract Accepted")]
    public bool WorkerContractAccepted { get; init; }

    [Display(Name = "Model Entry Matches Readiness")]
    public bool ModelEntryMatchesReadiness { get; init; }

    [Display(Name = "Runtime Evidence Receipt Matches Readiness")]
    public bool RuntimeEvidenceReceiptMatchesReadiness { get; init; }

    /// <summary>
    /// Defaults to an empty list, so a record built without findings reports itself accepted.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}

public sealed record LocalModelWorkerStreamHandoffIntegrityEvidence
{
    /// <summary>
    /// Same rule as the start evidence. Here the checks compare the stream against the started
    /// session instead of readiness.
    /// </summary>
    [Display(Name = "Accepted")]
    public bool IsAccepted => Findings.Count == 0;

    [Display(Name = "Session Identity Matches Started Session")]
    public bool SessionIdentityMatchesStartedSession { get; init; }

    [Display(Name = "Turn Identity Present")]
    public bool TurnIdentityPresent { get; init; }

    [Display(Name = "Prompt Matches Started Session")]
    public bool PromptMatchesStartedSession { get; init; }

    [Display(Name = "Model Entry Matches Started Session")]
    public bool ModelEntryMatchesStartedSession { get; init; }

    [Display(Name = "Worker Contract Matches Started Session")]
    public bool WorkerContractMatchesStartedSession { get; init; }

    [Display(Name = "Runtime Evidence Receipt Matches Started Session")]
    public bool RuntimeEvidenceReceiptMatchesStartedSession { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}

public sealed record LocalModelWorkerBoundary
{
    /// <summary>
    /// Every flag in this record defaults to false, so each permission stays off unless an
    /// initializer sets it.
    /// </summary>
    [Display(Name = "Worker Start Enabled By Default")]
    public bool WorkerStartEnabledByDefault { get; init; }

    [Display(Name = "Website Worker Execution Allowed")]
    public bool WebsiteWorkerExecutionAllowed { get; init; }

    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    [Display(Name = "Command Execution Allowed")]
    public bool CommandExecutionAllowed { get; init; }

    [Display(Name = "Prompt Text Audit Allowed")]
    public bool PromptTextAuditAllowed { get; init; }

    /// <summary>
    /// The default is a relative path written with backslash separators.
    /// </summary>
    [Display(Name = "Session Registry Relative Path")]
    public string SessionRegistryRelativePath { get; init; } = "Models\\Runtime\\worker-session-registry.json";

    /// <summary>
    /// Defaults to two contract identifiers; setting this in an initializer replaces the whole list
    /// rather than adding to it.
    /// </summary>
    [Display(Name = "Supported Worker Contracts")]
    public IReadOnlyList<string> SupportedWorkerContracts { get; init; } =
    [
        "galdevo.runtime.gguf.chat-instruct.v1",
        "galdevo.runtime.onnx.portable-inference.v1"
    ];
}
