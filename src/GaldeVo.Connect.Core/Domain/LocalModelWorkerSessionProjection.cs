/*
 * Turns local model worker session data into display-ready snapshots. One record flattens a stored
 * session record into strings, flags and non-negative counts. The other folds worker stream
 * events, one at a time, into running totals, a terminal kind and a cleaned list of findings. Both
 * types are immutable records, so every update returns a new copy that callers must keep. Enum
 * values and timestamps are written as text using the invariant culture.
 */
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelWorkerSessionProjection
{
    /// <summary>
    /// Shared default with HasSession false and both State and TerminalKind set to "None";
    /// FromRecord returns this same instance for a null record.
    /// </summary>
    public static LocalModelWorkerSessionProjection Empty { get; } = new();

    public bool HasSession { get; init; }

    public string SessionId { get; init; } = string.Empty;

    public string State { get; init; } = "None";

    public string TerminalKind { get; init; } = "None";

    public string LastUpdatedUtcText { get; init; } = string.Empty;

    public string WorkerContract { get; init; } = string.Empty;

    public string RuntimeEvidenceReceiptSha256 { get; init; } = string.Empty;

    public string WorkerEngineManifestEvidenceReceiptSha256 { get; init; } = string.Empty;

    public string WorkerEngineManifestSha256 { get; init; } = string.Empty;

    public string WorkerEngineExecutableSha256 { get; init; } = string.Empty;

    public string PromptSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Defaults hold enum names as text, matching what FromRecord writes through ToString.
    /// </summary>
    public string RuntimeOffloadPreference { get; init; } = LocalModelRuntimeOffloadPreference.Auto.ToString();

    public string RuntimeOffloadMode { get; init; } = LocalModelRuntimeOffloadMode.CpuOnly.ToString();

    public string RuntimePreferredBackendId { get; init; } = string.Empty;

    public string RuntimePreferredDeviceId { get; init; } = string.Empty;

    public bool RuntimeOffloadGpuEligible { get; init; }

    public bool RuntimeOffloadBlocksReadiness { get; init; }

    public LocalModelRuntimeAdapterDeviceObservation RuntimeAdapterDeviceObservation { get; init; } = new();

    public int TokenEventCount { get; init; }

    public int StreamedContentCharacterCount { get; init; }

    public int TerminalEventCount { get; init; }

    public bool PromptTextPersisted { get; init; }

    public bool GeneratedTextPersisted { get; init; }

    /// <summary>
    /// The collection expression makes the default an empty list rather than null.
    /// </summary>
    public IReadOnlyList<string> Findings { get; init; } = [];

    public static LocalModelWorkerSessionProjection FromRecord(LocalModelWorkerSessionRecord? record)
    {
        if (record is null)
        {
            return Empty;
        }

        // A missing plan or device observation is replaced with a default-constructed one, so the
        // property reads below never touch a null plan.
        var runtimeOffloadPlan = record.RuntimeOffloadPlan ?? new LocalModelRuntimeOffloadPlan();
        var runtimeAdapterDeviceObservation = record.RuntimeAdapterDeviceObservation ?? new LocalModelRuntimeAdapterDeviceObservation();
        // A default LastUpdatedUtc becomes empty text instead of a minimum-value timestamp; other
        // values use the round-trip "O" format. Counts are clamped, so a stored -3 shows as 0. A
        // null terminal kind reads "None" and null findings become an empty list.
        return new LocalModelWorkerSessionProjection
        {
            HasSession = true,
            SessionId = record.SessionId,
            State = record.State.ToString(),
            TerminalKind = record.TerminalKind?.ToString() ?? "None",
            LastUpdatedUtcText = record.LastUpdatedUtc == default
                ? string.Empty
                : record.LastUpdatedUtc.ToString("O", CultureInfo.InvariantCulture),
            WorkerContract = record.WorkerContract,
            RuntimeEvidenceReceiptSha256 = record.RuntimeEvidenceReceiptSha256,
            WorkerEngineManifestEvidenceReceiptSha256 = record.WorkerEngineManifestEvidenceReceiptSha256,
            WorkerEngineManifestSha256 = record.WorkerEngineManifestSha256,
            WorkerEngineExecutableSha256 = record.WorkerEngineExecutableSha256,
            PromptSha256 = record.PromptSha256,
            RuntimeOffloadPreference = runtimeOffloadPlan.Preference.ToString(),
            RuntimeOffloadMode = runtimeOffloadPlan.Mode.ToString(),
            RuntimePreferredBackendId = runtimeOffloadPlan.PreferredBackendId,
            RuntimePreferredDeviceId = runtimeOffloadPlan.PreferredDeviceId,
            RuntimeOffloadGpuEligible = runtimeOffloadPlan.GpuEligible,
            RuntimeOffloadBlocksReadiness = runtimeOffloadPlan.BlocksRuntimeReadiness,
            RuntimeAdapterDeviceObservation = runtimeAdapterDeviceObservation,
            TokenEventCount = Math.Max(record.TokenEventCount, 0),
            StreamedContentCharacterCount = Math.Max(record.StreamedContentCharacterCount, 0),
            TerminalEventCount = Math.Max(record.TerminalEventCount, 0),
            PromptTextPersisted = record.PromptTextPersisted,
            GeneratedTextPersisted = record.GeneratedTextPersisted,
            Findings = record.Findings ?? []
        };
    }
}

public sealed record LocalModelWorkerStreamLifecycleProjection
{
    public static LocalModelWorkerStreamLifecycleProjection Empty { get; } = new();

    public string TerminalKind { get; init; } = "None";

    public int TokenEventCount { get; init; }

    public int StreamedContentCharacterCount { get; init; }

    public int TerminalEventCount { get; init; }

    public string TerminalSummary { get; init; } = string.Empty;

    public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// A Token event adds one to the token count and adds its content length to the character
    /// count. An event flagged Terminal adds one to the terminal count, replaces TerminalKind with
    /// the event kind's name and appends the event's findings. One event can do both. Example: from
    /// Empty, a Token event with content "abc" gives TokenEventCount 1 and
    /// StreamedContentCharacterCount 3.
    /// </summary>
    public LocalModelWorkerStreamLifecycleProjection Observe(LocalModelWorkerStreamEvent streamEvent)
    {
        var tokenEventCount = TokenEventCount;
        var streamedContentCharacterCount = StreamedContentCharacterCount;
        var terminalEventCount = TerminalEventCount;
        var terminalKind = TerminalKind;
        var findings = new List<string>(Findings);

        if (streamEvent.Kind == LocalModelWorkerStreamEventKind.Token)
        {
            tokenEventCount++;
            // Null content counts as zero characters.
            streamedContentCharacterCount += Math.Max(streamEvent.Content?.Length ?? 0, 0);
        }

        if (streamEvent.Terminal)
        {
            terminalEventCount++;
            terminalKind = streamEvent.Kind.ToString();
            findings.AddRange(streamEvent.Findings);
        }

        return this with
        {
            TerminalKind = terminalKind,
            TokenEventCount = tokenEventCount,
            StreamedContentCharacterCount = streamedContentCharacterCount,
            TerminalEventCount = terminalEventCount,
            Findings = NormalizeFindings(findings)
        };
    }

    /// <summary>
    /// Adds the finding and sets TerminalKind to "Cancelled" only when no terminal kind has been
    /// recorded yet, so an earlier "Completed" stays. Counts are left unchanged, and a blank
    /// finding is dropped by normalization.
    /// </summary>
    public LocalModelWorkerStreamLifecycleProjection MarkCancellationEndedBeforeTerminal(string finding)
    {
        var findings = new List<string>(Findings) { finding };
        return this with
        {
            TerminalKind = TerminalKind == "None" ? nameof(LocalModelWorkerStreamEventKind.Cancelled) : TerminalKind,
            Findings = NormalizeFindings(findings)
        };
    }

    /// <summary>
    /// Starts from Empty, so the counts reflect only this one event; a Completed terminal event
    /// gives TerminalEventCount 1. displayEventCount only feeds the summary text, and a negative
    /// value is shown as 0.
    /// </summary>
    public static LocalModelWorkerStreamLifecycleProjection CreateTerminalDisplay(
        LocalModelWorkerStreamEvent terminalEvent,
        int displayEventCount)
    {
        var normalizedDisplayEventCount = Math.Max(displayEventCount, 0);
        return Empty.Observe(terminalEvent) with
        {
            TerminalSummary = CreateTerminalSummary(terminalEvent.Kind, normalizedDisplayEventCount)
        };
    }

    /// <summary>
    /// Completed, Cancelled and Error include the count; any other kind only names the kind.
    /// </summary>
    private static string CreateTerminalSummary(LocalModelWorkerStreamEventKind kind, int displayEventCount)
    {
        var count = displayEventCount.ToString(CultureInfo.InvariantCulture);
        return kind switch
        {
            LocalModelWorkerStreamEventKind.Completed => $"Worker stream completed after {count} display event(s).",
            LocalModelWorkerStreamEventKind.Cancelled => $"Worker stream cancellation recorded after {count} display event(s).",
            LocalModelWorkerStreamEventKind.Error => $"Worker stream error recorded after {count} display event(s).",
            _ => $"Worker stream terminal event recorded as {kind}."
        };
    }

    /// <summary>
    /// Trims each finding, drops null or blank ones and removes exact, case-sensitive duplicates.
    /// Example: " a", "a", "A" and "" become "a" and "A".
    /// </summary>
    private static IReadOnlyList<string> NormalizeFindings(IEnumerable<string> findings)
    {
        return findings
            .Select(finding => (finding ?? string.Empty).Trim())
            .Where(finding => !string.IsNullOrWhiteSpace(finding))
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }
}
