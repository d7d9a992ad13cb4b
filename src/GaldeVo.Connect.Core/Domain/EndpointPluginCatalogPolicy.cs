/*
 * Decides which endpoint plugins count as current, selectable add-ons and checks their install
 * manifests before intake is accepted. The two selection predicates share a common gate: the
 * plugin is not a core app, is working today and has one of the two known add-on ids. On top of
 * that, each predicate adds its own state checks. Each manifest validator runs every check,
 * collecting one finding per failure. It returns a blocked result when any finding exists, and an
 * accepted result carrying fixed informational findings otherwise.
 */
namespace GaldeVo.Connect.Core.Domain;

public static class EndpointPluginCatalogPolicy
{
    public const string CatalogSchema = "galdevo.endpoint-plugin-catalog.v1";
    /// <summary>
    /// Every install manifest must carry this schema string, compared case-insensitively by
    /// RequireExact.
    /// </summary>
    public const string InstallManifestSchema = "galdevo.endpoint-plugin-install.v1";
    public const string SeparateInstallKind = "separate-install";
    public const string GaldeVosPluginId = "galdevos.com";
    public const string DorteRioPluginId = "dorterio.com";
    public const string MemoryEndpointsPluginId = "memoryendpoints.com";
    public const string DorteRioManifestFileName = "dorterio.com.plugin.json";
    public const string MemoryEndpointsManifestFileName = "memoryendpoints.com.plugin.json";

    /// <summary>
    /// Allowlist matched case-insensitively, so "Protected-Remote-Messages" passes. A manifest
    /// listing any value outside it is blocked, even when its other capabilities are allowed.
    /// </summary>
    public static readonly IReadOnlyList<string> DorteRioAllowedCapabilities =
    [
        "plugin-gated-remote-control",
        "protected-remote-messages",
        "authenticated-remote-instructions"
    ];

    public static readonly IReadOnlyList<string> MemoryEndpointsAllowedCapabilities =
    [
        "shared-agent-memory",
        "public-safe-memory-save",
        "hosted-memory-search",
        "agent-current-message-lane"
    ];

    /// <summary>
    /// Selectable means passing the shared gate with any install state except "planned", matched
    /// case-insensitively. Installation and intake status are not checked here, so an uninstalled
    /// plugin can still be selectable.
    /// </summary>
    public static bool IsCurrentSelectablePlugin(EndpointPluginDescriptor plugin)
    {
        return !plugin.IsCoreApp
            && plugin.IsWorkingToday
            && IsKnownSelectablePluginId(plugin.PluginId)
            && !string.Equals(plugin.InstallState, "planned", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Stricter than selection: the plugin must also be installed and have intake status
    /// "accepted". InstallState is not consulted, so this outcome depends on IsInstalled alone.
    /// </summary>
    public static bool IsCurrentSettingsTabPlugin(EndpointPluginDescriptor plugin)
    {
        return !plugin.IsCoreApp
            && plugin.IsWorkingToday
            && IsKnownSelectablePluginId(plugin.PluginId)
            && plugin.IsInstalled
            && string.Equals(plugin.IntakeStatus, "accepted", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A null manifest is blocked with a single finding. Otherwise every field check runs, so one
    /// result can report several problems at once, listed in check order.
    /// </summary>
    public static EndpointPluginIntakeValidation ValidateDorteRioManifest(EndpointPluginInstallManifest? manifest)
    {
        if (manifest is null)
        {
            return new EndpointPluginIntakeValidation
            {
                Accepted = false,
                IntakeStatus = "blocked",
                Findings = ["DorteRio.com plugin manifest could not be parsed."]
            };
        }

        // Findings collect instead of returning early. For example, a wrong pluginId plus one
        // unknown capability yields exactly two findings: "pluginId must be 'dorterio.com'." and
        // "unsupported capability '…'."
        var findings = new List<string>();
        RequireExact(findings, "schema", manifest.Schema, InstallManifestSchema);
        RequireExact(findings, "pluginId", manifest.PluginId, DorteRioPluginId);
        // The domain must equal the plugin id string itself, not some separate host value.
        RequireExact(findings, "domain", manifest.Domain, DorteRioPluginId);
        RequireExact(findings, "installKind", manifest.InstallKind, SeparateInstallKind);
        if (string.IsNullOrWhiteSpace(manifest.Version))
        {
            findings.Add("version is required.");
        }

        // Both the default value and any non-zero offset fail. A timestamp carrying +02:00 is
        // rejected even though it names a valid instant.
        if (manifest.InstalledUtc == default || manifest.InstalledUtc.Offset != TimeSpan.Zero)
        {
            findings.Add("installedUtc must be a non-default UTC timestamp.");
        }

        if (!manifest.Enabled)
        {
            findings.Add("enabled must be true.");
        }

        if (!manifest.UserApproved)
        {
            findings.Add("userApproved must be true.");
        }

        // An empty list produces just this finding, because the loop below adds nothing for it.
        // Repeated allowed capabilities each pass without a finding.
        if (manifest.Capabilities.Count == 0)
        {
            findings.Add("at least one DorteRio.com capability is required.");
        }

        foreach (var capability in manifest.Capabilities)
        {
            if (!DorteRioAllowedCapabilities.Contains(capability, StringComparer.OrdinalIgnoreCase))
            {
                findings.Add($"unsupported capability '{capability}'.");
            }
        }

        // Any finding at all blocks intake. There is no partial acceptance.
        if (findings.Count > 0)
        {
            return new EndpointPluginIntakeValidation
            {
                Accepted = false,
                IntakeStatus = "blocked",
                Findings = findings
            };
        }

        // On success the findings are explanatory notes rather than problems, so callers must read
        // Accepted or IntakeStatus, not Findings.Count, to tell the outcomes apart.
        return new EndpointPluginIntakeValidation
        {
            Accepted = true,
            IntakeStatus = "accepted",
            Findings =
            [
                "DorteRio.com plugin manifest accepted as a separate install.",
                "Plugin installation records remote-access intent and grants the DorteRio remote-access consent boundary; local enablement, account authentication, and separate file/command/memory capability controls still apply."
            ]
        };
    }

    /// <summary>
    /// This mirrors the DorteRio validation and differs only in the expected id and domain,
    /// the allowed capability list and the messages.
    /// </summary>
    public static EndpointPluginIntakeValidation ValidateMemoryEndpointsManifest(EndpointPluginInstallManifest? manifest)
    {
        if (manifest is null)
        {
            return new EndpointPluginIntakeValidation
            {
                Accepted = false,
                IntakeStatus = "blocked",
                Findings = ["MemoryEndpoints.com plugin manifest could not be parsed."]
            };
        }

        var findings = new List<string>();
        RequireExact(findings, "schema", manifest.Schema, InstallManifestSchema);
        RequireExact(findings, "pluginId", manifest.PluginId, MemoryEndpointsPluginId);
        RequireExact(findings, "domain", manifest.Domain, MemoryEndpointsPluginId);
        RequireExact(findings, "installKind", manifest.InstallKind, SeparateInstallKind);
        if (string.IsNullOrWhiteSpace(manifest.Version))
        {
            findings.Add("version is required.");
        }

        if (manifest.InstalledUtc == default || manifest.InstalledUtc.Offset != TimeSpan.Zero)
        {
            findings.Add("installedUtc must be a non-default UTC timestamp.");
        }

        if (!manifest.Enabled)
        {
            findings.Add("enabled must be true.");
        }

        if (!manifest.UserApproved)
        {
            findings.Add("userApproved must be true.");
        }

        if (manifest.Capabilities.Count == 0)
        {
            findings.Add("at least one MemoryEndpoints.com capability is required.");
        }

        foreach (var capability in manifest.Capabilities)
        {
            // Checked against the MemoryEndpoints allowlist only, so a DorteRio capability such as
            // "protected-remote-messages" is reported as unsupported here.
            if (!MemoryEndpointsAllowedCapabilities.Contains(capability, StringComparer.OrdinalIgnoreCase))
            {
                findings.Add($"unsupported capability '{capability}'.");
            }
        }

        if (findings.Count > 0)
        {
            return new EndpointPluginIntakeValidation
            {
                Accepted = false,
                IntakeStatus = "blocked",
                Findings = findings
            };
        }

        return new EndpointPluginIntakeValidation
        {
            Accepted = true,
            IntakeStatus = "accepted",
            Findings =
            [
                "MemoryEndpoints.com plugin manifest accepted as a separate install.",
                "Plugin installation creates MemoryEndpoints settings readiness only; public-safe memory save/search still require owner enablement and a workspace key stored in current-user Windows Credential Manager."
            ]
        };
    }

    /// <summary>
    /// A null or differently cased value is handled by string.Equals: null never matches and adds a
    /// finding, while "DorteRio.com" matches "dorterio.com". The finding names the expected value,
    /// not the actual one.
    /// </summary>
    private static void RequireExact(List<string> findings, string fieldName, string? actual, string expected)
    {
        if (!string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add($"{fieldName} must be '{expected}'.");
        }
    }

    /// <summary>
    /// Only the two separately installed add-ons count, so the GaldeVos id is never selectable even
    /// when other flags allow it.
    /// </summary>
    private static bool IsKnownSelectablePluginId(string pluginId)
    {
        // Comparison ignores case, so "MemoryEndpoints.com" counts as known.
        return string.Equals(pluginId, DorteRioPluginId, StringComparison.OrdinalIgnoreCase)
            || string.Equals(pluginId, MemoryEndpointsPluginId, StringComparison.OrdinalIgnoreCase);
    }
}
