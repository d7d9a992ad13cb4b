/*
 * Opens a URI with the system's default handler through the Windows launcher and returns the
 * launcher's success flag; a null URI throws first.
 */
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.Services;

public sealed class WinUiExternalBrowserLauncher : IExternalBrowserLauncher
{
    public async Task<bool> LaunchUriAsync(Uri uri, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(uri);
        cancellationToken.ThrowIfCancellationRequested();
        return await global::Windows.System.Launcher.LaunchUriAsync(uri).AsTask(cancellationToken).ConfigureAwait(true);
    }
}
