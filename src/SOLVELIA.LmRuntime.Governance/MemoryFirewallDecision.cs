using System;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents a deterministic decision produced by the Memory Firewall.
/// </summary>
public sealed class MemoryFirewallDecision
{
    /// <summary>
    /// Gets the memory packet identifier.
    /// </summary>
    [Display(Name = "Packet")]
    public string PacketId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the resulting memory packet status.
    /// </summary>
    [Display(Name = "Status")]
    public MemoryPacketStatus Status { get; init; } = MemoryPacketStatus.Quarantined;

    /// <summary>
    /// Gets the deterministic reason for the decision.
    /// </summary>
    [Display(Name = "Reason")]
    public MemoryFirewallReason Reason { get; init; }

    /// <summary>
    /// Gets deterministic diagnostic text.
    /// </summary>
    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// Gets the target memory tier when the packet can be retained.
    /// </summary>
    [Display(Name = "Target Tier")]
    public MemoryTier TargetTier { get; init; }

    /// <summary>
    /// Gets the UTC decision creation time.
    /// </summary>
    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; }

    /// <summary>
    /// Gets a value indicating whether promotion is allowed.
    /// </summary>
    [Display(Name = "Promotion Allowed")]
    public bool PromotionAllowed => Status == MemoryPacketStatus.Promoted;
}
