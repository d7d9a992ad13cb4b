/*
 * Copies the outcome, counts, terminal kind, flags and display status from a workflow result's
 * terminal status projection into a record, and adds a list of label-value finding strings.
 * LocalModelHubRunTerminalStatusProjection.Create does the actual derivation; this type only
 * reshapes its values. The session display projection takes its status line from DisplayStatus
 * here.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelHubRunTerminalSummary
{
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } =
        "Required For Local Hub Run Terminal Status Projection";

    [Display(Name = "Outcome")]
    public LocalModelHubRunWorkflowOutcome Outcome { get; init; }

    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    [Display(Name = "Progress Phase Count")]
    public int ProgressPhaseCount { get; init; }

    [Display(Name = "Token Event Count")]
    public int TokenEventCount { get; init; }

    /// <summary>
    /// Blocked applies only to instances built by an initializer that skips TerminalKind; Create
    /// always sets it from the projection.
    /// </summary>
    [Display(Name = "Terminal Kind")]
    public LocalModelWorkerStreamEventKind TerminalKind { get; init; } =
        LocalModelWorkerStreamEventKind.Blocked;

    [Display(Name = "Completed")]
    public bool Completed { get; init; }

    [Display(Name = "Generated Text Available")]
    public bool GeneratedTextAvailable { get; init; }

    [Display(Name = "Display Status")]
    public string DisplayStatus { get; init; } = string.Empty;

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    public static LocalModelHubRunTerminalSummary Create(
        LocalModelHubRunWorkflowResult result)
    {
        var projection = LocalModelHubRunTerminalStatusProjection.Create(result);
        // Counts and the boolean are formatted with invariant culture, e.g. "TokenEventCount: 12"
        // and "GeneratedTextAvailable: True", so the findings read the same under any culture. The
        // last finding is a fixed display-safety statement and carries no per-run value.
        return new LocalModelHubRunTerminalSummary
        {
            Outcome = projection.Outcome,
            Message = projection.Message,
            ProgressPhaseCount = projection.ProgressPhaseCount,
            TokenEventCount = projection.TokenEventCount,
            TerminalKind = projection.TerminalKind,
            Completed = projection.Completed,
            GeneratedTextAvailable = projection.GeneratedTextAvailable,
            DisplayStatus = projection.DisplayStatus,
            Findings =
            [
                "Outcome: " + projection.Outcome,
                "TerminalKind: " + projection.TerminalKind,
                "TokenEventCount: " + projection.TokenEventCount.ToString(
                    CultureInfo.InvariantCulture),
                "ProgressPhaseCount: " + projection.ProgressPhaseCount.ToString(
                    CultureInfo.InvariantCulture),
                "GeneratedTextAvailable: " + projection.GeneratedTextAvailable.ToString(
                    CultureInfo.InvariantCulture),
                "Required For Local Hub Run Terminal Display Safety: terminal summary excludes prompt text, generated text content, source URI, credentials, provider API authority, hosted inference authority, and telemetry authority."
            ]
        };
    }
}
