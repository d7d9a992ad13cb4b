namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// The caller's wording for the three license sidecar refusals, so one content policy serves
/// intake, stored-snapshot and download hand-off findings.
/// </summary>
internal sealed record LocalModelLicenseSidecarFindingText(
    string MissingLicenseId,
    string LocalUseNotDeclared,
    string LocalUseNotAllowed)
{
    /// <summary>
    /// The intake wording (verifier and folder review) after the caller's prefix.
    /// </summary>
    public static LocalModelLicenseSidecarFindingText ForIntake(string prefix) => new(
        prefix + "license sidecar must include licenseId, license, or spdxId.",
        prefix + "license sidecar must explicitly allow local use.",
        prefix + "license sidecar does not allow local use.");
}
