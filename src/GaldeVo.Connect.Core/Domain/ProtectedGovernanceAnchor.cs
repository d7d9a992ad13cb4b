using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Protected governance anchor file observed before any apply decision.
/// </summary>
public sealed record ProtectedGovernanceAnchor
{
    /// <summary>
    /// Gets anchor kind.
    /// </summary>
    [Display(Name = "Anchor Kind")]
    public ProtectedGovernanceAnchorKind AnchorKind { get; init; } = ProtectedGovernanceAnchorKind.Totem;

    /// <summary>
    /// Gets file name.
    /// </summary>
    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    /// <summary>
    /// Gets repository-relative path.
    /// </summary>
    [Display(Name = "Relative Path")]
    public string RelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether the anchor exists.
    /// </summary>
    [Display(Name = "Exists")]
    public bool Exists { get; init; }

    /// <summary>
    /// Gets observed UTC timestamp.
    /// </summary>
    [Display(Name = "Observed Utc")]
    public DateTimeOffset ObservedUtc { get; init; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Gets last modified UTC when present.
    /// </summary>
    [Display(Name = "Last Modified Utc")]
    public DateTimeOffset? LastModifiedUtc { get; init; }

    /// <summary>
    /// Gets local status.
    /// </summary>
    [Display(Name = "Status")]
    public string Status { get; init; } = "Not found";

    /// <summary>
    /// Gets default anchor template.
    /// </summary>
    /// <returns>Anchor templates.</returns>
    public static IReadOnlyList<ProtectedGovernanceAnchor> Definitions() =>
    [
        new() { AnchorKind = ProtectedGovernanceAnchorKind.Totem, FileName = "totem.uai", RelativePath = ".uai/totem.uai", Status = "Not found" },
        new() { AnchorKind = ProtectedGovernanceAnchorKind.Taboo, FileName = "taboo.uai", RelativePath = ".uai/taboo.uai", Status = "Not found" },
        new() { AnchorKind = ProtectedGovernanceAnchorKind.Talisman, FileName = "talisman.uai", RelativePath = ".uai/talisman.uai", Status = "Not found" }
    ];
}
