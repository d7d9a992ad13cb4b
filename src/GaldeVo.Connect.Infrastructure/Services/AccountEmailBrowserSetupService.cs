/*
 * Builds an account email setup plan from the app settings through AccountEmailBrowserSetupPolicy.
 * When the policy's launch request is allowed and its setup URL parses as an absolute URI, the
 * injected launcher opens that URI. The policy builds the plan, the request and the result; this
 * class only adds the URI check and the launch call.
 */
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed class AccountEmailBrowserSetupService : IAccountEmailBrowserSetupService
{
    private readonly IExternalBrowserLauncher browserLauncher;

    public AccountEmailBrowserSetupService(IExternalBrowserLauncher browserLauncher)
    {
        ArgumentNullException.ThrowIfNull(browserLauncher);
        this.browserLauncher = browserLauncher;
    }

    public AccountEmailBrowserSetupPlan CreatePlan(
        AppSettings settings,
        DateTimeOffset generatedUtc)
    {
        return AccountEmailBrowserSetupPolicy.CreatePlan(settings, generatedUtc);
    }

    public async Task<AccountEmailBrowserSetupLaunchResult> LaunchAsync(
        AppSettings settings,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        var plan = CreatePlan(settings, generatedUtc);
        var request = AccountEmailBrowserSetupPolicy.CreateLaunchRequest(plan);
        Uri setupUri;
        // Refusal and an unparsable or relative URL share one path: the launcher is not called,
        // and false is passed for both flags.
        if (!request.Allowed || !Uri.TryCreate(request.SetupUrl, UriKind.Absolute, out setupUri)) {
            return AccountEmailBrowserSetupPolicy.CreateLaunchResult(
                request,
                false,
                false,
                generatedUtc);
        }

        var launched = await browserLauncher
            .LaunchUriAsync(setupUri, cancellationToken)
            .ConfigureAwait(false);
        // True marks that the checks passed; launched carries the launcher's answer separately,
        // which can still be false.
        return AccountEmailBrowserSetupPolicy.CreateLaunchResult(
            request,
            true,
            launched,
            generatedUtc);
    }
}
