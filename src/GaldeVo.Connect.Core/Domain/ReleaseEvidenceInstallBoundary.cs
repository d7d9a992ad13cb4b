/*
 * Holds one string per capability, each defaulting to "disabled", so a new instance reports every
 * listed capability as disabled until an initializer sets another value; each Display name gives
 * that property's readable label.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// As a sealed record with init-only properties, values are fixed once built; a changed copy comes
/// from a with expression, and equality compares all eleven strings.
/// </summary>
public sealed record ReleaseEvidenceInstallBoundary
{
    /// <summary>
    /// Each value is a free-form string, so nothing here limits it to "disabled" or to any fixed
    /// set.
    /// </summary>
    [Display(Name = "Runtime Endpoint Access")]
    public string RuntimeEndpointAccess { get; init; } = "disabled";

    [Display(Name = "Localhost Fetch")]
    public string LocalhostFetch { get; init; } = "disabled";

    [Display(Name = "Filesystem Read")]
    public string FilesystemRead { get; init; } = "disabled";

    [Display(Name = "Command Execution")]
    public string CommandExecution { get; init; } = "disabled";

    [Display(Name = "Mcp Relay")]
    public string McpRelay { get; init; } = "disabled";

    [Display(Name = "Tunnel")]
    public string Tunnel { get; init; } = "disabled";

    [Display(Name = "Private Network Scan")]
    public string PrivateNetworkScan { get; init; } = "disabled";

    [Display(Name = "Credential Access")]
    public string CredentialAccess { get; init; } = "disabled";

    [Display(Name = "Uploads")]
    public string Uploads { get; init; } = "disabled";

    [Display(Name = "Telemetry Transmission")]
    public string TelemetryTransmission { get; init; } = "disabled";

    [Display(Name = "Cloud Push Notifications")]
    public string CloudPushNotifications { get; init; } = "disabled";
}
