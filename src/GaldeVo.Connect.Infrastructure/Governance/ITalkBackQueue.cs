/*
 * Declares one asynchronous, cancellable operation that accepts a talk-back request.
 */
namespace GaldeVo.Connect.Infrastructure.Governance;

using GaldeVo.Connect.Core.Domain;

public interface ITalkBackQueue
{
    Task EnqueueAsync(TalkBackRequest request, CancellationToken cancellationToken = default);
}
