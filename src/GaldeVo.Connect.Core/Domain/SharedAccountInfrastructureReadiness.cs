namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// Person goal: show one site's shared account and Mailgun readiness without exposing secret values.
/// Boundary: includes only site names, status flags, and operator-safe human summaries.
/// </summary>
public sealed record SharedAccountInfrastructureReadiness
{
    [Display(Name = "Site")]
    public string Site { get; init; } = string.Empty;

    [Display(Name = "Status")]
    public SharedAccountInfrastructureStatus Status { get; init; } = new();

    /// <summary>
    /// All four conditions must hold; a default status with every flag false yields false.
    /// </summary>
    [Display(Name = "Shared Auth Ready")]
    public bool SharedAuthReady =>
        Status.DatabaseConfigured &&
        Status.RuntimeInitialized &&
        !Status.RuntimeUnavailable &&
        !Status.SecretValuesExposed;

    /// <summary>
    /// Ignores the database and runtime flags, so mail can be ready while shared auth is not.
    /// </summary>
    [Display(Name = "Mailgun Ready")]
    public bool MailgunReady =>
        Status.MailgunConfigured &&
        !Status.SecretValuesExposed;

    /// <summary>
    /// Reports ready only when both checks pass; an empty site name gives a summary starting with a
    /// space.
    /// </summary>
    [Display(Name = "Summary")]
    public string Summary =>
        SharedAuthReady && MailgunReady
            ? Site + " shared account infrastructure is ready."
            : Site + " shared account infrastructure needs attention.";
}
