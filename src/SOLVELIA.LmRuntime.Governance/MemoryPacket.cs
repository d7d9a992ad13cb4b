using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents a memory packet considered by the deterministic Memory Firewall.
/// </summary>
public sealed class MemoryPacket
{
    /// <summary>
    /// Gets the stable memory packet identifier.
    /// </summary>
    [Display(Name = "Packet")]
    public string PacketId { get; init; } = $"memory_{Guid.NewGuid():N}";

    /// <summary>
    /// Gets the requested memory tier.
    /// </summary>
    [Display(Name = "Tier")]
    public MemoryTier Tier { get; init; }

    /// <summary>
    /// Gets the deterministic source identifier.
    /// </summary>
    [Display(Name = "Source")]
    public string Source { get; init; } = string.Empty;

    /// <summary>
    /// Gets the SHA256 hash declared by the packet metadata.
    /// </summary>
    [Display(Name = "Declared Content Sha256")]
    public string DeclaredContentSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Gets the SHA256 hash computed over the observed content.
    /// </summary>
    [Display(Name = "Observed Content Sha256")]
    public string ObservedContentSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Gets the trust score in [0, 1].
    /// </summary>
    [Display(Name = "Trust Score")]
    public double TrustScore { get; init; } = 1.0;

    /// <summary>
    /// Gets the entropy score in [0, 1].
    /// </summary>
    [Display(Name = "Entropy Score")]
    public double EntropyScore { get; init; }

    /// <summary>
    /// Gets a value indicating whether the packet is marked corrupt.
    /// </summary>
    [Display(Name = "Corrupt")]
    public bool IsCorrupt { get; init; }

    /// <summary>
    /// Gets a value indicating whether the packet has known contradictions.
    /// </summary>
    [Display(Name = "Has Contradiction")]
    public bool HasContradiction { get; init; }

    /// <summary>
    /// Gets contradiction references.
    /// </summary>
    [Display(Name = "Contradiction References")]
    public IReadOnlyList<string> ContradictionReferences { get; init; } = [];

    /// <summary>
    /// Gets packet expiration time.
    /// </summary>
    [Display(Name = "Expires Utc")]
    public DateTimeOffset? ExpiresUtc { get; init; }

    /// <summary>
    /// Gets evidence references.
    /// </summary>
    [Display(Name = "Evidence References")]
    public IReadOnlyList<EvidenceReference> EvidenceReferences { get; init; } = [];

    /// <summary>
    /// Gets deterministic metadata.
    /// </summary>
    [Display(Name = "Metadata")]
    public IReadOnlyDictionary<string, string> Metadata { get; init; } = new Dictionary<string, string>();

    /// <summary>
    /// Gets the UTC packet creation time.
    /// </summary>
    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; } = DateTimeOffset.UtcNow;
}
