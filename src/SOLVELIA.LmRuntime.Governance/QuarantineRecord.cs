using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents a deterministic quarantine record for a governed AI artifact.
/// </summary>
public sealed class QuarantineRecord
{
    /// <summary>
    /// Gets the stable quarantine record identifier.
    /// </summary>
    [Display(Name = "Record")]
    public string RecordId { get; init; } = $"qrn_{Guid.NewGuid():N}";

    /// <summary>
    /// Gets the runtime conversation identifier, if available.
    /// </summary>
    [Display(Name = "Conversation")]
    public string? ConversationId { get; init; }

    /// <summary>
    /// Gets the related review gate status.
    /// </summary>
    [Display(Name = "Review Gate Status")]
    public ReviewGateStatus ReviewGateStatus { get; init; }

    /// <summary>
    /// Gets the RuntimePackage version active while the record was created.
    /// </summary>
    [Display(Name = "Package Version")]
    public string PackageVersion { get; init; } = string.Empty;

    /// <summary>
    /// Gets the identifier of the quarantined artifact type.
    /// </summary>
    [Display(Name = "Artifact Kind")]
    public string ArtifactKind { get; init; } = "runtime-request";

    /// <summary>
    /// Gets the model identifier associated with the request.
    /// </summary>
    [Display(Name = "Model")]
    public string Model { get; init; } = string.Empty;

    /// <summary>
    /// Gets claim admissibility metadata associated with the artifact.
    /// </summary>
    [Display(Name = "Claim Status")]
    public ClaimStatus ClaimStatus { get; init; } = ClaimStatus.Quarantined;

    /// <summary>
    /// Gets the deterministic reason for quarantine.
    /// </summary>
    [Display(Name = "Reason")]
    public string Reason { get; init; } = string.Empty;

    /// <summary>
    /// Gets evidence references attached to the artifact.
    /// </summary>
    [Display(Name = "Evidence References")]
    public IReadOnlyList<EvidenceReference> EvidenceReferences { get; init; } = [];

    /// <summary>
    /// Gets deterministic audit metadata without runtime secrets.
    /// </summary>
    [Display(Name = "Metadata")]
    public IReadOnlyDictionary<string, string> Metadata { get; init; } = new Dictionary<string, string>();

    /// <summary>
    /// Gets the UTC record creation time.
    /// </summary>
    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; } = DateTimeOffset.UtcNow;
}
