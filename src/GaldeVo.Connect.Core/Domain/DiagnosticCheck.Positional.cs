namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// CheckedUtc is a DateTimeOffset, unlike the text timestamps in the report records.
/// </summary>
public sealed record DiagnosticCheck(
    string Key,
    string Title,
    DiagnosticCheckStatus Status,
    DiagnosticCheckSeverity Severity,
    string Detail,
    string Remediation,
    DateTimeOffset CheckedUtc);
