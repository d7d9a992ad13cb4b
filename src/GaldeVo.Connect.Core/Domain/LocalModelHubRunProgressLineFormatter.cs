/*
 * Turns one phase evidence record into a single progress line: a short state-first form for the UI
 * and a pipe-separated form prefixed with HubRunProgress for the CLI.
 */
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

public static class LocalModelHubRunProgressLineFormatter
{
    public static string FormatForUi(LocalModelHubRunWorkflowPhaseEvidence phase)
    {
        ArgumentNullException.ThrowIfNull(phase);

        return phase.PhaseState + ": " +
               phase.PhaseLabel + " (" +
               phase.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture) +
               " ms) - " +
               phase.Finding;
    }

    public static string FormatForCli(LocalModelHubRunWorkflowPhaseEvidence phase)
    {
        ArgumentNullException.ThrowIfNull(phase);

        // Example: key k, label L, state S, 40 ms and finding F give "HubRunProgress: k | L | S |
        // 40 ms | F". The elapsed value uses invariant culture, so its text does not depend on the
        // current culture.
        return "HubRunProgress: " +
               phase.PhaseKey + " | " +
               phase.PhaseLabel + " | " +
               phase.PhaseState + " | " +
               phase.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture) +
               " ms | " +
               phase.Finding;
    }
}
