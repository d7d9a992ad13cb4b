/*
 * Checks for updates at launch, given the current version string, and returns the result
 * asynchronously.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IDesktopUpdateCheckService
{
    Task<DesktopUpdateCheckResult> CheckForUpdatesOnLaunchAsync(
        string currentVersion,
        CancellationToken cancellationToken = default);
}
