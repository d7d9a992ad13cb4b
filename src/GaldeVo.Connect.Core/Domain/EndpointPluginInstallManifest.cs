/*
 * Records what an installed endpoint plugin declares about itself: identity, install kind,
 * version, install time, enabled and user-approval flags, and capabilities. String and list
 * properties default to empty rather than null, and InstalledUtc defaults to
 * DateTimeOffset.MinValue.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record EndpointPluginInstallManifest
{
    public string Schema { get; init; } = "galdevo.endpoint-plugin-install.v1";

    public string PluginId { get; init; } = string.Empty;

    public string DisplayName { get; init; } = string.Empty;

    public string Domain { get; init; } = string.Empty;

    public string InstallKind { get; init; } = string.Empty;

    public string Version { get; init; } = string.Empty;

    public DateTimeOffset InstalledUtc { get; init; }

    public bool Enabled { get; init; }

    public bool UserApproved { get; init; }

    public IReadOnlyList<string> Capabilities { get; init; } = Array.Empty<string>();
}
