using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents a request to admit, retain, deny, or quarantine a memory packet.
/// </summary>
public sealed class MemoryFirewallRequest
{
    /// <summary>
    /// Gets the memory packet under review.
    /// </summary>
    [Display(Name = "Packet")]
    public MemoryPacket Packet { get; init; } = new();

    /// <summary>
    /// Gets the requested status for the memory packet.
    /// </summary>
    [Display(Name = "Requested Status")]
    public MemoryPacketStatus RequestedStatus { get; init; } = MemoryPacketStatus.Promoted;

    /// <summary>
    /// Gets a value indicating whether a human review record exists.
    /// </summary>
    [Display(Name = "Human Reviewed")]
    public bool HumanReviewed { get; init; }

    /// <summary>
    /// Gets an optional human review reference.
    /// </summary>
    [Display(Name = "Review Reference")]
    public string? ReviewReference { get; init; }
}
