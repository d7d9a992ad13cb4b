/*
 * Normalizes the non-secret account-email settings and reports whether they are ready for website
 * deployment. NormalizeSettings forces the provider to Mailgun and rewrites the domain and sender
 * address into canonical forms, or into empty strings when invalid. Create runs that normalization
 * and turns the results, plus the externally set API key flag, into readiness flags and
 * human-readable missing items. Invalid input never raises an exception; it collapses to an empty
 * string, which the Is...Configured helpers then report as not configured.
 */
namespace GaldeVo.Connect.Core.Domain;

public static class AccountEmailConfigurationPolicy
{
    public const string MailgunProviderId = "mailgun";
    public const string CredentialHandoffReference = "E:\\Source\\Python\\Email.txt";
    /// <summary>
    /// Upper bounds for a DNS name and an email address; CleanSingleLine truncates to these lengths
    /// rather than rejecting longer input.
    /// </summary>
    private const int MaximumDomainLength = 253;
    private const int MaximumEmailLength = 254;

    /// <summary>
    /// The with expression returns a new record, so the caller's settings object is unchanged and
    /// every other setting passes through as it was.
    /// </summary>
    public static AppSettings NormalizeSettings(AppSettings? settings)
    {
        var source = settings ?? new AppSettings();
        return source with
        {
            AccountEmailProvider = MailgunProviderId,
            AccountEmailMailgunDomain = NormalizeMailgunDomain(source.AccountEmailMailgunDomain),
            AccountEmailFromAddress = NormalizeFromAddress(source.AccountEmailFromAddress),
        };
    }

    public static AccountEmailConfigurationReadiness Create(AppSettings? settings)
    {
        var normalized = NormalizeSettings(settings);
        var mailgunDomainConfigured = IsMailgunDomainConfigured(normalized.AccountEmailMailgunDomain);
        var fromAddressConfigured = IsFromAddressConfigured(normalized.AccountEmailFromAddress);
        // Taken as stored; nothing here inspects the key itself, which is kept outside these
        // settings.
        var apiKeyConfiguredExternally = normalized.AccountEmailMailgunApiKeyConfiguredExternally;
        // Labels are added in a fixed order of domain, sender, then API key, and an empty list
        // coincides exactly with IsReadyForWebsiteDeployment being true.
        var missingItems = new List<string>();
        if (!mailgunDomainConfigured) missingItems.Add("Mailgun sending domain");
        if (!fromAddressConfigured) missingItems.Add("Account email from address");
        if (!apiKeyConfiguredExternally) missingItems.Add("Mailgun API key in deployment credentials");

        return new AccountEmailConfigurationReadiness
        {
            Provider = MailgunProviderId,
            MailgunDomainConfigured = mailgunDomainConfigured,
            FromAddressConfigured = fromAddressConfigured,
            ApiKeyConfiguredExternally = apiKeyConfiguredExternally,
            IsReadyForWebsiteDeployment = mailgunDomainConfigured && fromAddressConfigured && apiKeyConfiguredExternally,
            MissingItems = missingItems,
        };
    }

    /// <summary>
    /// Accepts either a bare host name or an https URL whose only content is the host, in which
    /// case the host is taken from the parsed Uri. Lowercasing and trailing-dot removal happen
    /// first, so differently cased or dot-terminated names end up in one canonical form. An http
    /// URL, any path other than "/", a query, a fragment, an IP literal (CheckHostName must report
    /// Dns) or a name containing ".." all return empty.
    /// </summary>
    public static string NormalizeMailgunDomain(string? value)
    {
        var cleaned = CleanSingleLine(value, MaximumDomainLength)
            .Trim()
            .TrimEnd('.')
            .ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(cleaned))
        {
            return string.Empty;
        }

        // A plain dotted host name with no scheme does not parse as an absolute URI, so it skips
        // this block and goes straight to the character checks.
        if (Uri.TryCreate(cleaned, UriKind.Absolute, out var uri))
        {
            if (!string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            if (!string.IsNullOrEmpty(uri.AbsolutePath.Trim('/')) || !string.IsNullOrEmpty(uri.Query) || !string.IsNullOrEmpty(uri.Fragment))
            {
                return string.Empty;
            }

            cleaned = uri.Host.TrimEnd('.').ToLowerInvariant();
        }

        // Runs on both paths, so a host extracted from a URL must pass the same character and
        // DNS-name checks as a bare name.
        if (cleaned.Contains('/', StringComparison.Ordinal)
            || cleaned.Contains('\\', StringComparison.Ordinal)
            || cleaned.Contains(':', StringComparison.Ordinal)
            || cleaned.Contains("..", StringComparison.Ordinal)
            || Uri.CheckHostName(cleaned) != UriHostNameType.Dns)
        {
            return string.Empty;
        }

        return cleaned;
    }

    /// <summary>
    /// Requires exactly one '@' and no angle brackets, which rules out display-name forms. The
    /// local part must be 1 to 64 characters with no whitespace or control characters, and the
    /// domain must survive NormalizeMailgunDomain. The local part keeps its case while the domain
    /// comes back lowercased.
    /// </summary>
    public static string NormalizeFromAddress(string? value)
    {
        var cleaned = CleanSingleLine(value, MaximumEmailLength).Trim();
        if (string.IsNullOrWhiteSpace(cleaned)
            || cleaned.Contains('<', StringComparison.Ordinal)
            || cleaned.Contains('>', StringComparison.Ordinal)
            || cleaned.Count(character => character == '@') != 1)
        {
            return string.Empty;
        }

        // Exactly one '@' is guaranteed above, so LastIndexOf finds that single separator.
        var atIndex = cleaned.LastIndexOf('@');
        var localPart = cleaned[..atIndex];
        var domainPart = cleaned[(atIndex + 1)..];
        // Rejects URL-like domains before normalization, because NormalizeMailgunDomain would
        // otherwise accept an https URL and reduce it to its host.
        if (domainPart.Contains("://", StringComparison.Ordinal)
            || domainPart.Contains('/', StringComparison.Ordinal)
            || domainPart.Contains('\\', StringComparison.Ordinal)
            || domainPart.Contains(':', StringComparison.Ordinal))
        {
            return string.Empty;
        }

        var normalizedDomain = NormalizeMailgunDomain(domainPart);
        if (string.IsNullOrWhiteSpace(localPart)
            || string.IsNullOrWhiteSpace(normalizedDomain)
            || localPart.Length > 64
            || localPart.Any(character => char.IsWhiteSpace(character) || char.IsControl(character)))
        {
            return string.Empty;
        }

        return $"{localPart}@{normalizedDomain}";
    }

    public static bool IsMailgunDomainConfigured(string? value) => !string.IsNullOrWhiteSpace(NormalizeMailgunDomain(value));

    public static bool IsFromAddressConfigured(string? value) => !string.IsNullOrWhiteSpace(NormalizeFromAddress(value));

    /// <summary>
    /// Drops control characters, including CR, LF and tab, before truncating, so a pasted
    /// multi-line value is joined into one line and the length limit counts only the kept
    /// characters.
    /// </summary>
    private static string CleanSingleLine(string? value, int maximumLength) => new((value ?? string.Empty)
        .Where(character => !char.IsControl(character))
        .Take(maximumLength)
        .ToArray());
}
