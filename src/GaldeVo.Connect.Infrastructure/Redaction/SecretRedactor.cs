/*
 * Masks secret values in free text with two regex replacement passes, and exposes separate
 * patterns that detect secrets, bearer tokens and {name} placeholders without changing the text.
 */
using System.Text.RegularExpressions;

namespace GaldeVo.Connect.Infrastructure.Redaction;

public static partial class SecretRedactor
{
    private const string Replacement = "<redacted>";

    /// <summary>
    /// Only reports whether a secret-looking marker appears anywhere; the text itself is left as it
    /// is.
    /// </summary>
    public static bool ContainsRuntimeToken(string value) => SecretPatternRegex().IsMatch(value);

    public static string Redact(string value)
    {
        // Group 1 is the named key group, so "Server=x;Pwd = abc;" becomes
        // "Server=x;Pwd=<redacted>;", and the spacing around = is dropped.
        value = ConnectionSecretRegex().Replace(value, match => $"{GetCapturedValue(match, 1)}={Replacement}");

        // Runs after the first pass, so "API_TOKEN=a;b" becomes "API_TOKEN=<redacted>" and the
        // whole rest of the line is lost.
        return EnvironmentAssignmentRegex().Replace(value, match => $"{GetCapturedValue(match, 1)}={Replacement}");
    }

    static string GetCapturedValue(Match match, int index) => match.Groups[index].Value;

    [GeneratedRegex(@"(?<key>password|pwd|user id|uid|accountkey|sharedaccesskey)\s*=\s*[^;\r\n]+", RegexOptions.IgnoreCase)]
    private static partial Regex ConnectionSecretRegex();

    /// <summary>
    /// Case-sensitive, so mixed-case keys such as Password never match here.
    /// </summary>
    [GeneratedRegex(@"(?m)\b(?<key>[A-Z][A-Z0-9_]{2,})\s*=\s*[^\r\n]+")]
    private static partial Regex EnvironmentAssignmentRegex();

    [GeneratedRegex(@"\{([A-Za-z0-9_.-]+)\}")]
    public static partial Regex TemplatePlaceholderRegex();

    [GeneratedRegex("(Bearer\\s+[A-Za-z0-9._~+\\/-]+=*|api[_-]?key\\s*[:=]|password\\s*[:=]|-----BEGIN [A-Z ]*PRIVATE KEY-----|DefaultEndpointsProtocol=|AccountKey=)", RegexOptions.IgnoreCase)]
    private static partial Regex SecretPatternRegex();

    [GeneratedRegex("Bearer\\s+[A-Za-z0-9._~+\\/-]+=*", RegexOptions.IgnoreCase)]
    public static partial Regex BearerTokenRegex();
}
