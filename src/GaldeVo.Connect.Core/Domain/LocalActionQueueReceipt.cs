/*
 * Immutable receipt that pairs a plan's SHA-256 string with its validation result and grant
 * binding evidence, stamped with a generation time and default disclaimers.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalActionQueueReceipt
{
    [Display(Name = "Receipt Version")]
    public string ReceiptVersion { get; init; } = "1.0";

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Plan SHA 256")]
    public string PlanSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to a new empty result, so Valid reads false until a real result is assigned.
    /// </summary>
    [Display(Name = "Validation Result")]
    public LocalActionQueueValidationResult ValidationResult { get; init; } = new();

    [Display(Name = "Grant Binding Evidence")]
    public LocalActionQueueGrantBindingEvidence GrantBindingEvidence { get; init; } = new();

    /// <summary>
    /// Four fixed disclaimer statements are the default; an initializer replaces the whole list
    /// rather than adding to it.
    /// </summary>
    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } =
    [
        "This receipt is not Microsoft Store approval.",
        "This receipt is not runtime safety certification.",
        "This receipt is not credential validation or third-party human approval.",
        "This receipt is not proof of model training, AGI, consciousness, sentience, or biological equivalence."
    ];
}
