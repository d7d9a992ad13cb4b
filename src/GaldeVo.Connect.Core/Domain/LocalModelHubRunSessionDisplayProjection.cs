/*
 * Builds the four display strings shown for a local Hub run session. For the started, cancelled
 * and failed-before-terminal cases it uses fixed messages; otherwise it derives them from a
 * finished workflow result. Every factory goes through Create, which puts the same status text
 * into both HubRunStatus and StatusMessage. For a result, the status comes from the terminal
 * summary, and the progress line comes from the last phase evidence. The text display is the
 * generated text, or a placeholder when that text is blank.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelHubRunSessionDisplayProjection
{
    public const string NoProgressEvidenceStatus =
        "No display-safe Hub run phase evidence has been emitted.";
    public const string NoGeneratedTextSessionDisplay =
        "No local response has been produced in this session.";

    private const string StartedProgressEvidenceStatus =
        "Local Hub run started; waiting for display-safe phase evidence.";
    private const string StartedGeneratedTextDisplay =
        "Local run started; no response has been produced yet.";
    private const string StartedStatus =
        "Local Hub run started. Owner approvals gate download and activation; runtime and worker start use verified local readiness.";
    private const string CancelledBeforeTerminalStatus =
        "Local Hub run was cancelled before terminal evidence.";
    private const string NoGeneratedTextResultDisplay =
        "No local response was produced for this run.";

    [Display(Name = "Hub Run Status")]
    public string HubRunStatus { get; init; } = string.Empty;

    [Display(Name = "Status Message")]
    public string StatusMessage { get; init; } = string.Empty;

    [Display(Name = "Latest Progress Line")]
    public string LatestProgressLine { get; init; } = string.Empty;

    [Display(Name = "Generated Text Display")]
    public string GeneratedTextDisplay { get; init; } = string.Empty;

    public static LocalModelHubRunSessionDisplayProjection Started()
    {
        return Create(
            StartedStatus,
            StartedProgressEvidenceStatus,
            StartedGeneratedTextDisplay);
    }

    public static LocalModelHubRunSessionDisplayProjection CancelledBeforeTerminal()
    {
        return Create(
            CancelledBeforeTerminalStatus,
            NoProgressEvidenceStatus,
            NoGeneratedTextSessionDisplay);
    }

    public static LocalModelHubRunSessionDisplayProjection FailedBeforeTerminal(
        Exception exception)
    {
        ArgumentNullException.ThrowIfNull(exception);

        // Only the exception's type name enters the status, not its message. For example, a
        // TimeoutException yields "Local Hub run failed before terminal evidence:
        // TimeoutException.".
        return Create(
            "Local Hub run failed before terminal evidence: " + exception.GetType().Name + ".",
            NoProgressEvidenceStatus,
            NoGeneratedTextSessionDisplay);
    }

    public static LocalModelHubRunSessionDisplayProjection FromResult(
        LocalModelHubRunWorkflowResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        var terminalStatus = LocalModelHubRunTerminalSummary.Create(result);
        // Null, empty or whitespace-only GeneratedText is replaced by the run-level placeholder.
        // That placeholder differs from the session-level one used by the cancelled and failed
        // cases, where no result exists.
        return Create(
            terminalStatus.DisplayStatus,
            CreateLatestProgressLine(result.ProgressPhases),
            string.IsNullOrWhiteSpace(result.GeneratedText)
                ? NoGeneratedTextResultDisplay
                : result.GeneratedText);
    }

    public static string CreateLatestProgressLine(
        IReadOnlyList<LocalModelHubRunWorkflowPhaseEvidence> phases)
    {
        ArgumentNullException.ThrowIfNull(phases);

        // Only the most recent phase is shown: with three phases, phases[2] is formatted. An empty
        // list returns the no-evidence message instead of indexing out of range.
        return phases.Count == 0
            ? NoProgressEvidenceStatus
            : LocalModelHubRunProgressLineFormatter.FormatForUi(phases[phases.Count - 1]);
    }

    private static LocalModelHubRunSessionDisplayProjection Create(
        string status,
        string latestProgressLine,
        string generatedTextDisplay)
    {
        // Both status properties receive the same string, so objects built here never show
        // differing status and message text.
        return new LocalModelHubRunSessionDisplayProjection
        {
            HubRunStatus = status,
            StatusMessage = status,
            LatestProgressLine = latestProgressLine,
            GeneratedTextDisplay = generatedTextDisplay
        };
    }
}
