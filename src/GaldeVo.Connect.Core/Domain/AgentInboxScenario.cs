/*
 * Describes a reusable request pattern as an immutable record of text fields, a metadata map and
 * an expiry length. Instances compare by value, but AuditMetadata compares by dictionary
 * reference, so two scenarios holding equal but separate metadata maps are not equal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Describes a GaldeVo.com Demo Agent request pattern.
/// </summary>
public sealed record AgentInboxScenario
{
    [Display(Name = "Scenario Key")]
    public required string ScenarioKey { get; init; } = string.Empty;

    [Display(Name = "Title")]
    public required string Title { get; init; } = string.Empty;

    [Display(Name = "Explanation")]
    public required string Explanation { get; init; } = string.Empty;

    [Display(Name = "Request Type")]
    public required string RequestType { get; init; } = string.Empty;

    [Display(Name = "Scope Summary")]
    public required string ScopeSummary { get; init; } = string.Empty;

    [Display(Name = "Runtime Effect")]
    public required string RuntimeEffect { get; init; } = "None. Preview request only.";

    [Display(Name = "Ui Destination")]
    public required string UiDestination { get; init; } = "ApprovalQueue";

    [Display(Name = "Audit Metadata")]
    public required IReadOnlyDictionary<string, string> AuditMetadata { get; init; } =
        new Dictionary<string, string>();

    /// <summary>
    /// This is the only member that is not required, so an initializer may omit it and get two
    /// hours. It is a span of time, not a timestamp.
    /// </summary>
    [Display(Name = "Expiration Duration")]
    public TimeSpan ExpirationDuration { get; init; } = TimeSpan.FromHours(2);

    [Display(Name = "Safety Boundary Summary")]
    public required string SafetyBoundarySummary { get; init; } =
        "Runtime endpoint access remains disabled.";
}
