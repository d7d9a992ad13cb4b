/*
 * Builds an account email browser setup plan from settings synchronously and launches setup
 * asynchronously, both given the caller's time.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IAccountEmailBrowserSetupService
{
    AccountEmailBrowserSetupPlan CreatePlan(AppSettings settings, DateTimeOffset generatedUtc);

    Task<AccountEmailBrowserSetupLaunchResult> LaunchAsync(
        AppSettings settings,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}
