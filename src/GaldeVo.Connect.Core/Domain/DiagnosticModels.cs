/*
 * Diagnostic data shapes: enums for check status, severity and operational readiness, and records
 * that report port listeners, API probes, address bindings, governance layers, memory stores,
 * storage separation and agent alignment. Most are positional records of strings, flags and counts
 * with no logic. DiagnosticPortCheck alone derives values: a display title and an exact-match test
 * for the validated project API listener. The three enums carry JsonStringEnumConverter, so JSON
 * holds member names; renaming a member changes the output, while reordering changes only the
 * numbers.
 */
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Pass is first and so is the default value. Info here is a status and a separate type from the
/// Info in DiagnosticCheckSeverity, so neither converts into the other without an explicit mapping.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum DiagnosticCheckStatus
{
    Pass,
    Info,
    Warning,
    Blocked,
}

/// <summary>
/// Values rise in declaration order, so comparing the numbers, High 3 against Medium 2, ranks them
/// in that order.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum DiagnosticCheckSeverity
{
    Info,
    Low,
    Medium,
    High,
}

/// <summary>
/// Unknown is 0, so an unset readiness reads as Unknown rather than Passing. Blocking is 5.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum OperationalReadinessStatus
{
    Unknown,
    Passing,
    Warning,
    ManualValidationRequired,
    DisabledByPolicy,
    Blocking,
}

/// <summary>
/// Listening is a nullable bool, so it has three states. The last three process-name lists default
/// to null rather than to an empty list.
/// </summary>
public sealed record DiagnosticPortCheck(
    string Key,
    string Label,
    int Port,
    bool IsLoopback,
    string ListenerAddress,
    string ExpectedProtocol,
    bool? Listening,
    string Status,
    OperationalReadinessStatus Readiness,
    string Evidence,
    string Remediation,
    IReadOnlyList<string>? ExpectedProcessNames = null,
    IReadOnlyList<string>? AlternateExpectedProcessNames = null,
    IReadOnlyList<string>? IncompatibleProcessNames = null)
{
    /// <summary>
    /// Recomputed on every read. The switch compares Key ordinally, so only the exact keys "api",
    /// "ui" and "companionPolicyFlow" get fixed titles. Key "api" yields "Localhost API", while
    /// "API" or "memory" falls through to Label.
    /// </summary>
    public string DiagnosticTitle =>
        Key switch
        {
            "api" => "Localhost API",
            "ui" => "Desktop UI",
            "companionPolicyFlow" => "Galdevo readiness",
            _ => Label,
        };

    public bool IsProjectApiValidated =>
        Port == ClientPorts.Api &&
        ListenerAddress == $"127.0.0.1:{ClientPorts.Api}" &&
        string.Equals(Evidence, "listener responded with the safe status shape", StringComparison.Ordinal);
}

/// <summary>
/// HttpStatus is int?, so a probe can carry no status code. Every other field is a non-null string
/// in the type.
/// </summary>
public sealed record DiagnosticApiProbe(
    string Route,
    int? HttpStatus,
    string ApiStatus,
    string EndpointId,
    string AppVersion,
    string ProtocolVersion,
    string AuditChainStatus,
    string Detail);

/// <summary>
/// Keeps expected and observed address, family and protocol side by side, and nothing in the record
/// compares them. LastValidatedUtc is a nullable string, not a timestamp type, so no parsing or UTC
/// check happens here.
/// </summary>
public sealed record DiagnosticBindingStatus(
    string Key,
    string Title,
    string Route,
    int Port,
    string ExpectedAddress,
    bool LoopbackOnly,
    string Status,
    string ObservedAddress,
    string ObservedFamily,
    string ObservedProtocol,
    string RequiredMethod,
    string ResponseShape,
    string ValidationState,
    string? LastValidatedUtc,
    string Evidence,
    string Remediation,
    OperationalReadinessStatus Readiness);

/// <summary>
/// Four free-text fields. No enum constrains their values.
/// </summary>
public sealed record DiagnosticEnterpriseReadiness(
    string Collector,
    string AuditExport,
    string RuntimeTelemetry,
    string TenantDeviceValidation);

/// <summary>
/// RecordCount sits beside the per-state counts for current, superseded, revoked, expired and
/// invalid records. The record does not check that these add up to it.
/// </summary>
public sealed record DiagnosticGovernanceLayer(
    string Key,
    string Label,
    bool SignatureVerified,
    string VerificationState,
    int RecordCount,
    int CurrentRecordCount,
    int SupersededRecordCount,
    int RevokedRecordCount,
    int ExpiredRecordCount,
    int InvalidRecordCount,
    string Evidence);

/// <summary>
/// Current totem, taboo and talisman counts, write-block totals, and the latest block reason and
/// time as strings, followed by the per-layer details in Layers.
/// </summary>
public sealed record DiagnosticGovernanceIntegrity(
    int CurrentTotems,
    int CurrentTaboos,
    int CurrentTalismans,
    int WriteBlockCount,
    string LatestWriteBlockReason,
    string LatestWriteBlockedUtc,
    IReadOnlyList<DiagnosticGovernanceLayer> Layers);

/// <summary>
/// Available and Destructive are independent flags. Tier and LifecycleKind are free strings.
/// </summary>
public sealed record DiagnosticMemoryLifecycleStatus(
    string Tier,
    string LifecycleKind,
    string Status,
    bool Available,
    bool Destructive,
    string Summary,
    string Limitation);

/// <summary>
/// Three separate vector extension flags sit beside a free-text VectorStatus. LastRebuildUtc and
/// LastValidatedUtc are strings rather than DateTimeOffset, and Lifecycle lists one status per
/// tier.
/// </summary>
public sealed record DiagnosticMemoryStoreStatus(
    string StoreKind,
    string Status,
    string Backend,
    string SqliteVersion,
    bool ExpectStoreAvailable,
    bool ReadAvailable,
    bool WriteAvailable,
    bool FtsAvailable,
    bool VectorExtensionAvailable,
    bool VecExtensionAvailable,
    bool VssExtensionAvailable,
    string VectorStatus,
    int RecordCount,
    int AuthoritativeActiveCount,
    int NonAuthoritativeCurrentCount,
    int EmbeddingCount,
    string IndexFreshness,
    int LexicalIndexItemCount,
    string LastRebuildUtc,
    string LastValidatedUtc,
    string StorePath,
    string PackageName,
    bool CloudBacked,
    bool AuthoritativeMemory,
    string FailureReason,
    string Remediation,
    IReadOnlyList<DiagnosticMemoryLifecycleStatus> Lifecycle);

/// <summary>
/// Two path, status and summary groups, one for the app profile and one for project evidence. A
/// single StorageSeparationValidated flag covers both.
/// </summary>
public sealed record DiagnosticMemoryStorageSeparation(
    string AppProfileStatus,
    string AppProfilePath,
    string AppProfileSummary,
    string ProjectEvidenceStatus,
    string ProjectEvidencePath,
    string ProjectEvidenceSummary,
    bool StorageSeparationValidated,
    string PersonaDisclosureSummary);

/// <summary>
/// A very wide positional record whose fields mostly come in Route, Status and DisclosureBoundary
/// groups per capability, followed by long runs of Solvelia package counts. Arguments bind by
/// position, so inserting or reordering a parameter shifts every later argument at each call that
/// passes them positionally. Neighbours of the same type, such as strings or ints, still compile
/// when shifted.
/// </summary>
public sealed record DiagnosticAgentAlignmentStatus(
    string PrimaryPlatform,
    string PlatformRole,
    string AgentMode,
    string AgentModeLabel,
    string NormalizationBoundary,
    string ContextMaturity,
    string PersonaProviderMode,
    int PersonaProviderRequestFieldCount,
    string PersonaProviderBoundary,
    string PersonaProviderCollectionRoute,
    string PersonaProviderStatus,
    string PersonaProviderDisclosureBoundary,
    string LocalCapabilityMode,
    string LocalCapabilityModeLabel,
    string LocalCapabilityRoute,
    string LocalCapabilityStatus,
    string LocalCapabilityDisclosureBoundary,
    string LocalModelIntakeRoute,
    string LocalModelIntakeStatus,
    string LocalModelIntakeDisclosureBoundary,
    string LocalModelActivationRoute,
    string LocalModelActivationStatus,
    string LocalModelActivationDisclosureBoundary,
    string LocalModelRuntimeReadinessRoute,
    string LocalModelRuntimeReadinessStatus,
    string LocalModelRuntimeReadinessDisclosureBoundary,
    string LocalModelRetentionCleanupRoute,
    string LocalModelRetentionCleanupStatus,
    string LocalModelRetentionCleanupDisclosureBoundary,
    string LocalModelProviderTurnRoute,
    string LocalModelProviderTurnStatus,
    string LocalModelProviderTurnDisclosureBoundary,
    string SolveliaMemoryPackageRoute,
    string SolveliaMemoryPackageStatus,
    string SolveliaMemoryPackageDisclosureBoundary,
    string SolveliaWorkerIngestionRoute,
    string SolveliaWorkerIngestionStatus,
    string SolveliaWorkerIngestionBoundary,
    string LocalLlamaCppWorkerStatus,
    int ActivePersonaFieldCount,
    IReadOnlyList<string> ActivePersonaFieldNames,
    string SolveliaPackageImportBoundary,
    bool SolveliaPackageImported,
    string SolveliaPackageProfileRoute,
    bool SolveliaPackageProfileLoaded,
    string SolveliaPackageImportedProfileFormat,
    string SolveliaPackageCurrentProfileFormat,
    string SolveliaPackageImportedVocabularyAuthority,
    string SolveliaPackageCurrentVocabularyAuthority,
    string SolveliaPackageVocabularyAuthority,
    string SolveliaPackageExportFormat,
    string SolveliaPackageExtensionStance,
    bool SolveliaPackageSchemaVersionRequired,
    bool SolveliaPackageVocabularyAuthorityRequired,
    bool SolveliaPackageOutOfScopeFieldsClosed,
    bool SolveliaPackageManifestRequired,
    bool SolveliaPackageLayoutRequired,
    bool SolveliaPackageHashingRequired,
    bool SolveliaPackageTaskSectionsRequired,
    bool SolveliaPackageNetDesktopV1ExportShapeVerified,
    string SolveliaPackageRelationshipScoreRouting,
    int SolveliaPackageManifestProfileCount,
    int SolveliaPackageManifestContextCount,
    int SolveliaPackageNamespaceVersionCount,
    int SolveliaPackageNamespaceCount,
    int SolveliaPackageContextFileVersionCount,
    int SolveliaPackageHashMetadataAvailableCount,
    int SolveliaPackageHashMetadataUnavailableCount,
    string SolveliaPackageUnavailableHashErrorCode,
    int SolveliaPackageIgnoredRootFieldCount,
    int SolveliaPackageIgnoredManifestFieldCount,
    int SolveliaPackageIgnoredProfileFieldCount,
    int SolveliaPackageIgnoredContextFieldCount,
    int SolveliaPackageIgnoredGovernanceRuleFieldCount,
    int SolveliaPackageIgnoredNamespaceFieldCount,
    int SolveliaPackageIgnoredNamespaceEntryFieldCount,
    bool SolveliaPackageWriterValidationApplicable,
    int SolveliaPackageManifestValidRecord,
    int SolveliaPackageIdentityJsonValidMarkdownInvalid,
    int SolveliaPackageIdentityJsonMissing,
    int SolveliaPackageProfileMissing,
    int SolveliaPackageProfileJsonInvalid,
    int SolveliaPackageContextMissing,
    int SolveliaPackageExtensionNamespacesMissing,
    int SolveliaPackageNamespaceMissing,
    int SolveliaPackageNamespaceUnreadable,
    int SolveliaPackageNamespaceProjectionMissing,
    int SolveliaPackageNamespaceProjectionInvalid,
    int SolveliaPackageExecutableNamespaceValidationApplicable,
    int SolveliaPackageExecutableBackupMissing,
    int SolveliaPackageExecutableBackupRecoverable,
    int SolveliaPackageExecutableBackupInactive,
    int SolveliaPackageExecutableBackupContentMismatch,
    int SolveliaPackageExecutableBackupSchemaMismatch,
    int SolveliaPackageExecutableBackupUnsafe,
    int SolveliaPackageReadOnlyGeneratedNamespaceActivationMissingCount,
    int SolveliaPackageReadOnlyGeneratedProjectionValidationApplicableCount,
    int SolveliaPackageReadOnlyGeneratedProjectionVisibleCount,
    string SolveliaPackageReadOnlyGeneratedProjectionHiddenReason,
    int SolveliaPackageReadOnlyGeneratedProjectionCandidateCount,
    int SolveliaPackageReadOnlyGeneratedProjectionCandidateFileCount,
    string SolveliaPackageCurrentPackageNextAction,
    string SolveliaPackageMemoryRoute,
    string SolveliaPackageMemoryStatus,
    string SolveliaPackageMemoryDisclosureBoundary,
    string SolveliaPackagePromptContextStatus,
    string SolveliaPackagePromptContextRoute,
    string SolveliaPackagePromptContextExportMode,
    int SolveliaPackagePromptContextRequiredFileCount,
    int SolveliaPackagePromptContextMissingFileCount,
    string SolveliaPackagePromptContextDisclosureBoundary,
    string SolveliaPackagePromptContextConsentBoundary,
    string SolveliaPackageWorkerHandoffStatus,
    string SolveliaPackageWorkerHandoffRoute,
    string SolveliaPackageWorkerHandoffMode,
    int SolveliaPackageWorkerHandoffSourceFileCount,
    int SolveliaPackageWorkerHandoffMissingSourceCount,
    string SolveliaPackageWorkerHandoffDisclosureBoundary,
    string SolveliaPackageWorkerHandoffConsentBoundary,
    string SolveliaPackageRuntimeTurnStatus,
    string SolveliaPackageRuntimeTurnRoute,
    string SolveliaPackageRuntimeTurnMode,
    int SolveliaPackageRuntimeTurnSourceFileCount,
    int SolveliaPackageRuntimeTurnMissingSourceCount,
    string SolveliaPackageRuntimeTurnDisclosureBoundary,
    string SolveliaPackageRuntimeTurnConsentBoundary,
    string SolveliaPackageSourceReferenceStatus,
    string SolveliaPackageSourceReferenceRoute,
    string SolveliaPackageSourceReferenceMode,
    int SolveliaPackageSourceReferenceSourceFileCount,
    string SolveliaPackageSourceReferenceSolveliaRuntimeSource,
    string SolveliaPackageSourceReferenceGaldeVosMemorySource,
    string SolveliaPackageSourceReferenceRequiredPersonaSource,
    string SolveliaPackageSourceReferenceDisclosureBoundary,
    string SolveliaPackageSourceReferenceRequirement,
    string SolveliaPackageLmRuntimeHandoffStatus,
    string SolveliaPackageLmRuntimeHandoffRoute,
    string SolveliaPackageLmRuntimeHandoffMode,
    int SolveliaPackageLmRuntimeHandoffSourceRefCount,
    string SolveliaPackageLmRuntimeHandoffWorkerArchiveState,
    string SolveliaPackageLmRuntimeHandoffReason,
    bool SolveliaPackageLmRuntimeHandoffAccepted,
    string SolveliaPackageLmRuntimeHandoffSourceReference,
    string SolveliaPackageLmRuntimeHandoffSourceDigest,
    string SolveliaPackageLmRuntimeHandoffDisclosureBoundary,
    string SolveliaPackageLmRuntimeHandoffRequirement);
