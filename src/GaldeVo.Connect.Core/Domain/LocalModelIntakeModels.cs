/*
 * Enums for local model intake, verification, registry, download, hardware fit, hub catalog,
 * picker and policy results, all written to JSON as member names. None has explicit values, so
 * each member's number is its position, and inserting a member shifts every later number. The
 * first member is each enum's default.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelArtifactFormat
{
    Unknown,
    Gguf,
    Onnx,
    Safetensors,
    LicenseSidecar,
    InventorySidecar,
    CloudProviderConfig,
    RawFrameworkArtifact,
    SourceRepository,
    Archive,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelAssociatedArtifactRuntimeUse
{
    VerificationEvidenceOnly,
    GenerationParticipationRequired,
}

/// <summary>
/// ReadyForVerification is first, so an unset intake decision reads as ready for verification
/// rather than Blocked.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelIntakeDecision
{
    ReadyForVerification,
    NeedsSidecar,
    Blocked,
    MetadataOnly,
    PendingWrite,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelIntakeDispositionKind
{
    SkippedBeforeVerification,
    BlockedBeforeVerification,
    NeedsSidecar,
    MetadataOnly,
    BlockedDuringVerification,
    Stored,
    AlreadyStored,
    PendingWrite,
}

/// <summary>
/// Blocked is first, so an unset verification outcome is Blocked.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelVerificationOutcome
{
    Blocked,
    Verified,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelRegistryStatus
{
    VerificationBlocked,
    VerifiedStored,
    Active,
    Tombstoned,
    RepairNeeded,
    Recorded,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelDownloadDisplayScope
{
    CatalogRequest,
    HubRun,
}

/// <summary>
/// Completed is 0 here, so an unset download outcome reads as success.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelDownloadOutcome
{
    Completed,
    Blocked,
    Paused,
    Cancelled,
}

/// <summary>
/// NotStarted is first here, so an unset progress state reads as not started, whereas an unset
/// LocalModelDownloadOutcome reads as Completed.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelDownloadProgressState
{
    NotStarted,
    Downloading,
    Paused,
    Cancelled,
    Succeeded,
    Blocked,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelHardwareFitOutcome
{
    Compatible,
    Blocked,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelHubCatalogDisplayScope
{
    BrowseSave,
    HubRun,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelHubRunWorkflowOutcome
{
    Blocked,
    Completed,
}

/// <summary>
/// None is first and is the default action.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelPickerActionKind
{
    None,
    Download,
    Pause,
    Restart,
    Cancel,
    UseLocal,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelPickerRowSource
{
    HuggingFace,
    Local,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelPolicyOperation
{
    CatalogDownload,
    ActivationSelection,
    RuntimeReadiness,
}

/// <summary>
/// Blocked is first, so an unset policy outcome is Blocked.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelPolicyOutcome
{
    Blocked,
    Allowed,
}
