/*
 * Persists agent inbox requests in one JSON file and runs every operation through UpdateAsync.
 * That method takes a per-instance lock, reads the whole list, applies a change and, unless told
 * not to, rewrites the file through a temporary file. Creation copies a catalog scenario into a
 * new request, while decisions and expiry replace stored records through with-expressions. Listing
 * sorts newest first on each call. Every timestamp passed in must carry a zero offset, and this is
 * checked before the lock is taken.
 */
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

/// <summary>
/// Agent inbox kept as one JSON array in a single file; requests are built from the scenario
/// catalog and only ever record a preview decision, never a grant of endpoint access.
/// </summary>
public sealed class JsonFileAgentInboxService : IAgentInboxService
{
    /// <summary>
    /// Web defaults mean camelCase names and case-insensitive reads. The file written here must be
    /// read back with these same options.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly string filePath;
    private readonly IAgentInboxScenarioCatalog scenarioCatalog;
    /// <summary>
    /// Capacity one lets only one UpdateAsync body run at a time, which keeps each read, change and
    /// write together. The lock belongs to this instance, so it orders calls made through this
    /// object only.
    /// </summary>
    private readonly SemaphoreSlim gate = new(1, 1);

    public JsonFileAgentInboxService(string filePath, IAgentInboxScenarioCatalog scenarioCatalog)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
        ArgumentNullException.ThrowIfNull(scenarioCatalog);
        this.filePath = filePath;
        this.scenarioCatalog = scenarioCatalog;
    }

    public Task<AgentInboxRequest> CreateFromScenarioAsync(
        string scenarioKey,
        string requestedBy,
        AgentInboxRequestSource source,
        DateTimeOffset createdUtc,
        CancellationToken cancellationToken = default,
        AgentInboxRequestStatus initialStatus = AgentInboxRequestStatus.Pending)
    {
        EnsureUtc(createdUtc, nameof(createdUtc));
        // An unknown key throws before anything is read or written.
        if (!scenarioCatalog.TryGetScenario(scenarioKey, out var scenario))
        {
            throw new ArgumentException($"Unknown agent inbox scenario '{scenarioKey}'.", nameof(scenarioKey));
        }

        // Built before the lock is taken. RequestId is "inbox-" plus a 32-digit hex Guid. A blank
        // requestedBy becomes the demo agent name; any other value is trimmed, so "  agent "
        // becomes "agent". ExpiresUtc adds the scenario duration, so a request created at 12:00
        // with 30 minutes expires at 12:30.
        var request = new AgentInboxRequest
        {
            RequestId = $"inbox-{Guid.NewGuid():N}",
            ScenarioKey = scenario.ScenarioKey,
            RequestedBy = string.IsNullOrWhiteSpace(requestedBy) ? "GaldeVo.com Demo Agent" : requestedBy.Trim(),
            RequestType = scenario.RequestType,
            ScopeSummary = scenario.ScopeSummary,
            CreatedUtc = createdUtc,
            ExpiresUtc = createdUtc + scenario.ExpirationDuration,
            Status = initialStatus,
            RuntimeEffect = scenario.RuntimeEffect,
            SafetyBoundarySummary = scenario.SafetyBoundarySummary,
            Source = source,
        };
        // Appends to the end of the stored list, so the file keeps insertion order and sorting
        // happens only when listing.
        return UpdateAsync(requests =>
        {
            requests.Add(request);
            return request;
        }, cancellationToken);
    }

    /// <summary>
    /// Newest first, as are the lists below.
    /// </summary>
    public async Task<IReadOnlyList<AgentInboxRequest>> ListPendingAsync(CancellationToken cancellationToken = default) =>
        (await ListAllAsync(cancellationToken).ConfigureAwait(false))
            .Where(request => request.Status == AgentInboxRequestStatus.Pending)
            .ToArray();

    /// <summary>
    /// save: false reads under the lock without writing, and ToArray hands back a copy the caller
    /// cannot use to change the stored list. OrderByDescending is stable, so requests with equal
    /// CreatedUtc keep their file order.
    /// </summary>
    public Task<IReadOnlyList<AgentInboxRequest>> ListAllAsync(CancellationToken cancellationToken = default) =>
        UpdateAsync<IReadOnlyList<AgentInboxRequest>>(
            requests => requests.OrderByDescending(request => request.CreatedUtc).ToArray(),
            cancellationToken,
            save: false);

    /// <summary>
    /// Ordinal, case-sensitive match, returning null when nothing matches. It loads and sorts the
    /// whole list for one lookup, and if ids repeat, the newest wins.
    /// </summary>
    public async Task<AgentInboxRequest?> GetByRequestIdAsync(string requestId, CancellationToken cancellationToken = default) =>
        (await ListAllAsync(cancellationToken).ConfigureAwait(false))
            .FirstOrDefault(request => string.Equals(request.RequestId, requestId, StringComparison.Ordinal));

    /// <summary>
    /// Only a pending request can be decided; approving records a mock grant only.
    /// </summary>
    public Task<AgentInboxRequest> SubmitDecisionAsync(
        string requestId,
        AgentInboxRequestDecision decision,
        string decidedBy,
        DateTimeOffset decidedUtc,
        string? decisionNote = null,
        CancellationToken cancellationToken = default)
    {
        EnsureUtc(decidedUtc, nameof(decidedUtc));
        // None or any undefined value throws here, before the file is touched.
        var status = decision switch
        {
            AgentInboxRequestDecision.Approve => AgentInboxRequestStatus.Approved,
            AgentInboxRequestDecision.Deny => AgentInboxRequestStatus.Denied,
            _ => throw new ArgumentOutOfRangeException(nameof(decision), "A decision must approve or deny."),
        };
        return UpdateAsync(requests =>
        {
            // Takes the first match in stored order. Any exception thrown in this lambda happens
            // before UpdateAsync saves, so the file stays unchanged.
            var index = requests.FindIndex(request => string.Equals(request.RequestId, requestId, StringComparison.Ordinal));
            if (index < 0)
            {
                throw new KeyNotFoundException($"Agent inbox request '{requestId}' was not found.");
            }

            // Only the stored status is checked, not ExpiresUtc, so an overdue request stays
            // decidable until ExpirePendingAsync marks it Expired. A second decision on the same
            // request throws here.
            if (requests[index].Status != AgentInboxRequestStatus.Pending)
            {
                throw new InvalidOperationException($"Agent inbox request '{requestId}' is {requests[index].Status}, not pending.");
            }

            // Replaces the stored record with a copy. A null note is stored as an empty string.
            requests[index] = requests[index] with
            {
                Status = status,
                DecisionUtc = decidedUtc,
                DecisionBy = decidedBy,
                DecisionNote = decisionNote ?? string.Empty,
            };
            return requests[index];
        }, cancellationToken);
    }

    /// <summary>
    /// A pending request whose ExpiresUtc is at or before observedUtc becomes Expired.
    /// </summary>
    public Task<int> ExpirePendingAsync(DateTimeOffset observedUtc, CancellationToken cancellationToken = default)
    {
        EnsureUtc(observedUtc, nameof(observedUtc));
        return UpdateAsync(requests =>
        {
            var expired = 0;
            for (var index = 0; index < requests.Count; index++)
            {
                // The comparison includes the boundary: ExpiresUtc 12:30 with observedUtc 12:30
                // expires. The file is rewritten even when the count is zero.
                if (requests[index].Status == AgentInboxRequestStatus.Pending && requests[index].ExpiresUtc <= observedUtc)
                {
                    requests[index] = requests[index] with { Status = AgentInboxRequestStatus.Expired };
                    expired++;
                }
            }

            return expired;
        }, cancellationToken);
    }

    /// <summary>
    /// Removes the requests that the demo agent and the tray preview created.
    /// </summary>
    public Task<int> ClearDemoRequestsAsync(string clearedBy, DateTimeOffset clearedUtc, CancellationToken cancellationToken = default)
    {
        EnsureUtc(clearedUtc, nameof(clearedUtc));
        // Returns the RemoveAll count. The file is saved even when nothing matched.
        return UpdateAsync(
            requests => requests.RemoveAll(request => request.Source is AgentInboxRequestSource.Demo or AgentInboxRequestSource.Preview),
            cancellationToken);
    }

    /// <summary>
    /// The change gets the live list, and its return value is handed back after the optional save.
    /// If change throws, the exception propagates before any write, and finally still releases the
    /// lock.
    /// </summary>
    private async Task<T> UpdateAsync<T>(Func<List<AgentInboxRequest>, T> change, CancellationToken cancellationToken, bool save = true)
    {
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // No file means an empty list, and a file holding JSON null also becomes empty.
            var requests = File.Exists(filePath)
                ? JsonSerializer.Deserialize<List<AgentInboxRequest>>(
                    await File.ReadAllTextAsync(filePath, cancellationToken).ConfigureAwait(false),
                    SerializerOptions) ?? []
                : [];
            var result = change(requests);
            if (save)
            {
                // GetFullPath resolves a relative path against the current directory, so
                // GetDirectoryName has a directory to create.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);
                // Writing to a sibling .tmp file and then moving it over filePath means readers
                // see either the old or the new array, not a half-written one. A leftover .tmp
                // file is overwritten.
                var temporaryPath = filePath + ".tmp";
                await File.WriteAllTextAsync(temporaryPath, JsonSerializer.Serialize(requests, SerializerOptions), cancellationToken).ConfigureAwait(false);
                File.Move(temporaryPath, filePath, overwrite: true);
            }

            return result;
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    /// Requires a zero offset, not merely a UTC instant: 14:00+02:00 is rejected even though it
    /// equals 12:00+00:00.
    /// </summary>
    private static void EnsureUtc(DateTimeOffset timestamp, string parameterName)
    {
        if (timestamp.Offset != TimeSpan.Zero)
        {
            throw new ArgumentException("Agent inbox timestamps must use UTC offsets.", parameterName);
        }
    }
}
