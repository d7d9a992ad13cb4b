using System.Runtime.CompilerServices;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Starts and streams worker sessions through the engine adapter that serves the prepared turn's
/// worker contract, and keeps the session registry: identities, hashes, state and counts of each
/// session, never prompt or generated text.
/// </summary>
public sealed class LocalModelWorkerHostManager : ILocalModelWorkerHostManager
{
    private readonly IAppDataPathProvider pathProvider;
    private readonly IReadOnlyList<(string Contract, ILocalModelWorkerEngineAdapter Adapter)> adapters;
    private readonly AtomicJsonFileStore<LocalModelWorkerSessionRegistryDocument> registryStore;
    /// <summary>
    /// Serialises each read-modify-write of the registry file among calls on this instance.
    /// </summary>
    private readonly SemaphoreSlim registryGate = new(1, 1);

    public LocalModelWorkerHostManager(
        IFileSystem fileSystem,
        IAppDataPathProvider pathProvider,
        ILocalGgufWorkerEngineAdapter ggufAdapter,
        ILocalOnnxWorkerEngineAdapter onnxAdapter)
    {
        this.pathProvider = pathProvider;
        adapters =
        [
            (ggufAdapter.GetExecutableBoundary().RequiredWorkerContract, ggufAdapter),
            (onnxAdapter.GetExecutableBoundary().RequiredWorkerContract, onnxAdapter)
        ];
        registryStore = new(fileSystem, GaldeVoJsonContext.Default.LocalModelWorkerSessionRegistryDocument, static () => new());
    }

    public LocalModelWorkerBoundary GetBoundary() => new();

    public string GetSessionRegistryPath() =>
        Path.Combine(pathProvider.GetRootDirectory(), GetBoundary().SessionRegistryRelativePath.Replace('\\', Path.DirectorySeparatorChar));

    public Task<LocalModelWorkerSessionRegistryDocument> LoadSessionRegistryAsync(CancellationToken cancellationToken = default) =>
        registryStore.ReadAsync(GetSessionRegistryPath(), cancellationToken);

    public async Task<LocalModelWorkerSessionStartResult> StartSessionAsync(
        LocalModelWorkerSessionRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        var contract = request.PreparedTurn.WorkerTurnEnvelope?.WorkerContract ?? string.Empty;
        var adapter = FindAdapter(contract);
        // With no matching adapter, no engine is called. The session id still comes from the
        // envelope, so a blocked start is recorded when an id exists.
        var session = adapter is null
            ? new LocalModelWorkerSessionStartResult
            {
                GeneratedUtc = generatedUtc,
                SessionId = request.PreparedTurn.WorkerTurnEnvelope?.SessionId ?? string.Empty,
                WorkerContract = contract,
                Findings = [$"Worker start blocked: no local worker engine serves the contract {contract}."]
            }
            : await adapter.StartAsync(request, generatedUtc, cancellationToken).ConfigureAwait(false);
        // The adapter's boundary is always replaced with the manager's own.
        session = session with { Boundary = GetBoundary() };
        // A blank session id would give no record key, so nothing is written for it.
        if (!string.IsNullOrWhiteSpace(session.SessionId))
        {
            // The updater ignores any existing record, so a start with a reused id replaces it
            // wholesale and resets TerminalEventCount.
            await UpdateAsync(session.SessionId, generatedUtc, _ => new LocalModelWorkerSessionRecord
            {
                SessionId = session.SessionId,
                ModelEntryId = session.ModelEntryId,
                WorkerContract = session.WorkerContract,
                RuntimeEvidenceReceiptSha256 = session.RuntimeEvidenceReceiptSha256,
                WorkerEngineManifestEvidenceReceiptSha256 = session.WorkerEngineManifestEvidenceReceiptSha256,
                WorkerEngineManifestSha256 = session.WorkerEngineManifestSha256,
                WorkerEngineExecutableSha256 = session.WorkerEngineExecutableSha256,
                PromptSha256 = session.PromptSha256,
                RuntimeOffloadPlan = session.RuntimeOffloadPlan,
                StartedUtc = generatedUtc,
                LastUpdatedUtc = generatedUtc,
                State = session.State,
                StreamingEnabled = session.StreamingEnabled,
                CancellationEnabled = session.CancellationEnabled,
                Findings = session.Findings
            }).ConfigureAwait(false);
        }

        return session;
    }

    /// <summary>
    /// Streams the session's events as they arrive and records the outcome at its terminal event,
    /// also when the caller cancels.
    /// </summary>
    public async IAsyncEnumerable<LocalModelWorkerStreamEvent> StreamSessionAsync(
        LocalModelWorkerSessionStartResult session,
        LocalModelWorkerSessionRequest request,
        DateTimeOffset generatedUtc,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var adapter = FindAdapter(session.WorkerContract);
        // Without an adapter, the stream is a single terminal Blocked event, which is recorded
        // like any other terminal event.
        var events = adapter is null
            ? Blocked(session, generatedUtc)
            : adapter.StreamAsync(session, request, generatedUtc, cancellationToken);
        var tokenEventCount = 0;
        var characterCount = 0;
        await foreach (var workerEvent in events.ConfigureAwait(false))
        {
            if (workerEvent.Kind == LocalModelWorkerStreamEventKind.Token)
            {
                tokenEventCount++;
                // This counts characters of streamed token content. The token count recorded below
                // comes from the event's output evidence instead.
                characterCount += workerEvent.Content.Length;
            }

            // The record is written before the terminal event is yielded. An enumeration the
            // caller abandons before a terminal event leaves the record as the start wrote it.
            if (workerEvent.Terminal)
            {
                // A missing record, for example after a start that was never recorded, is rebuilt
                // with the minimal identity fields. Each terminal event adds one to
                // TerminalEventCount.
                await UpdateAsync(session.SessionId, generatedUtc, record => (record ?? new LocalModelWorkerSessionRecord
                {
                    SessionId = session.SessionId,
                    WorkerContract = session.WorkerContract,
                    StartedUtc = generatedUtc
                }) with
                {
                    LastUpdatedUtc = generatedUtc,
                    State = workerEvent.Kind switch
                    {
                        LocalModelWorkerStreamEventKind.Completed => LocalModelWorkerSessionState.Completed,
                        LocalModelWorkerStreamEventKind.Cancelled => LocalModelWorkerSessionState.Cancelled,
                        LocalModelWorkerStreamEventKind.Blocked => LocalModelWorkerSessionState.Blocked,
                        _ => LocalModelWorkerSessionState.Failed
                    },
                    TerminalKind = workerEvent.Kind,
                    RuntimeAdapterDeviceObservation = workerEvent.RuntimeAdapterDeviceObservation,
                    GeneratedTokenCount = workerEvent.GeneratedOutputEvidence?.GeneratedTokenCount ?? 0,
                    TokenEventCount = tokenEventCount,
                    StreamedContentCharacterCount = characterCount,
                    TerminalEventCount = (record?.TerminalEventCount ?? 0) + 1,
                    Findings = workerEvent.Findings
                }).ConfigureAwait(false);
            }

            yield return workerEvent;
        }
    }

    private ILocalModelWorkerEngineAdapter? FindAdapter(string contract) =>
        adapters.FirstOrDefault(item => string.Equals(item.Contract, contract, StringComparison.Ordinal)).Adapter;

    private static async IAsyncEnumerable<LocalModelWorkerStreamEvent> Blocked(LocalModelWorkerSessionStartResult session, DateTimeOffset generatedUtc)
    {
        // Keeps this an async iterator without warnings. It yields its one event synchronously.
        await Task.CompletedTask.ConfigureAwait(false);
        yield return new LocalModelWorkerStreamEvent
        {
            SessionId = session.SessionId,
            Kind = LocalModelWorkerStreamEventKind.Blocked,
            Terminal = true,
            GeneratedUtc = generatedUtc,
            Findings = [$"Worker stream blocked: no local worker engine serves the contract {session.WorkerContract}."]
        };
    }

    /// <summary>Replaces or adds one session's record; the registry is written whatever the caller's token.</summary>
    private async Task UpdateAsync(string sessionId, DateTimeOffset generatedUtc, Func<LocalModelWorkerSessionRecord?, LocalModelWorkerSessionRecord> update)
    {
        // CancellationToken.None is used for the wait, the read and the write, so a cancelled
        // caller cannot leave a terminal state unrecorded or the file half-updated.
        await registryGate.WaitAsync(CancellationToken.None).ConfigureAwait(false);
        try
        {
            var path = GetSessionRegistryPath();
            var registry = await registryStore.ReadAsync(path, CancellationToken.None).ConfigureAwait(false);
            var existing = registry.Sessions.FirstOrDefault(record => string.Equals(record.SessionId, sessionId, StringComparison.Ordinal));
            // Only the first record with this id is removed, by reference. The updated record is
            // appended, so the list ends with the most recently updated session.
            var sessions = registry.Sessions.Where(record => !ReferenceEquals(record, existing)).Append(update(existing)).ToList();
            await registryStore.WriteAsync(path, registry with { UpdatedUtc = generatedUtc, Sessions = sessions }, CancellationToken.None).ConfigureAwait(false);
        }
        finally
        {
            registryGate.Release();
        }
    }
}
