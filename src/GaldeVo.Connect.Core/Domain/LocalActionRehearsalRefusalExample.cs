using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// A red-label request and the reason the rehearsal refuses it.
/// </summary>
public sealed record LocalActionRehearsalRefusalExample
{
    [Display(Name = "Request")]
    public string Request { get; init; } = string.Empty;

    [Display(Name = "Refusal Reason")]
    public string RefusalReason { get; init; } = string.Empty;
}
