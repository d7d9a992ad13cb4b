/*
 * Enums for the agent inbox, request rooms, share cards, governance anchors, Solvelia memory
 * packages, local chat turns, local file context and local evidence states, plus two dogfood
 * constants. Most carry JsonStringEnumConverter and are written as member names.
 * LocalUiDogfoodCheckState has no such attribute, so by default System.Text.Json writes it as a
 * number.
 */
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum AgentInboxRequestSource
{
    /// <summary>
    /// ClearDemoRequestsAsync removes requests whose source is Demo or Preview. Scenario,
    /// ProtocolActivation and Local requests remain.
    /// </summary>
    Scenario,
    ProtocolActivation,
    Preview,
    Local,
    Demo,
}

/// <summary>
/// JsonFileAgentInboxService moves Pending to Approved, Denied or Expired. It never sets Connected
/// or Executed itself.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum AgentInboxRequestStatus
{
    Pending,
    Approved,
    Denied,
    Expired,
    Connected,
    Executed,
}

/// <summary>
/// None is the default, and SubmitDecisionAsync rejects it with ArgumentOutOfRangeException. Only
/// Approve and Deny map to a status.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum AgentInboxRequestDecision
{
    None,
    Approve,
    Deny,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum RequestRoomActionKind
{
    RoomOpened,
    OwnerNote,
    ClarificationDraft,
    Snoozed,
    DecisionReceipt,
    SystemUpdate,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum RequestRoomSide
{
    Owner,
    Requester,
    System,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ShareCardFormat
{
    Markdown,
    Html,
    ImageHeavyLocalFile,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ProtectedGovernanceAnchorKind
{
    Totem,
    Taboo,
    Talisman,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum SolveliaMemoryExportKind
{
    ProfilePackage,
    WikiDocsBackup,
}

/// <summary>
/// Implicit values continue from the last explicit one. Scan is 0, ProcessIntake is 8, Import is 1,
/// then LoadProfile 2, ExportProfilePackage 3, ExportWikiDocs 4, SaveProfileFile 5,
/// CreateProfileSnapshot 6 and RollbackProfileSnapshot 7. The last three are set to 9, 10 and 11,
/// so no two members share a number. JSON still uses the names.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum SolveliaMemoryPackageAction
{
    Scan,
    ProcessIntake = 8,
    Import = 1,
    LoadProfile,
    ExportProfilePackage,
    ExportWikiDocs,
    SaveProfileFile,
    CreateProfileSnapshot,
    RollbackProfileSnapshot,
    LoadSessionSelected = 9,
    LoadSessionDeselected = 10,
    ProfileDisabled = 11,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum SolveliaMemoryPackageOutcome
{
    Success,
    Blocked,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalChatTurnOutcome
{
    Blocked,
    RuntimeApprovalRequired,
    ReadyForWorker,
    Cancelled,
    ReadyForRuntime,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalChatPromptAssemblySourceKind
{
    UserPrompt,
    LocalBoundary,
    SolveliaRequiredPersona,
    SolveliaProfileMemory,
    LongTermWikiMemory,
    RegisteredLocalFileContext,
}

#pragma warning disable CS0618
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalFileContextRegistrationOutcome
{
    Succeeded,
    Blocked,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalFileContextStatus
{
    Registered,
    Removed,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalFileWorkspaceDecision
{
    ReadyForContext,
    Blocked,
}
#pragma warning restore CS0618

#pragma warning disable CS0618

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalGgufSmokeTestEvidenceState
{
    Passed,
    Pending,
    Blocked,
    Missing,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalGgufManagedRuntimeAdoptionReviewState
{
    Passed,
    Pending,
    Blocked,
}
#pragma warning restore CS0618

/// <summary>
/// No JsonStringEnumConverter attribute, unlike its neighbours. Passed is 0 and is the default.
/// </summary>
public enum LocalUiDogfoodCheckState
{
    Passed,
    Failed,
}

/// <summary>
/// A full-suite bundle is tied to 1000 prompts. The kind text and the count are separate constants,
/// kept together here.
/// </summary>
public static class LocalUiDogfoodPromptBundlePolicy
{
    public const int FullSuitePromptCount = 1000;
    public const string FullSuiteBundleKind = "full-suite";
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelConversionReadiness
{
    Blocked,
    ReadyForSandboxedConversion,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelsSourceDiscoveryUiSmokeEvidenceState
{
    Passed,
    Pending,
    Blocked,
}
