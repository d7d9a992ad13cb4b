/*
 * Describes a protected remote desktop request as metadata: session and instruction IDs, an
 * instruction SHA-256 string, the requested action types, the target apps and categories, and a
 * step count. ToScopeSummary turns these into one line of review text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Protected remote workspace action scope.
/// Never contains screenshots, clipboard contents, credentials, or device secrets.
/// </summary>
public sealed record RemoteDesktopActionScope : LocalPermissionScope
{
    /// <summary>
    /// Because of JsonIgnore, this value is not written to JSON; it is fixed by the type.
    /// </summary>
    [Display(Name = "Scope Type")]
    [JsonIgnore]
    public override string ScopeType => "remoteDesktopAction";

    [Display(Name = "Remote Session ID")]
    public string RemoteSessionId { get; init; } = string.Empty;

    [Display(Name = "Instruction ID")]
    public string InstructionId { get; init; } = string.Empty;

    [Display(Name = "Instruction SHA 256")]
    public string InstructionSha256 { get; init; } = string.Empty;

    /// <summary>
    /// ToScopeSummary reads Count on all three lists, so they must not be set to null.
    /// </summary>
    [Display(Name = "Action Types")]
    public IReadOnlyList<string> ActionTypes { get; init; } = Array.Empty<string>();

    [Display(Name = "Target App IDs")]
    public IReadOnlyList<string> TargetAppIds { get; init; } = Array.Empty<string>();

    [Display(Name = "Target Category IDs")]
    public IReadOnlyList<string> TargetCategoryIds { get; init; } = Array.Empty<string>();

    [Display(Name = "All Targets Resolved")]
    public bool AllTargetsResolved { get; init; }

    /// <summary>
    /// Nothing here checks this against the list lengths.
    /// </summary>
    [Display(Name = "Step Count")]
    public int StepCount { get; init; }

    public override string ToScopeSummary()
    {
        // For example, ["click", "type"] becomes "click, type", and an empty list becomes "none".
        string actions = ActionTypes.Count == 0 ? "none" : string.Join(", ", ActionTypes);
        string apps = TargetAppIds.Count == 0 ? "none" : string.Join(", ", TargetAppIds);
        string categories = TargetCategoryIds.Count == 0 ? "none" : string.Join(", ", TargetCategoryIds);

        // The text only says that a hash binds the instruction; InstructionSha256 itself is not
        // included.
        return $"Protected remote desktop request: {StepCount} step(s); actions {actions}; apps {apps}; categories {categories}; exact instruction bound by SHA-256.";
    }
}
