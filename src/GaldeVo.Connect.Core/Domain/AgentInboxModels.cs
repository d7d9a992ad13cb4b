/*
 * Records that report readiness checks around the Solvelia runtime: macro execution, direct host
 * handoff, long-term memory install and prompt context, the memory writer contract, runtime
 * context handoff and the LM runtime handoff archive. Each is an immutable init-only record, and
 * each starts closed when built with no initializers: every bool is false, status and source texts
 * read "blocked", "unavailable" or "disabled", and modes start at Isolated or Blocked. A producer
 * opens a check only by setting fields through an object initializer or a with-expression.
 */
namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Status and Reason are free strings rather than enums, so consumers compare text. The readiness
/// flags are separate fields, and the record does not derive Status from them.
/// </summary>
public sealed record SolveliaMacroExecuteBoundaryAssessment
{
    public string Status { get; init; } = "blocked";

    public string Reason { get; init; } = "SolveliaMacroExecuteBoundaryMissing";

    public bool LocalMacroExecutionPresent { get; init; }

    public bool SolveliaMacroExecutionPresent { get; init; }

    public bool SolveliaRuntimeContextReady { get; init; }

    public bool SolveliaRuntimeTurnReady { get; init; }

    public bool SolveliaRequiredPersonaLoaded { get; init; }

    public bool SolveliaRuntimeHandoffReady { get; init; }

    public bool SolveliaMemorySourceReferenced { get; init; }

    public string SolveliaMacroExecuteRoute { get; init; } = "unavailable";
}

/// <summary>
/// Connected defaults to false and ConnectionKind to "unavailable". Nothing in the record keeps the
/// two in step.
/// </summary>
public sealed record SolveliaDirectHostHandoffAssessment
{
    public string Status { get; init; } = "blocked";

    public string Reason { get; init; } = "HostApiNotConnected";

    public bool Connected { get; init; }

    public string ConnectionKind { get; init; } = "unavailable";

    public string HandoffKind { get; init; } = "direct_host";

    public string HostRoute { get; init; } = "unavailable";

    public string LifecycleState { get; init; } = "not_attempted";

    public string SourceKind { get; init; } = "blocked";

    public string SourceReference { get; init; } = "SOLVELIA_DIRECT_HOST_SOURCE:BLOCKED";

    public string SourceDigest { get; init; } = "blocked";
}

/// <summary>
/// Isolated is 0, so default(SolveliaLongTermMemoryMode) and an unset Mode both mean isolated.
/// </summary>
public enum SolveliaLongTermMemoryMode
{
    Isolated = 0,
    Shared = 1,
}

/// <summary>
/// Read, write and export permission are three independent flags, all false by default. Setting
/// Mode to Shared leaves all three false.
/// </summary>
public sealed record SolveliaLongTermMemoryInstallDecision
{
    public SolveliaLongTermMemoryMode Mode { get; init; } = SolveliaLongTermMemoryMode.Isolated;

    public string Reason { get; init; } = "LongTermMemoryIsolatedByDefault";

    public string LongTermMemorySource { get; init; } = "disabled";

    public string LongTermMemoryScope { get; init; } = "disabled";

    public bool ExplicitWritePermitted { get; init; }

    public bool ReadPermitted { get; init; }

    public bool ExportPermitted { get; init; }
}

public sealed record SolveliaLongTermMemoryPromptContextAssessment
{
    public string Status { get; init; } = "blocked";

    public string Reason { get; init; } = "LongTermMemoryContextMissing";

    public bool SharedModeRequested { get; init; }

    public bool WritePermitted { get; init; }

    public bool ReadPermitted { get; init; }

    public bool ExportPermitted { get; init; }

    public bool RequiredPersonaLoaded { get; init; }

    public bool RuntimeTurnReady { get; init; }
}

/// <summary>
/// Holds only the five input flags. SolveliaLongTermMemoryWriterContractReadiness repeats them
/// beside a status, a reason, shared mode and write permission.
/// </summary>
public sealed record SolveliaLongTermMemoryWriterContract
{
    public bool SolveliaSourceReferenced { get; init; }

    public bool RequiredPersonaLoaded { get; init; }

    public bool ProfileMemoryLoaded { get; init; }

    public bool LongTermWikiMemoryLoaded { get; init; }

    public bool WriteTransactionReady { get; init; }
}

public sealed record SolveliaLongTermMemoryWriterContractReadiness
{
    public string Status { get; init; } = "blocked";

    public string Reason { get; init; } = "LongTermMemoryWriterContractNotReady";

    public bool SharedModeRequested { get; init; }

    public bool WritePermitted { get; init; }

    public bool SolveliaSourceReferenced { get; init; }

    public bool RequiredPersonaLoaded { get; init; }

    public bool ProfileMemoryLoaded { get; init; }

    public bool LongTermWikiMemoryLoaded { get; init; }

    public bool WriteTransactionReady { get; init; }
}

public sealed record SolveliaRuntimeContextHandoffAssessment
{
    public string Status { get; init; } = "blocked";

    public string Reason { get; init; } = "SolveliaRuntimeContextIncomplete";

    public bool SourceReferenced { get; init; }

    public bool ProfileReferenced { get; init; }

    public bool RequiredPersonaLoaded { get; init; }

    public bool LongTermWikiMemoryLoaded { get; init; }

    public bool RuntimeTurnReady { get; init; }
}

/// <summary>
/// Accepted is 0, so default(SolveliaLmRuntimeHandoffArchiveState) is Accepted. The initializer on
/// ArchiveState is what makes a new assessment start Blocked.
/// </summary>
public enum SolveliaLmRuntimeHandoffArchiveState
{
    Accepted = 0,
    Blocked = 1,
}

public sealed record SolveliaLmRuntimeHandoffArchiveAssessment
{
    public SolveliaLmRuntimeHandoffArchiveState ArchiveState { get; init; } =
        SolveliaLmRuntimeHandoffArchiveState.Blocked;

    /// <summary>
    /// Computed from ArchiveState on each read, so it cannot be set and is not stored separately.
    /// The named arguments pair "blocked" with BlockedText and "accepted" with AcceptedText.
    /// </summary>
    public string ArchiveStateText => ArchiveState.ToBlockedString(
        BlockedText: "blocked",
        AcceptedText: "accepted");

    /// <summary>
    /// The default reason comes from the shared SolveliaJsonProtocol constant rather than a literal
    /// here.
    /// </summary>
    public string Reason { get; init; } = SolveliaJsonProtocol.LmRuntimeHandoffMissingReason;

    public string HandoffKind { get; init; } = "blocked";

    public string HandoffRoute { get; init; } = "unavailable";

    public string SourceKind { get; init; } = "blocked";

    public string SourceReference { get; init; } = "SOLVELIA_LM_RUNTIME_HANDOFF_SOURCE:BLOCKED";

    public string SourceDigest { get; init; } = "blocked";

    public string SolveliaEvidencePackageRef { get; init; } = "unavailable";

    public string ArchiveBoundaryRef { get; init; } = "unavailable";

    public bool EvidencePackageReadPermitted { get; init; }

    public bool ProfilePackagePublicationPermitted { get; init; }

    public bool SecretsClosedByLocalCommand { get; init; }

    public bool HostApiCalled { get; init; }
}
