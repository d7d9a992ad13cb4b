/*
 * Pairs one install channel name with its artifact path and SHA-256 text, and each defaults to
 * empty.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record DesktopPublicReleaseInstallChannel
{
    public string Channel { get; init; } = string.Empty;

    public string ArtifactPath { get; init; } = string.Empty;

    public string Sha256 { get; init; } = string.Empty;
}
