/*
 * Holds the outcome of checking a write against a governance anchor: whether it is allowed,
 * whether the path is protected, a reason, and an optional TalkBackRequest.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record GovernanceAnchorWriteValidationResult
{
    [Display(Name = "Is Allowed")]
    public bool IsAllowed { get; init; }

    [Display(Name = "Is Protected Anchor")]
    public bool IsProtectedAnchor { get; init; }

    [Display(Name = "Path")]
    public string Path { get; init; } = string.Empty;

    [Display(Name = "Reason")]
    public string Reason { get; init; } = string.Empty;

    [Display(Name = "Talk Back Request")]
    public TalkBackRequest? TalkBackRequest { get; init; }
}
