/*
 * Holds a timestamped list of installer checks and a publish command, and works out from those
 * checks whether a local package attempt may go ahead.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record InstallerReadinessItem
{
    [Display(Name = "Item Key")]
    public string ItemKey { get; init; } = string.Empty;

    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name = "Status")]
    public string Status { get; init; } = "Review";

    [Display(Name = "Is Required")]
    public bool IsRequired { get; init; } = true;

    [Display(Name = "Evidence")]
    public string Evidence { get; init; } = string.Empty;

    [Display(Name = "Remediation")]
    public string Remediation { get; init; } = string.Empty;
}

public sealed record InstallerReadinessSnapshot
{
    [Display(Name = "Generated Utc")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Items")]
    public IReadOnlyList<InstallerReadinessItem> Items { get; init; } = Array.Empty<InstallerReadinessItem>();

    [Display(Name = "Msix Publish Command")]
    public string MsixPublishCommand { get; init; } = string.Empty;

    /// <summary>
    /// True unless some item with IsRequired set has Status "Failed", compared ignoring case; an
    /// empty Items list gives true. Example: items (required, "failed") and (optional, "Failed")
    /// give false because of the first.
    /// </summary>
    [Display(Name = "Is Ready For Local Package Attempt")]
    public bool IsReadyForLocalPackageAttempt =>
        Items.All(item => !item.IsRequired || !string.Equals(item.Status, "Failed", StringComparison.OrdinalIgnoreCase));
}
