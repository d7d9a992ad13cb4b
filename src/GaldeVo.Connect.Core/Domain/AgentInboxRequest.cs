/*
 * Holds one review request as an immutable record: every property is init-only, so a new status or
 * a recorded decision means a new instance made with a with-expression, and two requests are equal
 * when every property value matches. Each property carries a Display name that supplies its
 * human-readable label.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Represents a request queued for human review by the tray-hosted review surface.
/// This is not a grant of Client or Agent access.
/// </summary>
public sealed record AgentInboxRequest
{
    [Display(Name = "Request")]
    public required string RequestId { get; init; } = string.Empty;

    [Display(Name = "Scenario Key")]
    public required string ScenarioKey { get; init; } = string.Empty;

    [Display(Name = "Requested By")]
    public required string RequestedBy { get; init; } = "GaldeVo.com Demo Agent";

    [Display(Name = "Request Type")]
    public required string RequestType { get; init; } = string.Empty;

    [Display(Name = "Scope Summary")]
    public required string ScopeSummary { get; init; } = string.Empty;

    [Display(Name = "Created UTC")]
    public required DateTimeOffset CreatedUtc { get; init; }

    [Display(Name = "Expires UTC")]
    public required DateTimeOffset ExpiresUtc { get; init; }

    [Display(Name = "Status")]
    public required AgentInboxRequestStatus Status { get; init; } =
        AgentInboxRequestStatus.Pending;

    [Display(Name = "Runtime Effect")]
    public required string RuntimeEffect { get; init; } = "None. Preview request only.";

    [Display(Name = "Safety Boundary Summary")]
    public required string SafetyBoundarySummary { get; init; } =
        "Runtime endpoint access remains disabled.";

    [Display(Name = "Source")]
    public required AgentInboxRequestSource Source { get; init; } =
        AgentInboxRequestSource.Demo;

    /// <summary>
    /// The three decision fields are the only members that are not required, so an initializer may
    /// leave them out. DecisionBy and DecisionNote then start as empty strings, while DecisionUtc
    /// stays null until a caller sets it.
    /// </summary>
    [Display(Name = "Decision UTC")]
    public DateTimeOffset? DecisionUtc { get; init; }

    [Display(Name = "Decision By")]
    public string? DecisionBy { get; init; } = string.Empty;

    [Display(Name = "Decision Note")]
    public string? DecisionNote { get; init; } = string.Empty;
}
