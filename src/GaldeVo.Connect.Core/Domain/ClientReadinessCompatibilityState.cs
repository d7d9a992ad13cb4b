namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Readiness of this client against the published release; NotChecked until a check has run.
/// </summary>
public enum ClientReadinessCompatibilityState
{
    NotChecked,
    Current,
    UpdateAvailable,
    Unavailable,
}
