using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Lists the safety-sensitive capability switches; in this version every one of them is off.
/// </summary>
public sealed class FeatureFlagService : IFeatureFlagService
{
    public Task<IReadOnlyList<AppFeatureFlag>> ListAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(AppFeatureFlagKeys.CreateDefaults());
    }
}
