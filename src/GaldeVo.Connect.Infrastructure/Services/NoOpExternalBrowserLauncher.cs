/*
 * Launcher that never opens anything: it rejects a null URI, throws if cancellation was already
 * requested, and otherwise always reports false.
 */
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed class NoOpExternalBrowserLauncher : IExternalBrowserLauncher
{
    public Task<bool> LaunchUriAsync(
        Uri uri,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(uri);
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(false);
    }
}
