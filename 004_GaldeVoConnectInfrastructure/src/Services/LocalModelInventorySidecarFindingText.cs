namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// The caller's wording for the inventory sidecar refusals; the two functions receive the declared
/// format or source type.
/// </summary>
internal sealed record LocalModelInventorySidecarFindingText(
    string MissingFormat,
    Func<string, string> UnsupportedFormat,
    string FormatMismatch,
    string MissingRevision,
    string IncompatibleHardwareFit,
    string BlockedRequirement,
    Func<string, string> BlockedSourceType);
