namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// ApiProbes is the only nullable list here; PortChecks and Checks are not marked nullable.
/// </summary>
public sealed record DiagnosticReport(
    string ReportId,
    DateTimeOffset CreatedUtc,
    string OverallStatus,
    IReadOnlyList<DiagnosticPortCheck> PortChecks,
    IReadOnlyList<DiagnosticApiProbe>? ApiProbes,
    DiagnosticBindingStatus BindingStatus,
    DiagnosticEnterpriseReadiness EnterpriseReadiness,
    DiagnosticGovernanceIntegrity GovernanceIntegrity,
    DiagnosticMemoryStorageSeparation MemoryStorageSeparation,
    DiagnosticMemoryStoreStatus MemoryStoreStatus,
    DiagnosticAgentAlignmentStatus AgentAlignment,
    IReadOnlyList<DiagnosticCheck> Checks,
    string ActiveProjectName,
    string DetectedProjectName,
    string DetectedProjectPath,
    string SessionProjectName,
    string SessionProjectPath,
    string InstallProjectName,
    string InstallProjectPath,
    string ProjectSessionRemediation);
