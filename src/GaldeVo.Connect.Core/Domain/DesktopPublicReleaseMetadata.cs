/*
 * Describes a public desktop release by version, phase and name, and gives each instance its own
 * empty, mutable list of install channels.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record DesktopPublicReleaseMetadata
{
    public string Version { get; init; } = string.Empty;

    public string Phase { get; init; } = string.Empty;

    public string ReleaseName { get; init; } = string.Empty;

    public List<DesktopPublicReleaseInstallChannel> InstallChannels { get; init; } = new();
}
