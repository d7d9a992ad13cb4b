/*
 * Validates a custom-scheme activation URI and turns it into either an accepted request or a
 * rejection reason. Parse checks the length and the scheme, host and path in order, then reads the
 * query into a case-insensitive dictionary that marks repeated keys. Exactly two query shapes
 * pass: a lone scenario key, or exactly the ten handoff keys. Either way the scenario key must be
 * display safe and known to the injected catalog. Handoffs also check the request GUID, nonce,
 * scope, display text and four HTTPS URLs whose paths are tied to that request id.
 */
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed class ProtocolActivationParser : IProtocolActivationParser
{
    /// <summary>
    /// Checked against the raw string before any Uri parsing, so oversized input never reaches
    /// Uri.TryCreate.
    /// </summary>
    private const int MaximumActivationUriLength = 2048;
    private const string ExpectedScheme = "galdevo-connect";
    private const string ExpectedHost = "preview";
    private const string ExpectedPath = "/request";
    private const string DorteRioHost = "connect-broker.example";
    /// <summary>
    /// Uses the same case-insensitive comparer as the parsed query, so a handoff must carry exactly
    /// these ten keys in any casing.
    /// </summary>
    private static readonly IReadOnlySet<string> RemoteHandoffKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "scenario",
        "request_id",
        "nonce",
        "origin",
        "summary",
        "scope",
        "callback_url",
        "events_url",
        "status_url",
        "manifest_url"
    };
    private readonly IAgentInboxScenarioCatalog scenarioCatalog;

    public ProtocolActivationParser(IAgentInboxScenarioCatalog scenarioCatalog)
    {
        this.scenarioCatalog = scenarioCatalog;
    }

    public ProtocolActivationParseResult Parse(string? activationUri)
    {
        if (string.IsNullOrWhiteSpace(activationUri))
        {
            return ProtocolActivationParseResult.Rejected("Activation URI was empty.");
        }

        if (activationUri.Length > MaximumActivationUriLength)
        {
            return ProtocolActivationParseResult.Rejected("Activation URI exceeded the preview length limit.");
        }

        if (!Uri.TryCreate(activationUri, UriKind.Absolute, out var uri))
        {
            return ProtocolActivationParseResult.Rejected("Activation URI was malformed.");
        }

        if (!string.Equals(uri.Scheme, ExpectedScheme, StringComparison.OrdinalIgnoreCase))
        {
            return ProtocolActivationParseResult.Rejected("Activation URI used an unsupported scheme.");
        }

        if (!string.Equals(uri.Host, ExpectedHost, StringComparison.OrdinalIgnoreCase))
        {
            return ProtocolActivationParseResult.Rejected("Activation URI used an unsupported host.");
        }

        if (!string.Equals(uri.AbsolutePath, ExpectedPath, StringComparison.OrdinalIgnoreCase))
        {
            return ProtocolActivationParseResult.Rejected("Activation URI used an unsupported path.");
        }

        var query = ParseQuery(uri.Query);
        // ParseQuery adds this marker whenever a key repeats, and only the first value is kept, so
        // any repeat rejects the whole URI.
        if (query.ContainsKey("__duplicate__"))
        {
            return ProtocolActivationParseResult.Rejected("Activation URI included duplicate query values.");
        }

        // The scenario-only shape, e.g. ?scenario=demo-1; any other key alongside it falls through
        // to the handoff check.
        if (query.Count == 1 && query.TryGetValue("scenario", out var scenarioOnly))
        {
            return ParseScenarioOnlyRequest(scenarioOnly);
        }

        // Any missing, extra or unrelated key fails this check, so partial handoffs are rejected.
        if (IsDorteRioHandoffQuery(query))
        {
            return ParseDorteRioHandoff(query);
        }

        return ProtocolActivationParseResult.Rejected(
            "Activation URI must include either only a scenario query value or the bounded DorteRio handoff values.");
    }

    private ProtocolActivationParseResult ParseScenarioOnlyRequest(string scenarioKey)
    {
        if (!IsSafeScenarioKey(scenarioKey))
        {
            return ProtocolActivationParseResult.Rejected("Activation URI scenario value was not display safe.");
        }

        if (!scenarioCatalog.TryGetScenario(scenarioKey, out _))
        {
            return ProtocolActivationParseResult.Rejected("Activation URI scenario value was not allowlisted.");
        }

        // OriginalUri is rebuilt from the constants and the validated key rather than echoing the
        // input, so casing or extra encoding in the input is not carried forward.
        return ProtocolActivationParseResult.Accepted(new ProtocolActivationRequest
        {
            OriginalUri = $"{ExpectedScheme}://{ExpectedHost}{ExpectedPath}?scenario={scenarioKey}",
            Scheme = ExpectedScheme,
            Host = ExpectedHost,
            Path = ExpectedPath,
            ScenarioKey = scenarioKey,
            Source = "protocol"
        });
    }

    private ProtocolActivationParseResult ParseDorteRioHandoff(IReadOnlyDictionary<string, string> query)
    {
        // The indexers in this method cannot throw, because IsDorteRioHandoffQuery already required
        // every handoff key to be present.
        var scenarioKey = query["scenario"];
        if (!IsSafeScenarioKey(scenarioKey))
        {
            return ProtocolActivationParseResult.Rejected("Activation URI scenario value was not display safe.");
        }

        if (!scenarioCatalog.TryGetScenario(scenarioKey, out _))
        {
            return ProtocolActivationParseResult.Rejected("Activation URI scenario value was not allowlisted.");
        }

        var requestId = query["request_id"];
        // The raw requestId string, not a normalized GUID, is reused in the URL path checks and
        // stored in the handoff, so both must spell it the same way.
        if (!Guid.TryParse(requestId, out _))
        {
            return ProtocolActivationParseResult.Rejected("DorteRio handoff request identifier was malformed.");
        }

        if (!IsUrlSafeToken(query["nonce"]))
        {
            return ProtocolActivationParseResult.Rejected("DorteRio handoff nonce was malformed.");
        }

        if (!IsSupportedDorteRioScope(query["scope"]))
        {
            return ProtocolActivationParseResult.Rejected("DorteRio handoff scope was not supported.");
        }

        // Origin allows up to 80 characters and summary up to 240; both must be non-blank and free
        // of control characters.
        if (!IsDisplaySafeText(query["origin"], 80) || !IsDisplaySafeText(query["summary"], 240))
        {
            return ProtocolActivationParseResult.Rejected("DorteRio handoff display text was not safe.");
        }

        // URL checks run last and receive requestId so that every session path names the same
        // request.
        if (!TryValidateDorteRioUrls(query, requestId, out var urlRejectionReason))
        {
            return ProtocolActivationParseResult.Rejected(urlRejectionReason);
        }

        return ProtocolActivationParseResult.Accepted(new ProtocolActivationRequest
        {
            OriginalUri = $"{ExpectedScheme}://{ExpectedHost}{ExpectedPath}?scenario={scenarioKey}&request_id={requestId}&nonce=redacted",
            Scheme = ExpectedScheme,
            Host = ExpectedHost,
            Path = ExpectedPath,
            ScenarioKey = scenarioKey,
            Source = "dorterio",
            DorteRioHandoff = new DorteRioHandoff
            {
                RequestId = requestId,
                Nonce = query["nonce"],
                Origin = query["origin"],
                Summary = query["summary"],
                Scope = query["scope"],
                CallbackUrl = query["callback_url"],
                EventsUrl = query["events_url"],
                StatusUrl = query["status_url"],
                ManifestUrl = query["manifest_url"]
            }
        });
    }

    /// <summary>
    /// Strips a leading '?', splits on '&amp;' while trimming and dropping empty parts, splits each
    /// pair at the first '=' only (so values may contain '='), and turns '+' into a space before
    /// percent-decoding. For example, "a=1&amp;A=2" marks a duplicate because keys ignore case.
    /// </summary>
    private static IReadOnlyDictionary<string, string> ParseQuery(string query)
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrWhiteSpace(query))
        {
            return values;
        }

        var trimmedQuery = query.StartsWith("?", StringComparison.Ordinal) ? query[1..] : query;
        foreach (var pair in trimmedQuery.Split('&', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var keyValue = pair.Split('=', 2, StringSplitOptions.None);
            if (keyValue.Length != 2)
            {
                // A pair with no '=' is stored undecoded under its whole text with an empty value,
                // so a bare "scenario" later fails IsSafeScenarioKey.
                values[pair] = string.Empty;
                continue;
            }

            var key = Uri.UnescapeDataString(keyValue[0].Replace("+", " ", StringComparison.Ordinal));
            var value = Uri.UnescapeDataString(keyValue[1].Replace("+", " ", StringComparison.Ordinal));
            if (values.ContainsKey(key))
            {
                values["__duplicate__"] = "true";
            }
            else
            {
                values[key] = value;
            }
        }

        return values;
    }

    private static bool IsDorteRioHandoffQuery(IReadOnlyDictionary<string, string> query)
    {
        // The dictionary holds no repeated keys, so an equal count plus every key being in the set
        // means the key set matches exactly.
        if (query.Count != RemoteHandoffKeys.Count)
        {
            return false;
        }

        return query.Keys.All(RemoteHandoffKeys.Contains);
    }

    private static bool IsSafeScenarioKey(string? scenarioKey)
    {
        // Allows 1 to 96 characters of ASCII letters, digits and '-'; non-ASCII letters fail
        // char.IsAsciiLetterOrDigit.
        if (string.IsNullOrWhiteSpace(scenarioKey) || scenarioKey.Length > 96)
        {
            return false;
        }

        return scenarioKey.All(character => char.IsAsciiLetterOrDigit(character) || character == '-');
    }

    private static bool IsUrlSafeToken(string? value)
    {
        // The nonce must be 16 to 128 characters long, with '_' allowed in addition to the
        // scenario-key characters.
        if (string.IsNullOrWhiteSpace(value) || value.Length is < 16 or > 128)
        {
            return false;
        }

        return value.All(character => char.IsAsciiLetterOrDigit(character) || character is '-' or '_');
    }

    private static bool IsDisplaySafeText(string? value, int maximumLength)
    {
        if (string.IsNullOrWhiteSpace(value) || value.Length > maximumLength)
        {
            return false;
        }

        // Whitespace-only text was already rejected above; this also rejects embedded newlines and
        // tabs.
        return value.All(character => !char.IsControl(character));
    }

    private static bool IsSupportedDorteRioScope(string? scope)
    {
        // A case-insensitive match against three fixed scopes; a null scope matches none of them.
        return string.Equals(scope, "plugin-gated-remote-control", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(scope, "remote-control", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(scope, "review-only", StringComparison.OrdinalIgnoreCase);
    }

    private static bool TryValidateDorteRioUrls(
        IReadOnlyDictionary<string, string> query,
        string requestId,
        out string rejectionReason)
    {
        rejectionReason = string.Empty;
        // All four URLs must be absolute HTTPS on the one broker host; the first failure
        // short-circuits the rest.
        if (!TryCreateDorteRioUri(query["callback_url"], out var callbackUri) ||
            !TryCreateDorteRioUri(query["events_url"], out var eventsUri) ||
            !TryCreateDorteRioUri(query["status_url"], out var statusUri) ||
            !TryCreateDorteRioUri(query["manifest_url"], out var manifestUri))
        {
            rejectionReason = "DorteRio handoff URL was not an allowed HTTPS DorteRio URL.";
            return false;
        }

        // For request id X, the callback must be /api/connect/sessions/X/claim, events
        // /api/connect/sessions/X/events, status /connect/X, and the manifest a fixed path. These
        // compare case-sensitively, unlike the host.
        var requestPath = $"/api/connect/sessions/{requestId}";
        if (!string.Equals(callbackUri.AbsolutePath, $"{requestPath}/claim", StringComparison.Ordinal) ||
            !string.Equals(eventsUri.AbsolutePath, $"{requestPath}/events", StringComparison.Ordinal) ||
            !string.Equals(statusUri.AbsolutePath, $"/connect/{requestId}", StringComparison.Ordinal) ||
            !string.Equals(manifestUri.AbsolutePath, "/.well-known/dorterio-connect.json", StringComparison.Ordinal))
        {
            rejectionReason = "DorteRio handoff URL path did not match the claimed session.";
            return false;
        }

        if (HasQueryOrFragment(callbackUri) || HasQueryOrFragment(eventsUri) ||
            HasQueryOrFragment(statusUri) || HasQueryOrFragment(manifestUri))
        {
            rejectionReason = "DorteRio handoff URLs must not include nested query or fragment values.";
            return false;
        }

        return true;
    }

    private static bool TryCreateDorteRioUri(string value, out Uri uri)
    {
        // On failure, uri is null and false is returned, so callers only read it after success.
        if (!Uri.TryCreate(value, UriKind.Absolute, out uri!))
        {
            return false;
        }

        // For https the default port is 443, so an explicit :443 passes and any other port fails.
        return string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) &&
               string.Equals(uri.Host, DorteRioHost, StringComparison.OrdinalIgnoreCase) &&
               (uri.IsDefaultPort || uri.Port == 443);
    }

    private static bool HasQueryOrFragment(Uri uri)
    {
        // Uri.Query includes its leading '?', so it is empty only when no query is present.
        return !string.IsNullOrEmpty(uri.Query) || !string.IsNullOrEmpty(uri.Fragment);
    }
}
