/*
 * Describes installable endpoint plugins and a catalog snapshot that holds them. Each descriptor
 * stores raw state strings and flags. Its computed properties turn InstallState and Findings into
 * user-facing labels, hints and summaries. The snapshot looks up plugins by id, ignoring case, and
 * IsDorteRioInstalled combines that lookup with the descriptor's IsInstalled check.
 */
using System.Text.Json;

namespace GaldeVo.Connect.Core.Domain;

public sealed record EndpointPluginDescriptor
{
    public string PluginId { get; init; } = string.Empty;

    public string DisplayName { get; init; } = string.Empty;

    public string Domain { get; init; } = string.Empty;

    public string InstallState { get; init; } = "available";

    public bool IsCoreApp { get; init; }

    public bool IsWorkingToday { get; init; }

    public bool RuntimeAuthorityGranted { get; init; }

    public bool RequiresSeparateInstall { get; init; }

    public string InstallManifestPath { get; init; } = string.Empty;

    public string IntakeStatus { get; init; } = "missing";

    public IReadOnlyList<string> Capabilities { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// An empty Findings list gives a fixed sentence; otherwise the findings are joined, so
    /// ["a","b"] becomes "a; b".
    /// </summary>
    public string FindingsSummary => Findings.Count == 0 ? "No plugin intake findings." : string.Join("; ", Findings);

    public bool IsInstalled => string.Equals(InstallState, "installed", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Matched after lowering PluginId, so "DorteRio.com" gets the same text; any unlisted
    /// id falls back to the generic line.
    /// </summary>
    public string UserSummary => PluginId.ToLowerInvariant() switch
    {
        "dorterio.com" => "Control this computer remotely after account sign-in and protected setup.",
        "memoryendpoints.com" => "Share public-safe memory and coordination with your approved agents.",
        _ => "Adds separately installed features to GaldeVo Connect."
    };

    /// <summary>
    /// InstallState is compared ignoring case. "installed" maps to Installed and "blocked" to Needs
    /// attention. Any other value, including the default "available" or an empty string, maps to
    /// Not installed.
    /// </summary>
    public string InstallStatusLabel => IsInstalled
        ? "Installed"
        : string.Equals(InstallState, "blocked", StringComparison.OrdinalIgnoreCase)
            ? "Needs attention"
            : "Not installed";

    /// <summary>
    /// Uses the same three-way split as InstallStatusLabel, so each label is paired with a matching
    /// hint.
    /// </summary>
    public string ManagementHint => IsInstalled
        ? "Select to manage"
        : string.Equals(InstallState, "blocked", StringComparison.OrdinalIgnoreCase)
            ? "Select for details"
            : "Select to learn more";
}

public sealed record EndpointPluginCatalogSnapshot
{
    public string Schema { get; init; } = "galdevo.endpoint-plugin-catalog.v1";

    public string CoreAppId { get; init; } = "galdevos.com";

    /// <summary>
    /// If ids differ only in case, FindPlugin returns the first matching entry in list order.
    /// </summary>
    public IReadOnlyList<EndpointPluginDescriptor> Plugins { get; init; } = Array.Empty<EndpointPluginDescriptor>();

    /// <summary>Finds a plugin by identifier.</summary>
    /// <param name="pluginId">The identifier to find.</param>
    public EndpointPluginDescriptor? FindPlugin(string pluginId)
        => Plugins.FirstOrDefault(plugin => string.Equals(plugin.PluginId, pluginId, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A missing plugin yields null, and null == true is false, so an absent entry counts as not
    /// installed.
    /// </summary>
    public bool IsDorteRioInstalled
        => FindPlugin("dorterio.com")?.IsInstalled == true;
}
