/*
 * Builds the display record for a chat worker's terminal stream event and can reconcile it with a
 * session registry projection. The two-argument Create passes no registry to the three-argument
 * one. That overload first projects the terminal event through the lifecycle projection. The
 * registry's latest session then overrides terminal kind and state wherever it has a session whose
 * value is not "None". A registry persistence verdict is added to the summary only when a registry
 * projection is supplied, and the lifecycle and registry findings are merged into one cleaned
 * list.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalChatWorkerTerminalDisplayProjection(
    string WorkerSessionState,
    string WorkerSessionTerminalKind,
    string WorkerSmokeEvidenceSummary,
    bool WorkerSessionPromptTextPersisted,
    bool WorkerSessionGeneratedTextPersisted,
    bool RegistrySessionPresent,
    IReadOnlyList<string> WorkerTerminalFindings)
{
    public string RequiredFor { get; init; } = "Required For Chat Terminal Registry Alignment Evidence";

    public static LocalChatWorkerTerminalDisplayProjection Create(
        LocalModelWorkerStreamEvent terminalEvent,
        int displayEventCount)
    {
        // With no registry, the lifecycle projection alone decides kind, state and summary, and
        // both persisted flags come out false.
        return Create(terminalEvent, displayEventCount, null);
    }

    public static LocalChatWorkerTerminalDisplayProjection Create(
        LocalModelWorkerStreamEvent terminalEvent,
        int displayEventCount,
        LocalModelWorkerSessionRegistryProjection? registryProjection)
    {
        ArgumentNullException.ThrowIfNull(terminalEvent);

        var lifecycle = LocalModelWorkerStreamLifecycleProjection.CreateTerminalDisplay(terminalEvent, displayEventCount);
        // A null registry or null LatestSession falls back to the Empty session, so the override
        // checks below read from Empty instead of null.
        var registrySession = registryProjection?.LatestSession ?? LocalModelWorkerSessionProjection.Empty;
        var registrySessionPresent = registrySession.HasSession;
        var registryPromptTextPersisted = registryProjection?.RegistryPromptTextPersisted ?? false;
        var registryGeneratedTextPersisted = registryProjection?.RegistryGeneratedTextPersisted ?? false;
        var effectiveTerminalKind = registrySessionPresent
            && !string.Equals(registrySession.TerminalKind, "None", StringComparison.Ordinal)
            ? registrySession.TerminalKind
            : lifecycle.TerminalKind;
        // State falls back to the effective terminal kind, not to a lifecycle state. For example,
        // lifecycle kind "Completed" with registry State "None" yields state "Completed".
        var effectiveState = registrySessionPresent
            && !string.Equals(registrySession.State, "None", StringComparison.Ordinal)
            ? registrySession.State
            : effectiveTerminalKind;
        // A registry projection that lacks the session still changes the summary, because it
        // appends the "did not find" sentence; each appended sentence starts with a space so it
        // joins the lifecycle text.
        var effectiveSummary = registryProjection is null
            ? lifecycle.TerminalSummary
            : lifecycle.TerminalSummary
                + CreateRegistryPersistenceSummary(registrySessionPresent, registryPromptTextPersisted, registryGeneratedTextPersisted);

        return new LocalChatWorkerTerminalDisplayProjection(
            effectiveState,
            effectiveTerminalKind,
            effectiveSummary,
            registryPromptTextPersisted,
            registryGeneratedTextPersisted,
            registrySessionPresent,
            MergeFindings(lifecycle.Findings, registryProjection?.Findings ?? Array.Empty<string>()));
    }

    private static string CreateRegistryPersistenceSummary(
        bool registrySessionPresent,
        bool registryPromptTextPersisted,
        bool registryGeneratedTextPersisted)
    {
        if (!registrySessionPresent)
        {
            return " Registry persistence check did not find this worker session.";
        }

        // The check passes only when neither prompt nor generated text was persisted; either flag
        // alone turns it into a failure.
        return registryPromptTextPersisted || registryGeneratedTextPersisted
            ? " Registry persistence check failed."
            : " Registry persistence check passed.";
    }

    private static IReadOnlyList<string> MergeFindings(
        IEnumerable<string> lifecycleFindings,
        IEnumerable<string> registryFindings)
    {
        // Lifecycle findings come first and keep their order. Duplicates are compared after
        // trimming and are case-sensitive, so " x" and "x" collapse to the first "x", and blank or
        // null entries are dropped.
        return lifecycleFindings
            .Concat(registryFindings)
            .Select(finding => (finding ?? string.Empty).Trim())
            .Where(finding => !string.IsNullOrWhiteSpace(finding))
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }
}
