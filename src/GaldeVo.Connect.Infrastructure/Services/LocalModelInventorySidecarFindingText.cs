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
    Func<string, string> BlockedSourceType)
{
    /// <summary>
    /// The intake wording (verifier and folder review) after the caller's prefix.
    /// </summary>
    public static LocalModelInventorySidecarFindingText ForIntake(string prefix) => new(
        prefix + "inventory sidecar must declare an accepted model format.",
        format => $"{prefix}inventory sidecar declares unsupported model format {format}.",
        prefix + "inventory sidecar format does not match the artifact.",
        prefix + "inventory sidecar must pin a revision.",
        prefix + "inventory sidecar must declare compatible hardware fit.",
        prefix + "inventory sidecar declares a runtime, network, provider API, telemetry, command, Python, or conversion requirement.",
        sourceType => $"{prefix}inventory sidecar source type is blocked from direct local model intake: {sourceType}.");
}
