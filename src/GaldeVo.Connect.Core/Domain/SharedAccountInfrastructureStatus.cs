namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

/// <summary>
/// Person goal: understand whether the shared account database and Mailgun settings are ready.
/// Boundary: stores readiness flags only and never stores database passwords, Mailgun keys, or secret previews.
/// </summary>
public sealed record SharedAccountInfrastructureStatus
{
    /// <summary>
    /// Snake-case JSON names are the wire contract; renaming them breaks readers that match these
    /// keys.
    /// </summary>
    [Display(Name = "Database Configured")]
    [JsonPropertyName("database_configured")]
    public bool DatabaseConfigured { get; init; }

    [Display(Name = "Runtime Initialized")]
    [JsonPropertyName("runtime_initialized")]
    public bool RuntimeInitialized { get; init; }

    /// <summary>
    /// Checked separately from the initialized flag, so a runtime can be initialized and still
    /// unavailable; shared auth needs both true and false here.
    /// </summary>
    [Display(Name = "Runtime Unavailable")]
    [JsonPropertyName("runtime_unavailable")]
    public bool RuntimeUnavailable { get; init; }

    [Display(Name = "Mailgun Configured")]
    [JsonPropertyName("mailgun_configured")]
    public bool MailgunConfigured { get; init; }

    /// <summary>
    /// When true, both readiness checks on the wrapping record report false, whatever the other
    /// flags say.
    /// </summary>
    [Display(Name = "Secret Values Exposed")]
    [JsonPropertyName("secret_values_exposed")]
    public bool SecretValuesExposed { get; init; }
}
