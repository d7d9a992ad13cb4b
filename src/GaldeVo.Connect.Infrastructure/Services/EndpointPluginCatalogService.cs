/*
 * Builds a list of endpoint plugins from one fixed core entry and the `*.plugin.json` manifest
 * files in a `Plugins` folder under the app data root. The two known manifests, dorterio and
 * memoryendpoints, are each read through ReadManifestAsync. A read result maps to a descriptor by
 * status: a missing file becomes "available", an unreadable or policy-rejected manifest becomes
 * "blocked", and an accepted one becomes "installed". Any other manifest in the folder is listed
 * as a blocked unknown plugin. The per-plugin getters rebuild the whole catalog on every call and
 * fall back to a blocked descriptor when the id is not found.
 */
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;
using StringComparer = System.StringComparer;
using JsonException = System.Text.Json.JsonException;
using IOException = System.IO.IOException;
using Path = System.IO.Path;
using UnauthorizedAccessException = System.UnauthorizedAccessException;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed class EndpointPluginCatalogService : IEndpointPluginCatalogService
{
    /// <summary>
    /// Joined onto the app data root by GetPluginsRoot; the known manifest paths and the folder
    /// scan for unknown manifests both start from it.
    /// </summary>
    private const string PluginsDirectoryName = "Plugins";

    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;

    public EndpointPluginCatalogService(IAppDataPathProvider pathProvider, IFileSystem fileSystem)
    {
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
    }

    public async Task<EndpointPluginCatalogSnapshot> GetCatalogAsync(CancellationToken cancellationToken = default)
    {
        // Nothing is cached, so every call reads the disk again; a manifest added or removed
        // between two calls shows up on the next one.
        var pluginsRoot = GetPluginsRoot();
        var remoteManifestPath = Path.Combine(pluginsRoot, "dorterio.com.plugin.json");
        var memoryManifestPath = Path.Combine(pluginsRoot, "memoryendpoints.com.plugin.json");
        // The order is fixed: core first, then dorterio, then memoryendpoints, each awaited in
        // turn, and unknown manifests are appended after them in the order ListFiles yields.
        var plugins = new List<EndpointPluginDescriptor>
        {
            CreateCoreDescriptor(),
            await CreateDorteRioDescriptorAsync(remoteManifestPath, cancellationToken).ConfigureAwait(false),
            await CreateMemoryEndpointsDescriptorAsync(memoryManifestPath, cancellationToken).ConfigureAwait(false)
        };
        // The two known paths are built with the same Path.Combine as the files ListFiles returns,
        // so the skip below only works while both produce paths in the same form. Matching ignores
        // case, so "DorteRio.com.plugin.json" is skipped too, not also listed as unknown.
        var knownManifestPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            remoteManifestPath,
            memoryManifestPath
        };
        foreach (var manifestPath in fileSystem.ListFiles(pluginsRoot, "*.plugin.json"))
        {
            // Checked before each unknown manifest is read, so a cancelled scan stops between
            // files rather than partway through the list build.
            cancellationToken.ThrowIfCancellationRequested();
            if (knownManifestPaths.Contains(manifestPath))
            {
                continue;
            }

            // JSON and I/O failures become a blocked entry with a finding instead of ending the
            // scan, so one bad file does not hide the others.
            plugins.Add(await CreateUnknownDescriptorAsync(manifestPath, cancellationToken).ConfigureAwait(false));
        }

        return new EndpointPluginCatalogSnapshot
        {
            Plugins = plugins
        };
    }

    public async Task<EndpointPluginDescriptor> GetDorteRioPluginAsync(CancellationToken cancellationToken = default)
    {
        var snapshot = await GetCatalogAsync(cancellationToken).ConfigureAwait(false);
        // GetCatalogAsync always adds an entry with this id, so the fallback is reached only when
        // FindPlugin does not return it; an unknown manifest may also declare PluginId
        // "dorterio.com", so the list can hold two entries with that id.
        return snapshot.FindPlugin("dorterio.com") ?? new EndpointPluginDescriptor
        {
            PluginId = "dorterio.com",
            DisplayName = "DorteRio.com",
            Domain = "dorterio.com",
            InstallState = "blocked",
            IsWorkingToday = true,
            RuntimeAuthorityGranted = false,
            RequiresSeparateInstall = true,
            IntakeStatus = "blocked",
            Findings = ["DorteRio.com plugin descriptor was missing from the catalog."]
        };
    }

    public async Task<bool> IsDorteRioPluginInstalledAsync(CancellationToken cancellationToken = default)
    {
        // Rebuilds the full catalog, including reading every manifest in the folder, just to read
        // one flag.
        var plugin = await GetDorteRioPluginAsync(cancellationToken).ConfigureAwait(false);
        return plugin.IsInstalled;
    }

    public async Task<EndpointPluginDescriptor> GetMemoryEndpointsPluginAsync(CancellationToken cancellationToken = default)
    {
        var snapshot = await GetCatalogAsync(cancellationToken).ConfigureAwait(false);
        // Same fallback as for dorterio, with the memory id.
        return snapshot.FindPlugin("memoryendpoints.com") ?? new EndpointPluginDescriptor
        {
            PluginId = "memoryendpoints.com",
            DisplayName = "MemoryEndpoints.com",
            Domain = "memoryendpoints.com",
            InstallState = "blocked",
            IsWorkingToday = true,
            RuntimeAuthorityGranted = false,
            RequiresSeparateInstall = true,
            IntakeStatus = "blocked",
            Findings = ["MemoryEndpoints.com plugin descriptor was missing from the catalog."]
        };
    }

    public async Task<bool> IsMemoryEndpointsPluginInstalledAsync(CancellationToken cancellationToken = default)
    {
        var plugin = await GetMemoryEndpointsPluginAsync(cancellationToken).ConfigureAwait(false);
        return plugin.IsInstalled;
    }

    private string GetPluginsRoot()
    {
        // Only builds the path; nothing here creates the folder or checks that it exists.
        return Path.Combine(pathProvider.GetRootDirectory(), PluginsDirectoryName);
    }

    /// <summary>
    /// Needs no file, so the core entry is present and "accepted" whatever the Plugins folder
    /// holds, and it grants no runtime authority.
    /// </summary>
    private static EndpointPluginDescriptor CreateCoreDescriptor()
    {
        return new EndpointPluginDescriptor
        {
            PluginId = "galdevos.com",
            DisplayName = "GaldeVos",
            Domain = "galdevos.com",
            InstallState = "core",
            IsCoreApp = true,
            IsWorkingToday = true,
            RuntimeAuthorityGranted = false,
            RequiresSeparateInstall = false,
            IntakeStatus = "accepted",
            Capabilities = ["local-models", "local-chat", "local-approval-queue", "owner-scoped-local-actions"],
            Findings = ["GaldeVos is the core local-first app and remains usable without a website account.", "Core install grants no remote runtime authority."]
        };
    }

    private async Task<EndpointPluginDescriptor> CreateDorteRioDescriptorAsync(string manifestPath, CancellationToken cancellationToken)
    {
        var result = await ReadManifestAsync(manifestPath, cancellationToken).ConfigureAwait(false);
        // "missing" is set only by ReadManifestAsync when the file does not exist, so this branch
        // means nothing was installed yet and reports "available" with the policy's allowed
        // capabilities.
        if (string.Equals(result.IntakeStatus, "missing", StringComparison.OrdinalIgnoreCase))
        {
            return new EndpointPluginDescriptor
            {
                PluginId = "dorterio.com",
                DisplayName = "DorteRio.com",
                Domain = "dorterio.com",
                InstallState = "available",
                IsWorkingToday = true,
                RuntimeAuthorityGranted = false,
                RequiresSeparateInstall = true,
                InstallManifestPath = manifestPath,
                IntakeStatus = "missing",
                Capabilities = EndpointPluginCatalogPolicy.DorteRioAllowedCapabilities,
                Findings =
                [
                    "DorteRio.com is supported by this build but requires a separate plugin install manifest.",
                    "Remote handoff, background sync, and protected remote messages stay disabled until plugin intake accepts that manifest."
                ]
            };
        }

        // A null manifest at this point means the file existed but failed to parse or parsed as
        // null, and the read findings carry the reason.
        if (result.Manifest is null)
        {
            return CreateBlockedRemoteDescriptor(manifestPath, result.Findings);
        }

        // A file that parsed well still has to pass policy; a rejected one is blocked with the
        // policy's findings, not the read's.
        var validation = EndpointPluginCatalogPolicy.ValidateDorteRioManifest(result.Manifest);
        if (!validation.Accepted)
        {
            return CreateBlockedRemoteDescriptor(manifestPath, validation.Findings);
        }

        // This is the only descriptor in the file that sets RuntimeAuthorityGranted to true.
        // Capabilities come from the manifest itself, not the allowed list. If validation returned
        // no findings, a single default message is used; for example, zero findings gives the one
        // "separate install accepted" line.
        return new EndpointPluginDescriptor
        {
            PluginId = "dorterio.com",
            DisplayName = string.IsNullOrWhiteSpace(result.Manifest.DisplayName)
                ? "DorteRio.com"
                : result.Manifest.DisplayName,
            Domain = "dorterio.com",
            InstallState = "installed",
            IsWorkingToday = true,
            RuntimeAuthorityGranted = true,
            RequiresSeparateInstall = true,
            InstallManifestPath = manifestPath,
            IntakeStatus = "accepted",
            Capabilities = result.Manifest.Capabilities,
            Findings = validation.Findings.Count > 0
                ? validation.Findings
                : ["DorteRio.com separate install accepted; remote access consent boundary granted for protected remote messages."]
        };
    }

    /// <summary>
    /// Follows the same missing, null and rejected branches as the dorterio path, with the memory
    /// policy and memory defaults.
    /// </summary>
    private async Task<EndpointPluginDescriptor> CreateMemoryEndpointsDescriptorAsync(string manifestPath, CancellationToken cancellationToken)
    {
        var result = await ReadManifestAsync(manifestPath, cancellationToken).ConfigureAwait(false);
        if (string.Equals(result.IntakeStatus, "missing", StringComparison.OrdinalIgnoreCase))
        {
            return new EndpointPluginDescriptor
            {
                PluginId = "memoryendpoints.com",
                DisplayName = "MemoryEndpoints.com",
                Domain = "memoryendpoints.com",
                InstallState = "available",
                IsWorkingToday = true,
                RuntimeAuthorityGranted = false,
                RequiresSeparateInstall = true,
                InstallManifestPath = manifestPath,
                IntakeStatus = "missing",
                Capabilities = EndpointPluginCatalogPolicy.MemoryEndpointsAllowedCapabilities,
                Findings =
                [
                    "MemoryEndpoints.com is supported by this build but requires a separate plugin install manifest.",
                    "Public-safe memory save/search and shared-agent memory stay disabled until plugin intake accepts that manifest and owner settings are enabled."
                ]
            };
        }

        if (result.Manifest is null)
        {
            return CreateBlockedMemoryDescriptor(manifestPath, result.Findings);
        }

        var validation = EndpointPluginCatalogPolicy.ValidateMemoryEndpointsManifest(result.Manifest);
        if (!validation.Accepted)
        {
            return CreateBlockedMemoryDescriptor(manifestPath, validation.Findings);
        }

        // Unlike dorterio, RuntimeAuthorityGranted stays false even when accepted, and the
        // validation findings are passed through as they are, so Findings can be an empty list.
        return new EndpointPluginDescriptor
        {
            PluginId = "memoryendpoints.com",
            DisplayName = string.IsNullOrWhiteSpace(result.Manifest.DisplayName)
                ? "MemoryEndpoints.com"
                : result.Manifest.DisplayName,
            Domain = "memoryendpoints.com",
            InstallState = "installed",
            IsWorkingToday = true,
            RuntimeAuthorityGranted = false,
            RequiresSeparateInstall = true,
            InstallManifestPath = manifestPath,
            IntakeStatus = "accepted",
            Capabilities = result.Manifest.Capabilities,
            Findings = validation.Findings
        };
    }

    private async Task<EndpointPluginDescriptor> CreateUnknownDescriptorAsync(string manifestPath, CancellationToken cancellationToken)
    {
        var result = await ReadManifestAsync(manifestPath, cancellationToken).ConfigureAwait(false);
        // A null manifest, or one with a blank PluginId, falls back to the file name; for example,
        // `.../Plugins/acme.plugin.json` gives the id "acme.plugin.json".
        var pluginId = result.Manifest?.PluginId;
        if (string.IsNullOrWhiteSpace(pluginId))
        {
            pluginId = Path.GetFileName(manifestPath);
        }

        return new EndpointPluginDescriptor
        {
            PluginId = pluginId,
            DisplayName = string.IsNullOrWhiteSpace(result.Manifest?.DisplayName) ? "Unknown endpoint plugin" : result.Manifest.DisplayName,
            Domain = result.Manifest?.Domain ?? string.Empty,
            InstallState = "blocked",
            IsWorkingToday = false,
            RuntimeAuthorityGranted = false,
            RequiresSeparateInstall = true,
            InstallManifestPath = manifestPath,
            IntakeStatus = "blocked",
            Capabilities = result.Manifest?.Capabilities ?? [],
            Findings = ["Unknown endpoint plugin manifests are blocked by default.", .. result.Findings]
        };
    }

    /// <summary>
    /// Blocked dorterio entries advertise the policy's allowed capabilities rather than whatever
    /// the rejected manifest declared, and they keep IsWorkingToday true, unlike unknown plugins.
    /// </summary>
    private static EndpointPluginDescriptor CreateBlockedRemoteDescriptor(string manifestPath, IReadOnlyList<string> findings)
    {
        return new EndpointPluginDescriptor
        {
            PluginId = "dorterio.com",
            DisplayName = "DorteRio.com",
            Domain = "dorterio.com",
            InstallState = "blocked",
            IsWorkingToday = true,
            RuntimeAuthorityGranted = false,
            RequiresSeparateInstall = true,
            InstallManifestPath = manifestPath,
            IntakeStatus = "blocked",
            Capabilities = EndpointPluginCatalogPolicy.DorteRioAllowedCapabilities,
            Findings = findings
        };
    }

    private static EndpointPluginDescriptor CreateBlockedMemoryDescriptor(string manifestPath, IReadOnlyList<string> findings)
    {
        return new EndpointPluginDescriptor
        {
            PluginId = "memoryendpoints.com",
            DisplayName = "MemoryEndpoints.com",
            Domain = "memoryendpoints.com",
            InstallState = "blocked",
            IsWorkingToday = true,
            RuntimeAuthorityGranted = false,
            RequiresSeparateInstall = true,
            InstallManifestPath = manifestPath,
            IntakeStatus = "blocked",
            Capabilities = EndpointPluginCatalogPolicy.MemoryEndpointsAllowedCapabilities,
            Findings = findings
        };
    }

    private async Task<ManifestReadResult> ReadManifestAsync(string manifestPath, CancellationToken cancellationToken)
    {
        // The "missing" status returned here is what the known-plugin builders turn into an
        // "available" install state.
        if (!fileSystem.FileExists(manifestPath))
        {
            return new ManifestReadResult(null, "missing", ["Plugin install manifest is missing."]);
        }

        try
        {
            // `await using` disposes the stream when the try block is left, whether it returns or
            // throws.
            await using var stream = fileSystem.OpenRead(manifestPath);
            var manifest = await JsonSerializer.DeserializeAsync(
                stream,
                GaldeVoJsonContext.Default.EndpointPluginInstallManifest,
                cancellationToken).ConfigureAwait(false);
            // Deserializing returns null when the file holds the JSON literal null; that case is
            // treated as blocked rather than accepted.
            return manifest is null
                ? new ManifestReadResult(null, "blocked", ["Plugin install manifest parsed as null."])
                : new ManifestReadResult(manifest, "accepted", []);
        }
        catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException)
        {
            return new ManifestReadResult(null, "blocked", [$"Plugin install manifest could not be read as valid JSON: {exception.GetType().Name}."]);
        }
    }
    /// <summary>
    /// IntakeStatus is one of "missing", "blocked" or "accepted", as set above, and Manifest is
    /// non-null only with "accepted".
    /// </summary>
    private sealed record ManifestReadResult(
        EndpointPluginInstallManifest? Manifest,
        string IntakeStatus,
        IReadOnlyList<string> Findings);
}
