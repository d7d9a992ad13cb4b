using System.Text.RegularExpressions;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Redaction;

namespace GaldeVo.Connect.Infrastructure.Security;

/// <summary>
/// Applies every category of the default redaction policy: private key blocks, bearer tokens,
/// access and refresh tokens, API keys, secrets and passwords (in key=value, key: value and JSON
/// form), then the connection-string and environment-assignment rules of SecretRedactor.
/// </summary>
public sealed partial class DefaultRedactionService : IRedactionService
{
    private const string Replacement = "<redacted>";

    public string Redact(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input ?? string.Empty;
        }

        var value = PrivateKeyBlockRegex().Replace(input, Replacement);
        value = SecretRedactor.BearerTokenRegex().Replace(value, "Bearer " + Replacement);
        value = SecretAssignmentRegex().Replace(value, match => match.Groups["key"].Value + match.Groups["separator"].Value + Replacement);
        return SecretRedactor.Redact(value);
    }

    /// <summary>
    /// Keys are kept as they are; only values are redacted.
    /// </summary>
    public IReadOnlyDictionary<string, string> RedactDictionary(IReadOnlyDictionary<string, string> values)
    {
        ArgumentNullException.ThrowIfNull(values);
        return values.ToDictionary(pair => pair.Key, pair => Redact(pair.Value), StringComparer.Ordinal);
    }

    [GeneratedRegex(@"-----BEGIN [A-Z ]*PRIVATE KEY-----[\s\S]*?(-----END [A-Z ]*PRIVATE KEY-----|$)")]
    private static partial Regex PrivateKeyBlockRegex();

    [GeneratedRegex(@"\b(?<key>api[_-]?key|access[_-]?token|refresh[_-]?token|client[_-]?secret|secret|token|password|passwd|pwd)(?<separator>""?\s*[:=]\s*""?)(?!<redacted>)[^\s"",;]+", RegexOptions.IgnoreCase)]
    private static partial Regex SecretAssignmentRegex();
}
