namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// The caller's wording for the three license sidecar refusals, so one content policy serves
/// intake, stored-snapshot and download hand-off findings.
/// </summary>
internal sealed record LocalModelLicenseSidecarFindingText(
    string MissingLicenseId,
    string LocalUseNotDeclared,
    string LocalUseNotAllowed);
