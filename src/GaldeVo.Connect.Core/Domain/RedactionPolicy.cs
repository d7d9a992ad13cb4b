/*
 * Holds an immutable set of flags, one for each kind of secret content that can be redacted. Every
 * flag starts true, so a policy built without initializers redacts all seven kinds.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

public sealed record RedactionPolicy
{
    [Display(Name = "Policy Name")]
    public string PolicyName { get; init; } = "DefaultGaldeVoRedaction";

    [Display(Name = "Redact Access Tokens")]
    public bool RedactAccessTokens { get; init; } = true;

    [Display(Name = "Redact Refresh Tokens")]
    public bool RedactRefreshTokens { get; init; } = true;

    [Display(Name = "Redact Api Keys")]
    public bool RedactApiKeys { get; init; } = true;

    [Display(Name = "Redact Passwords")]
    public bool RedactPasswords { get; init; } = true;

    [Display(Name = "Redact Connection Strings")]
    public bool RedactConnectionStrings { get; init; } = true;

    [Display(Name = "Redact Environment Values")]
    public bool RedactEnvironmentValues { get; init; } = true;

    [Display(Name = "Redact Private Keys")]
    public bool RedactPrivateKeys { get; init; } = true;

    /// <summary>
    /// Returns a fresh instance with every property at its default. A caller can turn off one kind
    /// with a with-expression, for example Default() with { RedactPasswords = false }.
    /// </summary>
    public static RedactionPolicy Default() => new();
}
