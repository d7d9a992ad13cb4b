/*
 * Builds the Mailgun browser-setup flow in three steps. CreatePlan turns the account-email
 * readiness from the configuration policy into a plan with a fixed operator checklist.
 * CreateLaunchRequest converts a plan into a launch request whose URL is normalized and checked
 * against a host allowlist. CreateLaunchResult records what happened when the desktop launcher was
 * or was not called. Timestamps passed in must carry a zero UTC offset, and the plan carries only
 * readiness flags, missing-item labels and a handoff reference.
 */
namespace GaldeVo.Connect.Core.Domain;

public static class AccountEmailBrowserSetupPolicy
{
    public const string MailgunDashboardUrl = "https://app.mailgun.com/";
    /// <summary>
    /// Hosts a setup URL may point at, compared case-insensitively.
    /// </summary>
    private static readonly HashSet<string> AllowedHosts = new(StringComparer.OrdinalIgnoreCase)
    {
        "app.mailgun.com",
        "login.mailgun.com",
    };

    /// <summary>
    /// Throws ArgumentException for a non-UTC timestamp before doing any work. The readiness flags
    /// come from AccountEmailConfigurationPolicy.Create, which normalizes the settings first and
    /// treats null settings as a new default settings object.
    /// </summary>
    public static AccountEmailBrowserSetupPlan CreatePlan(AppSettings? settings, DateTimeOffset generatedUtc)
    {
        EnsureUtc(generatedUtc, nameof(generatedUtc));
        var readiness = AccountEmailConfigurationPolicy.Create(settings);
        var checklist = new List<string>
        {
            "Sign in to Mailgun in the browser session opened by Connect.",
            "Create or verify the sending domain for shared GaldeVos and DorteRio account email.",
            "Complete Mailgun DNS verification with the domain host.",
            "Create or select the Mailgun sending API key without pasting it into Connect.",
            "Save the API key only in E:\\Source\\Python\\Email.txt and website deployment environment.",
            "Return to Connect and mark the non-secret settings ready after deployment validation succeeds.",
        };

        return new AccountEmailBrowserSetupPlan
        {
            Provider = "mailgun",
            GeneratedUtc = generatedUtc,
            SetupUrl = MailgunDashboardUrl,
            CredentialHandoffReference = AccountEmailConfigurationPolicy.CredentialHandoffReference,
            MailgunDomainConfigured = readiness.MailgunDomainConfigured,
            FromAddressConfigured = readiness.FromAddressConfigured,
            ApiKeyConfiguredExternally = readiness.ApiKeyConfiguredExternally,
            ReadyForWebsiteDeployment = readiness.IsReadyForWebsiteDeployment,
            MissingItems = readiness.MissingItems,
            Checklist = checklist,
        };
    }

    public static AccountEmailBrowserSetupLaunchRequest CreateLaunchRequest(AccountEmailBrowserSetupPlan? plan)
    {
        // Without a plan, a fresh default plan is built with the current time;
        // DateTimeOffset.UtcNow has a zero offset, so EnsureUtc inside CreatePlan does not throw
        // here.
        var source = plan ?? CreatePlan(null, DateTimeOffset.UtcNow);
        // The URL is normalized before the allowlist check, so Allowed is true only when
        // NormalizeSetupUrl returned a non-empty URL; a plan pointing at another host yields an
        // empty SetupUrl and Allowed false.
        var setupUrl = NormalizeSetupUrl(source.SetupUrl);
        return new AccountEmailBrowserSetupLaunchRequest
        {
            SetupUrl = setupUrl,
            Allowed = IsAllowedSetupUrl(setupUrl),
            RequiresOperatorApproval = true,
            Provider = source.Provider,
            Reason = "Open Mailgun account email setup in the user's browser.",
            RiskSummary = "Browser sessions can expose signed-in web apps and cookies. Use only on a trusted computer and keep Mailgun secrets out of Connect settings, reports, commits, and chat.",
        };
    }

    /// <summary>
    /// Returns an empty string unless the value parses as an absolute https URL on an allowed host
    /// with no user info and no fragment. A query string is not rejected but dropped, since
    /// GetLeftPart keeps only scheme, authority and path.
    /// </summary>
    public static string NormalizeSetupUrl(string? value)
    {
        if (!Uri.TryCreate((value ?? string.Empty).Trim(), UriKind.Absolute, out var uri)
            || !string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
            || !AllowedHosts.Contains(uri.Host)
            || !string.IsNullOrEmpty(uri.UserInfo)
            || !string.IsNullOrEmpty(uri.Fragment))
        {
            return string.Empty;
        }

        return uri.GetLeftPart(UriPartial.Path);
    }

    /// <summary>
    /// An empty normalized URL, which covers null, blank and every rejected input, means not
    /// allowed.
    /// </summary>
    public static bool IsAllowedSetupUrl(string? value) => !string.IsNullOrWhiteSpace(NormalizeSetupUrl(value));

    /// <summary>
    /// Exactly one finding is produced for every combination of inputs: the first failing condition
    /// in the order allowlist, attempt, acceptance, or the success note when all three hold.
    /// IsAccepted needs all three, so a launcher reporting success for a disallowed request still
    /// yields IsAccepted false.
    /// </summary>
    public static AccountEmailBrowserSetupLaunchResult CreateLaunchResult(
        AccountEmailBrowserSetupLaunchRequest? request,
        bool browserLaunchAttempted,
        bool browserLaunchAccepted,
        DateTimeOffset generatedUtc)
    {
        EnsureUtc(generatedUtc, nameof(generatedUtc));
        // A null request is replaced by a new default request, so the result always carries a
        // request object.
        var safeRequest = request ?? new AccountEmailBrowserSetupLaunchRequest();
        var accepted = safeRequest.Allowed && browserLaunchAttempted && browserLaunchAccepted;
        var findings = new List<string>();
        if (!safeRequest.Allowed) findings.Add("Mailgun browser setup launch blocked because the URL was not allowlisted.");
        if (safeRequest.Allowed && !browserLaunchAttempted) findings.Add("Mailgun browser setup launch blocked before calling the desktop browser launcher.");
        if (safeRequest.Allowed && browserLaunchAttempted && !browserLaunchAccepted) findings.Add("Mailgun browser setup launcher returned not accepted.");
        if (accepted) findings.Add("Mailgun browser setup opened through GaldeVo Connect with display-safe evidence only.");

        return new AccountEmailBrowserSetupLaunchResult
        {
            GeneratedUtc = generatedUtc,
            Request = safeRequest,
            BrowserLaunchAttempted = browserLaunchAttempted,
            BrowserLaunchAccepted = browserLaunchAccepted,
            IsAccepted = accepted,
            Findings = findings,
        };
    }

    /// <summary>
    /// Only the offset is checked: a timestamp at +02:00 throws, while any value with a zero offset
    /// passes.
    /// </summary>
    private static void EnsureUtc(DateTimeOffset timestamp, string parameterName)
    {
        if (timestamp.Offset != TimeSpan.Zero)
        {
            throw new ArgumentException("Mailgun browser setup timestamps must use UTC offsets.", parameterName);
        }
    }
}
