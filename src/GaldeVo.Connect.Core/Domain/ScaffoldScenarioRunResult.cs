/*
 * Holds the outcome of one scaffold scenario run: its key, completion time, the request
 * identifiers it created, audit summaries and talk-back request identifiers.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record ScaffoldScenarioRunResult
{
    [Display(Name = "Scenario Key")]
    public string ScenarioKey { get; init; } = string.Empty;

    [Display(Name = "Completed Utc")]
    public DateTimeOffset CompletedUtc { get; init; }

    [Display(Name = "Created Request Identifiers")]
    public IReadOnlyList<string> CreatedRequestIds { get; init; } = Array.Empty<string>();

    [Display(Name = "Audit Summaries")]
    public IReadOnlyList<string> AuditSummaries { get; init; } = Array.Empty<string>();

    [Display(Name = "Talk Back Request Identifiers")]
    public IReadOnlyList<string> TalkBackRequestIds { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Each list defaults to an empty array, and this status message is kept unless a run sets
    /// another.
    /// </summary>
    [Display(Name = "Status")]
    public string Status { get; init; } = "Completed without live access.";
}
