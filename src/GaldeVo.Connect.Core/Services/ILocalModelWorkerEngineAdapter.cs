/*
 * Declares an engine adapter used in two steps. StartAsync returns a session start result, and
 * StreamAsync takes that result along with the same request type to yield stream events.
 * IsAvailable and GetManifestEvidence report the engine's availability and manifest evidence.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface ILocalModelWorkerEngineAdapter
{
    bool IsAvailable { get; }

    LocalModelWorkerEngineManifestEvidence GetManifestEvidence();

    Task<LocalModelWorkerSessionStartResult> StartAsync(
        LocalModelWorkerSessionRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Because this returns IAsyncEnumerable, events come out as the caller enumerates them, not as
    /// one finished list.
    /// </summary>
    IAsyncEnumerable<LocalModelWorkerStreamEvent> StreamAsync(
        LocalModelWorkerSessionStartResult session,
        LocalModelWorkerSessionRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}
