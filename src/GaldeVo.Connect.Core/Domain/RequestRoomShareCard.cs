/*
 * Immutable records describe a share card made for a request in a room: its identifiers, scenario
 * key, format, file location, rendered text and HTML preview, and one boundary item per
 * capability. Every string property starts empty and the list starts as an empty array, so a card
 * built with an object initializer holds no null unless a caller passes one. The Display
 * attributes supply a label for each property.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record RequestRoomShareCard
{
    [Display(Name = "Share Card")]
    public string ShareCardId { get; init; } = string.Empty;

    [Display(Name = "Request")]
    public string RequestId { get; init; } = string.Empty;

    [Display(Name = "Room")]
    public string RoomId { get; init; } = string.Empty;

    [Display(Name = "Scenario Key")]
    public string ScenarioKey { get; init; } = string.Empty;

    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    [Display(Name = "Format")]
    public ShareCardFormat Format { get; init; }

    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    [Display(Name = "Local Path")]
    public string LocalPath { get; init; } = string.Empty;

    /// <summary>
    /// If this is never set, it keeps the DateTimeOffset default value rather than a real
    /// generation time.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Decision Summary")]
    public string DecisionSummary { get; init; } = string.Empty;

    /// <summary>
    /// These two defaults describe a preview with endpoint access off, so a card that sets neither
    /// still reports no runtime effect.
    /// </summary>
    [Display(Name = "Runtime Effect")]
    public string RuntimeEffect { get; init; } = "None. Preview request only.";

    [Display(Name = "Boundary Summary")]
    public string BoundarySummary { get; init; } = "Runtime endpoint access remains disabled.";

    [Display(Name = "Share Text")]
    public string ShareText { get; init; } = string.Empty;

    [Display(Name = "Html Preview")]
    public string HtmlPreview { get; init; } = string.Empty;

    /// <summary>
    /// Record equality compares this list by reference, not by its items, so two cards whose lists
    /// hold equal items but are separate instances are not equal.
    /// </summary>
    [Display(Name = "Boundary Items")]
    public IReadOnlyList<ShareCardBoundaryItem> BoundaryItems { get; init; } = Array.Empty<ShareCardBoundaryItem>();

    [Display(Name = "Includes Private Notes")]
    public bool IncludesPrivateNotes { get; init; }

    /// <summary>
    /// With these defaults, a card that sets neither flag counts as local only and without private
    /// notes.
    /// </summary>
    [Display(Name = "Is Local Only")]
    public bool IsLocalOnly { get; init; } = true;
}

public sealed record ShareCardBoundaryItem
{
    [Display(Name = "Capability")]
    public string CapabilityId { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// A boundary item whose status is never set reads as Disabled.
    /// </summary>
    [Display(Name = "Status")]
    public string Status { get; init; } = "Disabled";

    [Display(Name = "Evidence")]
    public string Evidence { get; init; } = string.Empty;
}
