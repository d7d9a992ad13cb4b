using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Terminal state of a finished hub run, read from the workflow result without its prompt or
/// generated text; only whether text was generated is kept.
/// </summary>
public sealed record LocalModelHubRunTerminalStatusProjection
{
    public LocalModelHubRunWorkflowOutcome Outcome { get; init; }

    public string Message { get; init; } = string.Empty;

    public int ProgressPhaseCount { get; init; }

    public int TokenEventCount { get; init; }

    public LocalModelWorkerStreamEventKind TerminalKind { get; init; } = LocalModelWorkerStreamEventKind.Blocked;

    public bool Completed { get; init; }

    public bool GeneratedTextAvailable { get; init; }

    public string DisplayStatus { get; init; } = string.Empty;

    /// <summary>
    /// Completed needs both a Completed workflow outcome and a Completed terminal stream event.
    /// </summary>
    public static LocalModelHubRunTerminalStatusProjection Create(LocalModelHubRunWorkflowResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        var completed = result.Outcome == LocalModelHubRunWorkflowOutcome.Completed
            && result.TerminalKind == LocalModelWorkerStreamEventKind.Completed;
        var tokenCount = result.TokenEventCount.ToString(CultureInfo.InvariantCulture);
        return new LocalModelHubRunTerminalStatusProjection
        {
            Outcome = result.Outcome,
            Message = result.Message ?? string.Empty,
            ProgressPhaseCount = result.ProgressPhases?.Count ?? 0,
            TokenEventCount = result.TokenEventCount,
            TerminalKind = result.TerminalKind,
            Completed = completed,
            GeneratedTextAvailable = !string.IsNullOrEmpty(result.GeneratedText),
            DisplayStatus = completed
                ? "Local hub run completed with " + tokenCount + " token events."
                : "Local hub run ended " + result.TerminalKind + " after " + tokenCount + " token events: " + result.Message,
        };
    }
}
