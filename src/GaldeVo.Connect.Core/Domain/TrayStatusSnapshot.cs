/*
 * Captures the tray's status at one moment as an immutable record.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Describes the non-interactive tray status shown to operators.
/// </summary>
public sealed record TrayStatusSnapshot
{
    /// <summary>
    /// SetsRequiredMembers lets callers write new TrayStatusSnapshot() without setting the required
    /// members. ObservedUtc is then default(DateTimeOffset), the count is zero and the text
    /// properties keep their defaults.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    public TrayStatusSnapshot()
    {
    }

    [Display(Name = "Observed UTC")]
    public required DateTimeOffset ObservedUtc { get; init; }

    [Display(Name = "Pending Review Count")]
    public required int PendingReviewCount { get; init; }

    [Display(Name = "Runtime Endpoint Access")]
    public required string RuntimeEndpointAccess { get; init; } = "Disabled";

    [Display(Name = "Tooltip")]
    public required string Tooltip { get; init; } =
        "GaldeVo Connect Preview — Runtime Disabled";

    [Display(Name = "Status Label")]
    public required string StatusLabel { get; init; } =
        "Runtime endpoint access: Disabled";

    /// <summary>
    /// Computed on each read: a count of 3 gives true, while a count of 0 or a negative count gives
    /// false.
    /// </summary>
    [Display(Name = "Has Pending Reviews")]
    public bool HasPendingReviews => PendingReviewCount > 0;
}
