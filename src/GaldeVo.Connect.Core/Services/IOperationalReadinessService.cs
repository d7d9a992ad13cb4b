/*
 * Declares one call that returns an operational readiness snapshot.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IOperationalReadinessService
{
    Task<OperationalReadinessSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default);
}
