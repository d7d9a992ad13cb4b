using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// User-facing projection over the redacted, app-local worker session registry.
/// </summary>
public sealed record LocalModelWorkerSessionRegistryProjection
{
    /// <summary>
    /// Requested worker handoff contract used for selection. Blank means every registered worker contract participates.
    /// </summary>
    public string WorkerContract { get; init; } = string.Empty;

    /// <summary>
    /// Optional worker session id used to scope the focused selection. Blank means selection is not narrowed by an exact session.
    /// </summary>
    public string SessionId { get; init; } = string.Empty;

    /// <summary>
    /// Number of matching session records considered.
    /// </summary>
    public int SessionCount { get; init; }

    /// <summary>
    /// True only when the registry has a prompt-text persistence flag present. Prompt text bodies are never copied here.
    /// </summary>
    public bool RegistryPromptTextPersisted { get; init; }

    /// <summary>
    /// True only when the registry has a generated-text persistence flag present. Generated text bodies are never copied here.
    /// </summary>
    public bool RegistryGeneratedTextPersisted { get; init; }

    /// <summary>
    /// Most recently updated matching session, or an empty projection when no matching session exists.
    /// </summary>
    public LocalModelWorkerSessionProjection LatestSession { get; init; } = LocalModelWorkerSessionProjection.Empty;

    /// <summary>
    /// Latest matching session whose terminal event is Completed. It may still have zero token events.
    /// </summary>
    public LocalModelWorkerSessionProjection LatestCompletedSession { get; init; } = LocalModelWorkerSessionProjection.Empty;

    /// <summary>
    /// Latest matching completed session with token event, streamed character, and terminal event evidence.
    /// </summary>
    public LocalModelWorkerSessionProjection LatestCompletedWithTokenOutputSession { get; init; } = LocalModelWorkerSessionProjection.Empty;

    /// <summary>
    /// Latest matching session whose terminal event is Cancelled.
    /// </summary>
    public LocalModelWorkerSessionProjection LatestCancelledSession { get; init; } = LocalModelWorkerSessionProjection.Empty;

    /// <summary>
    /// True when the latest matching completed session recorded at least one token event and at least one streamed character. This does not materialize terminal finish reason or usage accounting.
    /// </summary>
    public bool TokenStreamingEvidencePresent => LatestCompletedWithTokenOutputSession.HasSession;

    /// <summary>
    /// True when the latest matching cancelled session has terminal event evidence.
    /// </summary>
    public bool CancellationEvidencePresent => LatestCancelledSession.HasSession;

    /// <summary>
    /// Display-safe projection findings.
    /// </summary>
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Creates a projection without claiming live inference for the missing registry.
    /// </summary>
    public static LocalModelWorkerSessionRegistryProjection Create(
        LocalModelWorkerSessionRegistryDocument registry,
        string workerContract = "")
        => Create(registry, workerContract, string.Empty);

    /// <summary>
    /// Creates a projection scoped to one redacted worker session id.
    /// </summary>
    public static LocalModelWorkerSessionRegistryProjection CreateForSession(
        LocalModelWorkerSessionRegistryDocument registry,
        string sessionId)
        => Create(registry, string.Empty, sessionId);

    private static LocalModelWorkerSessionRegistryProjection Create(
        LocalModelWorkerSessionRegistryDocument registry,
        string workerContract,
        string sessionId)
    {
        ArgumentNullException.ThrowIfNull(registry);

        var normalizedWorkerContract = (workerContract ?? string.Empty).Trim();
        var normalizedSessionId = (sessionId ?? string.Empty).Trim();
        // Null records are dropped before ordering. The contract match is ordinal
        // (case-sensitive), but the session id match ignores case, so "AB12" and "ab12" select the
        // same session.
        var sessions = (registry.Sessions ?? Array.Empty<LocalModelWorkerSessionRecord>())
            .Where(session => session is not null)
            .Where(session => string.IsNullOrWhiteSpace(normalizedWorkerContract)
                || string.Equals(session.WorkerContract, normalizedWorkerContract, StringComparison.Ordinal))
            .Where(session => string.IsNullOrWhiteSpace(normalizedSessionId)
                || string.Equals(session.SessionId, normalizedSessionId, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(session => session.LastUpdatedUtc)
            .ThenByDescending(session => session.StartedUtc)
            .ThenBy(session => session.SessionId, StringComparer.Ordinal)
            .ToList();

        // Every "latest" pick below relies on the list already being sorted newest first.
        // FirstOrDefault then returns the newest match, or null when nothing matches.
        var latest = sessions.FirstOrDefault();
        // Both TerminalKind and State must agree on Completed. A record with only one of them set
        // to Completed is not counted as completed.
        var latestCompleted = sessions.FirstOrDefault(session =>
            session.TerminalKind == LocalModelWorkerStreamEventKind.Completed
            && session.State == LocalModelWorkerSessionState.Completed);
        // This is stricter than latestCompleted. It can be an older session when the newest
        // completed one streamed no tokens or characters. For example, if the newest completed
        // session has 0 token events, the next completed session with 3 token events and 40
        // characters is chosen here.
        var latestCompletedWithTokenOutput = sessions.FirstOrDefault(session =>
            session.TerminalKind == LocalModelWorkerStreamEventKind.Completed
            && session.State == LocalModelWorkerSessionState.Completed
            && session.TokenEventCount > 0
            && session.StreamedContentCharacterCount > 0
            && session.TerminalEventCount > 0);
        // A cancelled session needs at least one terminal event as well as matching kind and
        // state, so a state change with no recorded terminal event is not counted.
        var latestCancelled = sessions.FirstOrDefault(session =>
            session.TerminalKind == LocalModelWorkerStreamEventKind.Cancelled
            && session.State == LocalModelWorkerSessionState.Cancelled
            && session.TerminalEventCount > 0);
        // The registry-level flag is combined with the per-session flags of the filtered sessions
        // only. A flagged session outside the contract or session-id filter does not set these
        // values, but a registry-level flag always does.
        var registryPromptTextPersisted = registry.PromptTextPersisted || sessions.Any(session => session.PromptTextPersisted);
        var registryGeneratedTextPersisted = registry.GeneratedTextPersisted || sessions.Any(session => session.GeneratedTextPersisted);

        // The stored contract and session id are the trimmed values, so they match what the filter
        // actually used.
        return new LocalModelWorkerSessionRegistryProjection
        {
            WorkerContract = normalizedWorkerContract,
            SessionId = normalizedSessionId,
            SessionCount = sessions.Count,
            RegistryPromptTextPersisted = registryPromptTextPersisted,
            RegistryGeneratedTextPersisted = registryGeneratedTextPersisted,
            LatestSession = LocalModelWorkerSessionProjection.FromRecord(latest),
            LatestCompletedSession = LocalModelWorkerSessionProjection.FromRecord(latestCompleted),
            LatestCompletedWithTokenOutputSession =
                LocalModelWorkerSessionProjection.FromRecord(latestCompletedWithTokenOutput),
            LatestCancelledSession = LocalModelWorkerSessionProjection.FromRecord(latestCancelled),
            Findings = CreateFindings(
                normalizedWorkerContract,
                sessions.Count,
                registryPromptTextPersisted,
                registryGeneratedTextPersisted,
                normalizedSessionId,
                latest,
                latestCompleted,
                latestCancelled)
        };
    }

    /// <summary>
    /// Findings hold only ids, terminal kinds and counts, never prompt or generated text. The order
    /// is fixed: scope lines, persistence blocks, latest, completed, cancelled.
    /// </summary>
    private static IReadOnlyList<string> CreateFindings(
        string workerContract,
        int sessionCount,
        bool registryPromptTextPersisted,
        bool registryGeneratedTextPersisted,
        string sessionId,
        LocalModelWorkerSessionRecord? latest,
        LocalModelWorkerSessionRecord? latestCompleted,
        LocalModelWorkerSessionRecord? latestCancelled)
    {
        // These four scope lines are always emitted, even when no session matches. A blank filter
        // is shown as "all" rather than as an empty value.
        var findings = new List<string>
        {
            "Worker registry projection source: app-local worker session registry.",
            "Worker registry projection contract: "
                + (string.IsNullOrWhiteSpace(workerContract) ? "all worker contracts" : workerContract)
                + ".",
            "Worker registry projection session: "
                + (string.IsNullOrWhiteSpace(sessionId) ? "all sessions" : sessionId)
                + ".",
            "Worker registry session count: "
                + sessionCount.ToString(CultureInfo.InvariantCulture)
                + "."
        };

        // Only the presence of a persistence flag is reported. No text body from the registry is
        // added to findings.
        if (registryPromptTextPersisted)
        {
            findings.Add("Worker registry projection blocked: prompt text persistence flag is present.");
        }

        if (registryGeneratedTextPersisted)
        {
            findings.Add("Worker registry projection blocked: generated text persistence flag is present.");
        }

        if (latest is null)
        {
            findings.Add("Worker registry projection: no worker session records are present.");
        }
        else
        {
            // A session with no terminal event shows "None" for TerminalKind. Counts use invariant
            // culture so the digits do not change with the user's locale.
            findings.Add(
                "Worker registry projection: latest session "
                + latest.SessionId
                + " ended as "
                + (latest.TerminalKind?.ToString() ?? "None")
                + " with "
                + latest.TokenEventCount.ToString(CultureInfo.InvariantCulture)
                + " token event(s), "
                + latest.StreamedContentCharacterCount.ToString(CultureInfo.InvariantCulture)
                + " streamed character(s), and "
                + latest.TerminalEventCount.ToString(CultureInfo.InvariantCulture)
                + " terminal event(s).");
            // The record's own findings are prefixed with "Latest worker" so they stay
            // distinguishable from the registry-level lines. They are added only for the latest
            // session, not for the completed or cancelled ones.
            findings.AddRange(LatestWorkerFindings.PrefixAll(latest.Findings));
        }

        // The token-output selection has no finding of its own. Its result is visible only through
        // LatestCompletedWithTokenOutputSession and TokenStreamingEvidencePresent.
        if (latestCompleted is not null)
        {
            findings.Add(
                "Worker registry projection: completed session "
                + latestCompleted.SessionId
                + " recorded "
                + latestCompleted.TokenEventCount.ToString(CultureInfo.InvariantCulture)
                + " token event(s) and "
                + latestCompleted.StreamedContentCharacterCount.ToString(CultureInfo.InvariantCulture)
                + " streamed character(s).");
        }

        if (latestCancelled is not null)
        {
            findings.Add(
                "Worker registry projection: cancelled session "
                + latestCancelled.SessionId
                + " recorded "
                + latestCancelled.TerminalEventCount.ToString(CultureInfo.InvariantCulture)
                + " terminal event(s).");
        }

        return findings;
    }

    private static readonly DisplaySafeFindingSource LatestWorkerFindings = new("Latest worker");
}
