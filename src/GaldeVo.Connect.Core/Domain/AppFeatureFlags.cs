/*
 * Declares the feature-flag record and the fixed set of safety-sensitive feature keys with their
 * default state. CreateDefaults builds one disabled flag per key through the Disabled helper.
 * SafetySensitiveKeys returns the same twelve keys as a case-insensitive set, giving a list of
 * defaults and a set for membership checks.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record AppFeatureFlag
{
    [Display(Name = "Feature Key")]
    public string FeatureKey { get; init; } = string.Empty;

    [Display(Name = "Is Enabled")]
    public bool IsEnabled { get; init; }

    [Display(Name = "Description")]
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// Derived from IsEnabled on every read, so it cannot drift from the flag.
    /// </summary>
    [Display(Name = "Status Label")]
    public string StatusLabel => IsEnabled ? "Enabled" : "Disabled";
}

public static class AppFeatureFlagKeys
{
    /// <summary>
    /// Each constant appears in both SafetySensitiveKeys and CreateDefaults; a key added here must
    /// be added to both lists to stay covered.
    /// </summary>
    public const string RuntimeConnector = "runtime.connector";
    public const string McpRelay = "mcp.relay";
    public const string McpToolExecution = "mcp.toolExecution";
    public const string CommandExecution = "command.execution";
    public const string ActiveTokenPolling = "oauth.devicePolling";
    public const string PrivateNetworkScan = "network.privateScan";
    public const string EndpointReplay = "endpoint.replay";
    public const string RealFolderRead = "real.folderRead";
    public const string RealLocalhostFetch = "real.localhostFetch";
    public const string CredentialScraping = "credential.scraping";
    public const string ArbitraryFileAccess = "arbitrary.fileAccess";
    public const string ShellExecution = "shell.execution";

    /// <summary>
    /// Builds a new set on each call, compared with OrdinalIgnoreCase, so "MCP.RELAY" and
    /// "mcp.relay" count as the same key.
    /// </summary>
    public static IReadOnlySet<string> SafetySensitiveKeys()
        => new HashSet<string>(
        [
            RuntimeConnector,
            McpRelay,
            McpToolExecution,
            CommandExecution,
            ActiveTokenPolling,
            PrivateNetworkScan,
            EndpointReplay,
            RealFolderRead,
            RealLocalhostFetch,
            CredentialScraping,
            ArbitraryFileAccess,
            ShellExecution
        ],
        StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Returns twelve flags, one per key constant, each with IsEnabled false; a new list is built
    /// on each call.
    /// </summary>
    public static IReadOnlyList<AppFeatureFlag> CreateDefaults()
        =>
        [
            Disabled(RuntimeConnector, "Runtime connector is planned and disabled."),
            Disabled(McpRelay, "Live MCP relay is planned and disabled."),
            Disabled(McpToolExecution, "MCP tool execution is disabled; descriptors are metadata-only."),
            Disabled(CommandExecution, "Command execution dispatch is disabled until the owner-scoped gate is active."),
            Disabled(ActiveTokenPolling, "Active OAuth device-code polling is disabled."),
            Disabled(PrivateNetworkScan, "Private-network scanning is disabled."),
            Disabled(EndpointReplay, "Endpoint replay is disabled."),
            Disabled(RealFolderRead, "Real folder reads are disabled; folder scopes are metadata-only."),
            Disabled(RealLocalhostFetch, "Real localhost HTTP fetches are disabled; localhost scopes are metadata-only."),
            Disabled(CredentialScraping, "Credential scraping is disabled."),
            Disabled(ArbitraryFileAccess, "Arbitrary file access is disabled."),
            Disabled(ShellExecution, "Shell execution is disabled.")
        ];

    /// <summary>
    /// Sets IsEnabled explicitly to false even though that is the bool default, so every entry
    /// built here is off.
    /// </summary>
    private static AppFeatureFlag Disabled(string key, string description)
        => new()
        {
            FeatureKey = key,
            IsEnabled = false,
            Description = description
        };
}
