/*
 * Builds, screens and sends requests to a remote memory service, then checks that each reply
 * confirms the write or search was accepted and redacted. Each public method calls ValidateAuth
 * first, normalizes fields with CleanText, CleanOptionalToken and the other Clean helpers, and
 * rejects marker-bearing text with AssertPublicSafe. The POST methods then go through
 * SendJsonAsync, and SearchAsync builds its own GET. Replies are read by ReadJsonAsync and then
 * checked field by field, throwing InvalidOperationException on any unconfirmed flag. Apart from
 * the injected HttpClient, the class holds no per-instance state, and its static client and
 * boundary are shared by all instances.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed class MemoryEndpointsConnectorClient : IMemoryEndpointsConnectorClient
{
    /// <summary>
    /// ValidateBaseUrl compares the host to this value case-insensitively, so any other host,
    /// subdomains included, is rejected.
    /// </summary>
    private const string AllowedHost = "memoryendpoints.com";
    private const string MemorySubmitPath = "/api/matm/memory-events/submit";
    private const string SearchPath = "/api/matm/search";
    private const string AgentMessagesPath = "/api/matm/agent-messages";
    private const string MeetingMessagesPath = "/api/matm/meeting-messages";
    /// <summary>
    /// The parameterless constructor hands every instance this one client, so they share its
    /// connection pool; nothing here disposes it.
    /// </summary>
    private static readonly HttpClient SharedHttpClient = new();
    /// <summary>
    /// GetBoundary returns this same instance to every caller.
    /// </summary>
    private static readonly MemoryEndpointsConnectorBoundary Boundary = new();
    /// <summary>
    /// AssertPublicSafe lowercases the value before an ordinal Contains, so entries must be
    /// lowercase to ever match; "bearer " alone already covers the "authorization: bearer " line.
    /// </summary>
    private static readonly string[] ForbiddenPublicSafeMarkers =
    [
        "authorization: bearer ",
        "bearer ",
        "workspacekey",
        "workspace key:",
        "private key",
        "begin private key",
        "hidden prompt",
        "system prompt secret",
        "model weights",
        "proprietary training data",
        "raw credential",
        "raw prompt payload",
        "ftp password",
        "database password"
    ];

    private readonly HttpClient httpClient;

    public MemoryEndpointsConnectorClient()
        : this(SharedHttpClient)
    {
    }

    public MemoryEndpointsConnectorClient(HttpClient httpClient)
    {
        // A caller-supplied client is used as given and is never disposed by this class.
        this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
    }

    public MemoryEndpointsConnectorBoundary GetBoundary()
    {
        return Boundary;
    }

    public async Task<MemoryEndpointsPostConfirmationEnvelope> SubmitMemoryEventAsync(
        MemoryEndpointsConnectorAuth auth,
        MemoryEndpointsMemoryEventSubmitRequest request,
        CancellationToken cancellationToken = default)
    {
        // Auth is validated before the request null check, so a bad auth throws ArgumentException
        // even when request is null.
        var baseUri = ValidateAuth(auth);
        ArgumentNullException.ThrowIfNull(request);
        // A blank or missing summary becomes an empty string, which AssertPublicSafe skips and
        // which is sent as-is.
        var summary = CleanText(request.Summary, string.Empty, 4000);
        // Screening runs on the cleaned text, so it sees the trimmed, control-free value cut to
        // 4000 characters, which is exactly what is sent.
        AssertPublicSafe(summary, nameof(request.Summary));
        var title = CleanText(request.Title, "GaldeVo Connect memory update", 240);
        var subject = CleanText(request.Subject, string.Empty, 240);
        var source = CleanText(request.Source, "galdevo-connect", 240);
        var sourceRef = CleanText(request.SourceRef, string.Empty, 320);
        AssertPublicSafe(title, nameof(request.Title));
        AssertPublicSafe(subject, nameof(request.Subject));
        AssertPublicSafe(source, nameof(request.Source));
        AssertPublicSafe(sourceRef, nameof(request.SourceRef));
        // Confidence is clamped into 0..1, so 1.4 becomes 1 and -0.2 becomes 0, while null stays
        // null and is sent as null.
        var payload = new MemoryEndpointsMemoryEventSubmitPayload
        {
            WorkspaceId = auth.WorkspaceId.Trim(),
            ActorAgentId = CleanAgentId(auth.AgentId),
            Scope = CleanScope(request.Scope),
            ScopeId = CleanText(request.ScopeId, string.Empty, 160),
            Title = title,
            MemoryType = CleanMemoryType(request.MemoryType),
            Subject = subject,
            Summary = summary,
            Tags = CleanTags(request.Tags),
            Confidence = request.Confidence is null
                ? null
                : Math.Clamp(request.Confidence.Value, 0, 1),
            Source = source,
            SourceRef = sourceRef
        };
        // Tags are screened after CleanTags has kept only ASCII letters, digits, '-', '_' and '.',
        // so only markers without spaces or colons, such as "workspacekey", can still match here.
        foreach (var tag in payload.Tags)
        {
            AssertPublicSafe(tag, nameof(request.Tags));
        }

        using var response = await SendJsonAsync(
                BuildApiUri(baseUri, MemorySubmitPath),
                payload,
                auth.WorkspaceKey,
                GaldeVoJsonContext.Default.MemoryEndpointsMemoryEventSubmitPayload,
                cancellationToken)
            .ConfigureAwait(false);
        var envelope = await ReadJsonAsync(
                response,
                GaldeVoJsonContext.Default.MemoryEndpointsPostConfirmationEnvelope,
                cancellationToken)
            .ConfigureAwait(false);
        // Submit does not require the top-level Persisted flag; the check below accepts either
        // EffectivePersisted or a non-blank MessageId instead.
        ValidateBaseConfirmation(envelope, "MemoryEndpoints memory submit response was not accepted.", requireTopLevelPersisted: false);
        // For example, EffectivePersisted false with MessageId "m1" passes, but false with a blank
        // MessageId throws.
        if (!envelope.EffectivePersisted && string.IsNullOrWhiteSpace(envelope.MessageId))
        {
            throw new InvalidOperationException("MemoryEndpoints memory submit response did not include a persisted event or message identifier.");
        }

        return envelope;
    }

    public async Task<MemoryEndpointsSearchEnvelope> SearchAsync(
        MemoryEndpointsConnectorAuth auth,
        MemoryEndpointsSearchRequest request,
        CancellationToken cancellationToken = default)
    {
        var baseUri = ValidateAuth(auth);
        ArgumentNullException.ThrowIfNull(request);
        // Unlike the POST methods, search screens the raw Query and Tag before cleaning, so
        // markers are matched against the text as the caller gave it.
        AssertPublicSafe(request.Query, nameof(request.Query));
        AssertPublicSafe(request.Tag, nameof(request.Tag));
        // workspace_id is always the first parameter; AddQueryValue appends the others only when
        // they are non-blank after cleaning.
        var query = new List<KeyValuePair<string, string>>
        {
            new("workspace_id", auth.WorkspaceId.Trim())
        };
        AddQueryValue(query, "q", CleanText(request.Query, string.Empty, 500));
        // Scope and memory type are only tokenized here, not mapped to the fixed lists used by
        // CleanScope and CleanMemoryType, so an unknown value is sent through.
        AddQueryValue(query, "scope", CleanOptionalToken(request.Scope, 40));
        AddQueryValue(query, "scope_id", CleanText(request.ScopeId, string.Empty, 160));
        AddQueryValue(query, "memory_type", CleanOptionalToken(request.MemoryType, 40));
        AddQueryValue(query, "tag", CleanOptionalToken(request.Tag, 80));
        AddQueryValue(query, "actor_agent_id", CleanText(request.ActorAgentId, string.Empty, 160));
        AddQueryValue(query, "review_status", CleanOptionalToken(request.ReviewStatus, 40));
        AddQueryValue(query, "promotion_state", CleanOptionalToken(request.PromotionState, 40));
        // This GET is built directly rather than through SendJsonAsync, so it carries no body and
        // no Idempotency-Key header.
        using var requestMessage = new HttpRequestMessage(HttpMethod.Get, BuildApiUri(baseUri, SearchPath, query));
        requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", auth.WorkspaceKey);
        using var response = await httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false);
        var envelope = await ReadJsonAsync(
                response,
                GaldeVoJsonContext.Default.MemoryEndpointsSearchEnvelope,
                cancellationToken)
            .ConfigureAwait(false);
        // ValuesRedacted fails the check only when it is explicitly false.
        if (!envelope.HasAcceptedSearchShape ||
            envelope.RawCredentialExposed ||
            envelope.RawPayloadExposed ||
            envelope.ValuesRedacted == false)
        {
            throw new InvalidOperationException("MemoryEndpoints search response was not accepted.");
        }

        return envelope;
    }

    public async Task<MemoryEndpointsPostConfirmationEnvelope> SendAgentMessageAsync(
        MemoryEndpointsConnectorAuth auth,
        MemoryEndpointsAgentMessageRequest request,
        CancellationToken cancellationToken = default)
    {
        var baseUri = ValidateAuth(auth);
        ArgumentNullException.ThrowIfNull(request);
        // The target is cleaned once and reused, so the routing check below compares the reply
        // against exactly what was sent; an invalid target throws before any network call.
        var targetAgentId = CleanAgentId(request.TargetAgentId);
        var safeSummary = CleanText(request.SafeSummary, string.Empty, 1000);
        AssertPublicSafe(safeSummary, nameof(request.SafeSummary));
        var payload = new MemoryEndpointsAgentMessagePayload
        {
            WorkspaceId = auth.WorkspaceId.Trim(),
            SenderAgentId = CleanAgentId(auth.AgentId),
            TargetAgentId = targetAgentId,
            SafeSummary = safeSummary,
            ResponseRequired = request.ResponseRequired,
            Tags = CleanTags(request.Tags)
        };
        foreach (var tag in payload.Tags)
        {
            AssertPublicSafe(tag, nameof(request.Tags));
        }

        using var response = await SendJsonAsync(
                BuildApiUri(baseUri, AgentMessagesPath),
                payload,
                auth.WorkspaceKey,
                GaldeVoJsonContext.Default.MemoryEndpointsAgentMessagePayload,
                cancellationToken)
            .ConfigureAwait(false);
        var envelope = await ReadJsonAsync(
                response,
                GaldeVoJsonContext.Default.MemoryEndpointsPostConfirmationEnvelope,
                cancellationToken)
            .ConfigureAwait(false);
        ValidateBaseConfirmation(envelope, "MemoryEndpoints agent message response was not accepted.", requireTopLevelPersisted: true);
        // The reply must echo the same target id, ignoring case, and carry message, notification
        // and inbox identifiers; otherwise the message is treated as undelivered.
        if (!envelope.VisibleToTarget ||
            string.IsNullOrWhiteSpace(envelope.MessageId) ||
            string.IsNullOrWhiteSpace(envelope.NotificationId) ||
            string.IsNullOrWhiteSpace(envelope.InboxQueryUrl) ||
            !string.Equals(envelope.CanonicalTargetAgentId, targetAgentId, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("MemoryEndpoints agent message response did not confirm target visibility and receipt routing.");
        }

        return envelope;
    }

    public async Task<MemoryEndpointsPostConfirmationEnvelope> PostMeetingMessageAsync(
        MemoryEndpointsConnectorAuth auth,
        MemoryEndpointsMeetingMessageRequest request,
        CancellationToken cancellationToken = default)
    {
        var baseUri = ValidateAuth(auth);
        ArgumentNullException.ThrowIfNull(request);
        // The room id is cleaned before the required check, so an id made only of whitespace or
        // control characters becomes empty and is rejected.
        var roomId = CleanText(request.RoomId, string.Empty, 160);
        if (string.IsNullOrWhiteSpace(roomId))
        {
            throw new ArgumentException("MemoryEndpoints meeting room identifier is required.", nameof(request));
        }

        var safeSummary = CleanText(request.SafeSummary, string.Empty, 2000);
        AssertPublicSafe(roomId, nameof(request.RoomId));
        AssertPublicSafe(safeSummary, nameof(request.SafeSummary));
        var payload = new MemoryEndpointsMeetingMessagePayload
        {
            WorkspaceId = auth.WorkspaceId.Trim(),
            RoomId = roomId,
            SenderAgentId = CleanAgentId(auth.AgentId),
            SafeSummary = safeSummary,
            ResponseRequired = request.ResponseRequired,
            Tags = CleanTags(request.Tags)
        };
        foreach (var tag in payload.Tags)
        {
            AssertPublicSafe(tag, nameof(request.Tags));
        }

        using var response = await SendJsonAsync(
                BuildApiUri(baseUri, MeetingMessagesPath),
                payload,
                auth.WorkspaceKey,
                GaldeVoJsonContext.Default.MemoryEndpointsMeetingMessagePayload,
                cancellationToken)
            .ConfigureAwait(false);
        var envelope = await ReadJsonAsync(
                response,
                GaldeVoJsonContext.Default.MemoryEndpointsPostConfirmationEnvelope,
                cancellationToken)
            .ConfigureAwait(false);
        ValidateBaseConfirmation(envelope, "MemoryEndpoints meeting message response was not accepted.", requireTopLevelPersisted: true);
        // Meeting posts require sender visibility, a transcript URL and the same room id echoed
        // back, ignoring case.
        if (!envelope.VisibleToSender ||
            string.IsNullOrWhiteSpace(envelope.MessageId) ||
            string.IsNullOrWhiteSpace(envelope.TranscriptQueryUrl) ||
            !string.Equals(envelope.CanonicalRoomId, roomId, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("MemoryEndpoints meeting message response did not confirm transcript visibility and routing.");
        }

        return envelope;
    }

    /// <summary>
    /// Checks run in order: base URL, workspace id, agent id, then key, and the first failure
    /// throws ArgumentException. The parsed base URI is returned for building request URIs.
    /// </summary>
    private static Uri ValidateAuth(MemoryEndpointsConnectorAuth auth)
    {
        ArgumentNullException.ThrowIfNull(auth);

        var baseUri = ValidateBaseUrl(auth.BaseUrl);
        // The 160-character limit applies to the untrimmed id; callers trim it only when building
        // payloads and queries.
        if (string.IsNullOrWhiteSpace(auth.WorkspaceId) || auth.WorkspaceId.Length > 160)
        {
            throw new ArgumentException("MemoryEndpoints workspace identifier is required.", nameof(auth));
        }

        // The cleaned value is discarded; the call only validates here, and each public method
        // cleans the agent id again where it needs it.
        _ = CleanAgentId(auth.AgentId);
        if (!IsHeaderSafeSecret(auth.WorkspaceKey))
        {
            throw new ArgumentException("MemoryEndpoints workspace key must be loaded from secure local secret storage and be safe for an Authorization header.", nameof(auth));
        }

        return baseUri;
    }

    private static Uri ValidateBaseUrl(string value)
    {
        if (!Uri.TryCreate(value, UriKind.Absolute, out var uri))
        {
            throw new ArgumentException("MemoryEndpoints base URL must be absolute.", nameof(value));
        }

        // && binds tighter than ||, so each "!x && y" pair forms a single condition. An explicit
        // ":443" still counts as the default HTTPS port.
        if (!string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(uri.Host, AllowedHost, StringComparison.OrdinalIgnoreCase) ||
            !uri.IsDefaultPort && uri.Port != 443 ||
            !string.IsNullOrWhiteSpace(uri.AbsolutePath) && !string.Equals(uri.AbsolutePath, "/", StringComparison.Ordinal) ||
            !string.IsNullOrEmpty(uri.Query) ||
            !string.IsNullOrEmpty(uri.Fragment))
        {
            throw new ArgumentException("MemoryEndpoints base URL must use HTTPS memoryendpoints.com without path, query, fragment, or non-default port values.", nameof(value));
        }

        return uri;
    }

    /// <summary>
    /// The serialized content and the request are disposed when this method returns; the response
    /// is handed to the caller, who must dispose it.
    /// </summary>
    private async Task<HttpResponseMessage> SendJsonAsync<T>(
        Uri requestUri,
        T payload,
        string bearerToken,
        System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> jsonTypeInfo,
        CancellationToken cancellationToken)
    {
        using var content = new StringContent(
            JsonSerializer.Serialize(payload, jsonTypeInfo),
            Encoding.UTF8,
            "application/json");
        using var request = new HttpRequestMessage(HttpMethod.Post, requestUri)
        {
            Content = content
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
        // Each call generates a fresh key of 32 hex digits without hyphens, so two calls with the
        // same payload never share a key.
        request.Headers.Add("Idempotency-Key", Guid.NewGuid().ToString("N"));
        return await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
    }

    private static async Task<T> ReadJsonAsync<T>(
        HttpResponseMessage response,
        System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> jsonTypeInfo,
        CancellationToken cancellationToken)
    {
        // A non-success status throws HttpRequestException before the body is read, so error
        // bodies are never deserialized.
        response.EnsureSuccessStatusCode();
        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        // A body of JSON null deserializes to null and is turned into an
        // InvalidOperationException.
        return await JsonSerializer.DeserializeAsync(stream, jsonTypeInfo, cancellationToken).ConfigureAwait(false)
               ?? throw new InvalidOperationException("MemoryEndpoints response JSON was empty.");
    }

    /// <summary>
    /// The given path replaces any base path, and query and fragment are cleared, so only the
    /// scheme, host and port come from baseUri.
    /// </summary>
    private static Uri BuildApiUri(Uri baseUri, string path)
    {
        var builder = new UriBuilder(baseUri)
        {
            Path = path,
            Query = string.Empty,
            Fragment = string.Empty
        };
        return builder.Uri;
    }

    private static Uri BuildApiUri(Uri baseUri, string path, IReadOnlyList<KeyValuePair<string, string>> query)
    {
        var builder = new UriBuilder(BuildApiUri(baseUri, path));
        // Each key and value is percent-encoded, so ("q", "a b") becomes "q=a%20b"; the pairs are
        // joined with '&' in list order.
        builder.Query = string.Join(
            "&",
            query.Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value)));
        return builder.Uri;
    }

    /// <summary>
    /// Holds the checks shared by all three POST replies. A null Submission passes, because only an
    /// explicit true RawPayloadExposed on it fails.
    /// </summary>
    private static void ValidateBaseConfirmation(
        MemoryEndpointsPostConfirmationEnvelope envelope,
        string failureMessage,
        bool requireTopLevelPersisted)
    {
        ArgumentNullException.ThrowIfNull(envelope);

        if (!envelope.Ok ||
            requireTopLevelPersisted && !envelope.Persisted ||
            envelope.SafeNoOp ||
            envelope.RawCredentialExposed ||
            envelope.RawPayloadExposed ||
            envelope.Submission?.RawPayloadExposed == true ||
            envelope.ValuesRedacted == false)
        {
            throw new InvalidOperationException(failureMessage);
        }
    }

    /// <summary>
    /// Blank values are skipped so that empty filters never reach the query string.
    /// </summary>
    private static void AddQueryValue(
        List<KeyValuePair<string, string>> filters,
        string key,
        string value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            filters.Add(new KeyValuePair<string, string>(key, value));
        }
    }

    /// <summary>
    /// For example, " Project " becomes "project" and is kept, while "team" or null falls back to
    /// "project".
    /// </summary>
    private static string CleanScope(string value)
    {
        var scope = CleanOptionalToken(value, 40);
        return scope is "company" or "workspace" or "project" or "goal" or "task" ? scope : "project";
    }

    private static string CleanMemoryType(string value)
    {
        var memoryType = CleanOptionalToken(value, 40);
        return memoryType is "fact" or "risk" or "note" or "decision" or "evidence" or "status" or "procedure" or "handoff"
            ? memoryType
            : "status";
    }

    /// <summary>
    /// The value is trimmed, stripped of control characters and cut to 160 characters, then
    /// rejected if empty or if it contains whitespace or any of # / : ? \, so "agent 1" and
    /// "team/agent" both throw.
    /// </summary>
    private static string CleanAgentId(string value)
    {
        var cleanAgentId = CleanText(value, string.Empty, 160);
        if (string.IsNullOrWhiteSpace(cleanAgentId) ||
            cleanAgentId.Any(character => char.IsControl(character) || char.IsWhiteSpace(character) ||
                                           character is '#' or '/' or ':' or '?' or '\\'))
        {
            throw new ArgumentException("MemoryEndpoints agent identifiers must be non-empty URL-safe tokens.", nameof(value));
        }

        return cleanAgentId;
    }

    /// <summary>
    /// Tags are tokenized, blanks are dropped, duplicates are removed ignoring case, and the first
    /// 16 are kept. For example, ["Ops", "ops!", " ", "x y"] yields ["ops", "xy"].
    /// </summary>
    private static IReadOnlyList<string> CleanTags(IReadOnlyList<string>? tags)
    {
        return (tags ?? Array.Empty<string>())
            .Select(tag => CleanOptionalToken(tag, 80))
            .Where(tag => !string.IsNullOrWhiteSpace(tag))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(16)
            .ToArray();
    }

    /// <summary>
    /// The value is trimmed and lowercased, and everything except ASCII letters, digits, '-', '_'
    /// and '.' is dropped before truncating, so the limit counts kept characters: "  Risk Log#1 "
    /// becomes "risklog1". Null gives an empty string.
    /// </summary>
    private static string CleanOptionalToken(string? value, int maximumLength)
    {
        return new string((value ?? string.Empty)
            .Trim()
            .ToLowerInvariant()
            .Where(character => char.IsAsciiLetterOrDigit(character) || character is '-' or '_' or '.')
            .Take(maximumLength)
            .ToArray());
    }

    /// <summary>
    /// Control characters such as newlines and tabs are removed anywhere in the text, not only at
    /// the ends. The limit counts UTF-16 characters, and a result that is blank after cleaning is
    /// replaced by the fallback.
    /// </summary>
    private static string CleanText(string? value, string fallback, int maximumLength)
    {
        var text = new string((value ?? string.Empty)
            .Trim()
            .Where(character => !char.IsControl(character))
            .Take(maximumLength)
            .ToArray());
        return string.IsNullOrWhiteSpace(text) ? fallback : text;
    }

    /// <summary>
    /// Blank values pass. Otherwise any lowercase substring hit throws ArgumentException, so
    /// "Bearer abc" matches the "bearer " marker.
    /// </summary>
    private static void AssertPublicSafe(string? value, string fieldName)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        var normalized = value.ToLowerInvariant();
        if (ForbiddenPublicSafeMarkers.Any(marker => normalized.Contains(marker, StringComparison.Ordinal)))
        {
            throw new ArgumentException($"MemoryEndpoints field '{fieldName}' appears to contain private or non-public-safe material.", fieldName);
        }
    }

    /// <summary>
    /// A key is accepted only if it is 8 to 1024 characters long and has no whitespace or control
    /// characters, so "abc" fails on length and "key with space" fails on whitespace.
    /// </summary>
    private static bool IsHeaderSafeSecret(string? value)
    {
        if (string.IsNullOrWhiteSpace(value) || value.Length is < 8 or > 1024)
        {
            return false;
        }

        return value.All(character => !char.IsControl(character) && !char.IsWhiteSpace(character));
    }
}
