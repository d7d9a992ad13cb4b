/*
 * Immutable record that reports the outcome of a MemoryEndpoints connection test as separate
 * pass/fail flags, a search item count, a status message and findings, all set through init-only
 * properties.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record MemoryEndpointsConnectionTestResult
{
    public bool Attempted { get; init; }
    public bool Succeeded { get; init; }
    public bool PluginInstalled { get; init; }
    public bool SettingsEnabled { get; init; }
    public bool AuthConfiguredExternally { get; init; }
    public bool SecretAvailable { get; init; }
    public bool SubmitAccepted { get; init; }
    public bool SearchAccepted { get; init; }
    public bool ReceiptIdPresent { get; init; }
    public int SearchItemCount { get; init; }
    public string StatusMessage { get; init; } = "MemoryEndpoints connection has not been tested.";
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
    /// <summary>
    /// Unlike the other flags, this one defaults to true, so a result built without setting it
    /// still reports values as redacted.
    /// </summary>
    public bool ValuesRedacted { get; init; } = true;
    public bool RawCredentialExposed { get; init; }
    public bool RawPayloadExposed { get; init; }
}
