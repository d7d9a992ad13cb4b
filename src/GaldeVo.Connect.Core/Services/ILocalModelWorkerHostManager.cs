/*
 * Declares a worker host manager. It exposes its boundary, the path of a session registry and an
 * async loader for that registry document. It also has the start-then-stream pair with the same
 * signatures as ILocalModelWorkerEngineAdapter. StreamSessionAsync takes the result that
 * StartSessionAsync returns.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface ILocalModelWorkerHostManager
{
    LocalModelWorkerBoundary GetBoundary();

    string GetSessionRegistryPath();

    Task<LocalModelWorkerSessionRegistryDocument> LoadSessionRegistryAsync(CancellationToken cancellationToken = default);

    Task<LocalModelWorkerSessionStartResult> StartSessionAsync(
        LocalModelWorkerSessionRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    IAsyncEnumerable<LocalModelWorkerStreamEvent> StreamSessionAsync(
        LocalModelWorkerSessionStartResult session,
        LocalModelWorkerSessionRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}
