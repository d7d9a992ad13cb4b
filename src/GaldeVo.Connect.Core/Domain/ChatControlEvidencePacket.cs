/*
 * Defines an immutable record that bundles a plan validation result, a plan hash and a generation
 * time, with a display name on each property.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record ChatControlEvidencePacket
{
    [Display(Name = "Packet Version")]
    public string PacketVersion { get; init; } = "1.0";

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Validation Result")]
    public ChatControlPlanValidationResult ValidationResult { get; init; } = new();

    /// <summary>
    /// Empty until assigned; nothing here computes or checks the hash.
    /// </summary>
    [Display(Name = "Plan SHA 256")]
    public string PlanSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to four fixed disclaimer strings, and setting it at init replaces the whole list
    /// rather than adding to it.
    /// </summary>
    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } =
    [
        "This packet is not Microsoft Store approval.",
        "This packet is not runtime safety certification.",
        "This packet is not credential validation or human approval by a third party.",
        "This packet is not proof of model training, AGI, consciousness, sentience, or biological equivalence."
    ];
}
