namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Person goal: keep shared infrastructure site labels consistent.
/// Workflow: map a service site to the public operator-facing site label before exposing status records.
/// Boundary: naming policy only; no database access, HTTP access, secrets, or real credentials.
/// </summary>
public static class SharedAccountInfrastructureStatusPolicy
{
    public static SharedAccountInfrastructureReadiness Create(
        SharedAccountInfrastructureSite site,
        SharedAccountInfrastructureStatus? status)
    {
        // A null status becomes an all-false status, so the record reads as needing attention
        // rather than failing.
        return new SharedAccountInfrastructureReadiness
        {
            Site = GetSiteLabel(site),
            Status = status ?? new SharedAccountInfrastructureStatus()
        };
    }

    public static string GetSiteLabel(SharedAccountInfrastructureSite site)
    {
        // Any site value outside the two named members, such as an unnamed cast number, throws
        // instead of producing a blank label.
        return site switch
        {
            SharedAccountInfrastructureSite.GaldeVos => "GaldeVos.com",
            SharedAccountInfrastructureSite.DorteRio => "DorteRio.com",
            _ => throw new ArgumentOutOfRangeException(nameof(site), site, "Unknown shared-account infrastructure site.")
        };
    }
}
