/*
 * Registers notifications and shows one for an agent inbox request asynchronously.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IAppNotificationService
{
    void Register();

    Task ShowAgentInboxRequestAsync(AgentInboxRequest request, CancellationToken cancellationToken = default);
}
