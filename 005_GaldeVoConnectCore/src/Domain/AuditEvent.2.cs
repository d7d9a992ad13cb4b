using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Values are written by member name. Renaming a member changes the stored text, and entries
/// already written under the old name will not map back. Reordering members leaves the JSON
/// unchanged.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum AuditEventType
{
    DevicePairing,
    PermissionRequested,
    PermissionDecision,
    PermissionRevoked,
    GovernanceWriteBlocked,
    AuditExported,
    SettingsChanged,
    OnboardingStepCompleted,
    OnboardingReset,
    DiagnosticsSnapshotCreated,
    ReviewPackageExported,
    PreviewRequestReceived,
    PreviewRequestNotificationShown,
    PreviewRequestOpened,
    PreviewRequestApproved,
    PreviewRequestDenied,
    PreviewRequestExpired,
    PreviewRequestCleared,
    PreviewRequestRejected,
    PreviewProtocolActivationRejected,
    PreviewRequestRoomOpened,
    PreviewRequestRoomNoteAdded,
    PreviewRequestRoomClarificationDrafted,
    PreviewRequestRoomSnoozed,
    PreviewRequestRoomReceiptCreated,
    PreviewRequestRoomShareCardGenerated,
    PreviewRequestExplanationGenerated,
    PreviewFirstRunDemoOpened,
    PreviewHandoffReadinessReviewed,
    PreviewReleaseEvidenceCenterOpened,
    PreviewReleaseEvidenceGenerated,
    PreviewWindowsBuildRemediationReviewed,
    PreviewWindowsBuildRemediationSnapshotGenerated,
    PreviewWindowsValidationEvidencePrepared,
    PreviewSolveliaTalismanClientBoundaryReviewed,
    PreviewSolveliaTalismanClientBoundarySnapshotGenerated,
    PreviewRealDesktopFeatureReviewEvidenceReviewed,
    PreviewRealDesktopFeatureReviewEvidenceGenerated,
    PreviewRealDesktopFeatureReviewCapturePlanReviewed,
    PreviewRealDesktopFeatureReviewCapturePlanGenerated,
    LocalModelIntakeProcessed,
    LocalModelLifecycleChanged,
    SolveliaMemoryPackageImported,
    SolveliaMemoryProfileLoaded,
    SolveliaMemoryProfileExported,
    SolveliaMemoryWikiDocsExported,
    LocalModelRuntimeReadinessEvaluated,
    LocalChatTurnPrepared,
    LocalChatStructuredOutputValidated,
    LocalModelWorkerSessionStarted,
    LocalModelWorkerStreamTerminal,
    LocalModelDownloadStaged,
    LocalFileContextRegistered,
    SolveliaMemoryProfileFileChanged,
    SolveliaMemoryProfileSnapshotCreated,
    SolveliaMemoryProfileSnapshotRolledBack,
    LocalModelProviderTurnStarted,
    LocalModelArtifactVerified,
    SolveliaMemoryIntakeProcessed,
    LocalModelConversionPlanBuilt,
    LocalModelFolderStagedToIntake,
    LocalGgufSmokeTestRunExecuted,
    LocalModelProviderStreamTerminal,
    LocalModelFolderSidecarsWritten,
    DorteRioSessionClaimed,
    DorteRioSessionRefreshed,
    DorteRioInstructionRecorded,
    PreviewRequestRoomSystemMessageAdded,
    DorteRioApprovalRequested,
    DesktopUpdateAvailable,
    DorteRioInstructionExecuted,
    DorteRioInstructionRejected,
}

/// <summary>
/// Only EventType, Actor and Summary are required; every other field defaults to null. Readers of
/// stored events must expect any of the others to be missing, including the request and correlation
/// ids.
/// </summary>
public sealed record AuditEvent(
    AuditEventType EventType,
    string Actor,
    string Summary,
    string? IpAddress = null,
    string? Method = null,
    string? RequestPath = null,
    string? RequestedPath = null,
    string? Outcome = null,
    string? Reason = null,
    string? RequestId = null,
    string? CorrelationId = null,
    string? PolicyVersion = null,
    string? AppVersion = null,
    string? ProjectSessionId = null);
