/*
 * Talks JSON over HTTPS to one broker host. It claims a handed-off session, runs a two-step device
 * authorization, and then uses the claimed session's URLs and bearer token to post events,
 * activity, check-ins and instruction acknowledgements and to fetch work items. Outgoing JSON goes
 * through SendJsonAsync and every response through ReadJsonAsync, which throws on a non-success
 * status or a null result. Before anything is sent, caller text is trimmed, stripped and truncated
 * with fallbacks. Every URL from a handoff, session or response must be HTTPS on AllowedHost.
 */
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Each instance keeps the HttpClient it was built with. The static client, the boundary and the
/// constants are shared by all instances.
/// </summary>
public sealed class DorteRioConnectClient : IDorteRioConnectClient
{
    /// <summary>
    /// Every instance made with the parameterless constructor sends through this one client and its
    /// connection pool.
    /// </summary>
    private static readonly HttpClient SharedHttpClient = new();
    /// <summary>
    /// GetBoundary returns this same instance on every call, for every client.
    /// </summary>
    private static readonly DorteRioConnectBoundary Boundary = new();
    /// <summary>
    /// This is the only host that ValidateDorteRioUri and ValidateDorteRioWebsiteUri accept.
    /// BuildDorteRioApiUri also uses it as the target for the device-authorization calls.
    /// </summary>
    private const string AllowedHost = "connect-broker.example";
    private const string DeviceAuthorizationsPath = "/api/account/device-authorizations";
    private const string DeviceAuthorizationTokenPath = "/api/account/device-authorizations/token";
    /// <summary>
    /// Both verification URIs in a device-authorization response must have exactly this path.
    /// </summary>
    private const string DeviceAuthorizationWebsitePath = "/account/device";
    private readonly HttpClient httpClient;

    public DorteRioConnectClient()
        : this(SharedHttpClient)
    {
    }

    /// <summary>
    /// A null client is rejected here. The class never disposes the client it is given.
    /// </summary>
    public DorteRioConnectClient(HttpClient httpClient)
    {
        this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
    }

    public DorteRioConnectBoundary GetBoundary()
    {
        return Boundary;
    }

    /// <summary>
    /// Validates the handoff first, then posts the nonce and cleaned labels to the handoff's
    /// callback URL with no Authorization header. The response must be Ok and carry a URL-safe
    /// bearer token. The returned session combines the handoff's request id, an API URL derived
    /// from the callback URL, an events URL and that token.
    /// </summary>
    public async Task<DorteRioConnectedSession> ClaimAsync(
        DorteRioHandoff handoff,
        string appVersion,
        string appInstanceLabel,
        DorteRioAdvertisedEndpoint? advertisedEndpoint = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(handoff);
        // Throws ArgumentException before any request is made if the handoff is malformed. The
        // returned callback URI has already passed the host and path checks.
        var callbackUri = ValidateHandoff(handoff);
        var request = new DorteRioClaimRequest
        {
            Nonce = handoff.Nonce,
            AppVersion = CleanText(appVersion, "unknown", 64),
            AppInstanceLabel = CleanText(appInstanceLabel, "GaldeVo Connect", 120),
            AdvertisedEndpoint = NormalizeAdvertisedEndpoint(advertisedEndpoint),
        };
        using var response = await SendJsonAsync(
            HttpMethod.Post,
            callbackUri,
            request,
            bearerToken: null,
            GaldeVoJsonContext.Default.DorteRioClaimRequest,
            cancellationToken).ConfigureAwait(false);
        var envelope = await ReadJsonAsync(
            response,
            GaldeVoJsonContext.Default.DorteRioClaimEnvelope,
            cancellationToken).ConfigureAwait(false);

        // The token must be 8 to 256 characters, all ASCII letters, digits, '-', '.' or '_'.
        // Otherwise nothing is returned and the claim fails.
        if (!envelope.Ok || !IsUrlSafeToken(envelope.AppBearerToken))
        {
            throw new InvalidOperationException("DorteRio claim response did not include an accepted app bearer token.");
        }

        // For a callback ending in "/api/connect/sessions/{id}/claim", this gives the same origin
        // with path "/api/connect/sessions/{id}".
        var sessionApiUrl = BuildSessionApiUrl(callbackUri, handoff.RequestId);
        // A non-blank events URL in the response takes precedence over the one in the handoff.
        var eventsUrl = string.IsNullOrWhiteSpace(envelope.EventsUrl) ? handoff.EventsUrl : envelope.EventsUrl;
        // ValidateHandoff already checked the handoff's URL, but it never saw the response's
        // value, so this check covers it before a session is built.
        ValidateDorteRioUri(eventsUrl, nameof(envelope.EventsUrl));
        return new DorteRioConnectedSession
        {
            SessionId = handoff.RequestId,
            SessionApiUrl = sessionApiUrl,
            EventsUrl = eventsUrl,
            AppBearerToken = envelope.AppBearerToken,
        };
    }

    /// <summary>
    /// Posts the cleaned client name to the fixed device-authorizations endpoint without a bearer
    /// token. The response is returned only after it passes the same checks that
    /// CompleteDeviceAuthorizationAsync applies again.
    /// </summary>
    public async Task<DorteRioDeviceAuthorizationEnvelope> StartDeviceAuthorizationAsync(
        string clientName,
        CancellationToken cancellationToken = default)
    {
        var request = new DorteRioDeviceAuthorizationRequest
        {
            ClientName = CleanText(clientName, "GaldeVo Connect", 160),
        };
        using var response = await SendJsonAsync(
            HttpMethod.Post,
            BuildDorteRioApiUri(DeviceAuthorizationsPath),
            request,
            bearerToken: null,
            GaldeVoJsonContext.Default.DorteRioDeviceAuthorizationRequest,
            cancellationToken).ConfigureAwait(false);
        var envelope = await ReadJsonAsync(
            response,
            GaldeVoJsonContext.Default.DorteRioDeviceAuthorizationEnvelope,
            cancellationToken).ConfigureAwait(false);

        // Throws InvalidOperationException if the response is not Ok, the device code is not
        // URL-safe or the user code is malformed. Throws ArgumentException if either verification
        // URI is rejected.
        ValidateDeviceAuthorization(envelope);
        return envelope;
    }

    /// <summary>
    /// Takes the envelope from StartDeviceAuthorizationAsync and exchanges its device code for a
    /// token status.
    /// </summary>
    public async Task<DorteRioDeviceAuthorizationTokenEnvelope> CompleteDeviceAuthorizationAsync(
        DorteRioDeviceAuthorizationEnvelope authorization,
        CancellationToken cancellationToken = default)
    {
        // An envelope from any source gets the same checks here before its device code is sent.
        ValidateDeviceAuthorization(authorization);
        var request = new DorteRioDeviceAuthorizationTokenRequest
        {
            DeviceCode = authorization.DeviceCode,
        };
        using var response = await SendJsonAsync(
            HttpMethod.Post,
            BuildDorteRioApiUri(DeviceAuthorizationTokenPath),
            request,
            bearerToken: null,
            GaldeVoJsonContext.Default.DorteRioDeviceAuthorizationTokenRequest,
            cancellationToken).ConfigureAwait(false);
        var envelope = await ReadJsonAsync(
            response,
            GaldeVoJsonContext.Default.DorteRioDeviceAuthorizationTokenEnvelope,
            cancellationToken).ConfigureAwait(false);

        // A "pending" status is returned normally, not thrown, so callers must read Status
        // themselves to tell waiting from success.
        ValidateDeviceAuthorizationToken(envelope);
        return envelope;
    }

    public async Task<DorteRioSessionEventEnvelope> AppendEventAsync(
        DorteRioConnectedSession session,
        DorteRioSessionEventCreate sessionEvent,
        CancellationToken cancellationToken = default)
    {
        var connectedSession = ValidateSession(session);
        ArgumentNullException.ThrowIfNull(sessionEvent);
        // The with expression builds a new record, so the caller's event is left unchanged.
        var normalizedEvent = sessionEvent with
        {
            EventType = CleanToken(sessionEvent.EventType, "updated", 80),
            Message = CleanText(sessionEvent.Message, "GaldeVo Connect updated the session.", 1000),
            Evidence = CleanEvidence(sessionEvent.Evidence),
        };
        using var response = await SendJsonAsync(
            HttpMethod.Post,
            new Uri(connectedSession.EventsUrl),
            normalizedEvent,
            connectedSession.AppBearerToken,
            GaldeVoJsonContext.Default.DorteRioSessionEventCreate,
            cancellationToken).ConfigureAwait(false);
        var envelope = await ReadJsonAsync(
            response,
            GaldeVoJsonContext.Default.DorteRioSessionEventEnvelope,
            cancellationToken).ConfigureAwait(false);

        if (!envelope.Ok)
        {
            throw new InvalidOperationException("DorteRio event response was not accepted.");
        }

        return envelope;
    }

    public async Task<DorteRioAgentActivity> PublishAgentActivityAsync(
        DorteRioConnectedSession session,
        DorteRioAgentActivitySnapshot activity,
        CancellationToken cancellationToken = default)
    {
        var connectedSession = ValidateSession(session);
        ArgumentNullException.ThrowIfNull(activity);
        // Each field is cleaned with its own fallback and length cap. Null text becomes the
        // fallback, and Detail may become an empty string.
        var normalizedActivity = activity with
        {
            AgentStatus = CleanToken(activity.AgentStatus, "running", 48),
            Headline = CleanText(activity.Headline, "GaldeVo Connect is working", 180),
            Detail = CleanText(activity.Detail, string.Empty, 1200),
            ActiveApp = CleanText(activity.ActiveApp, "GaldeVo Connect", 160),
            ProgressPercent = activity.ProgressPercent is { } progress ? Math.Clamp(progress, 0, 100) : null,
            RiskLevel = CleanToken(activity.RiskLevel, "none", 24),
            Evidence = CleanEvidence(activity.Evidence),
        };

        using var response = await SendJsonAsync(
            HttpMethod.Post,
            BuildSessionUri(connectedSession, "/agent-activity"),
            normalizedActivity,
            connectedSession.AppBearerToken,
            GaldeVoJsonContext.Default.DorteRioAgentActivitySnapshot,
            cancellationToken).ConfigureAwait(false);
        var envelope = await ReadJsonAsync(
            response,
            GaldeVoJsonContext.Default.DorteRioAgentActivityEnvelope,
            cancellationToken).ConfigureAwait(false);

        // Only the inner activity is returned, so an Ok response without one is treated as a
        // failure.
        if (!envelope.Ok || envelope.AgentActivity is null)
        {
            throw new InvalidOperationException("DorteRio activity response was not accepted.");
        }

        return envelope.AgentActivity;
    }

    public async Task<DorteRioCheckInEnvelope> CheckInAsync(
        DorteRioConnectedSession session,
        DorteRioCheckInRequest checkIn,
        CancellationToken cancellationToken = default)
    {
        var connectedSession = ValidateSession(session);
        ArgumentNullException.ThrowIfNull(checkIn);
        // Version and label are cleaned the same way as in ClaimAsync, with the same fallbacks and
        // limits.
        var normalizedCheckIn = checkIn with
        {
            AppVersion = CleanText(checkIn.AppVersion, "unknown", 64),
            AppInstanceLabel = CleanText(checkIn.AppInstanceLabel, "GaldeVo Connect", 120),
            AdvertisedEndpoint = checkIn.ReceivingRemoteMessages && checkIn.AdvertisedEndpoint is not null
                ? NormalizeAdvertisedEndpoint(checkIn.AdvertisedEndpoint)
                : null,
        };
        using var response = await SendJsonAsync(
            HttpMethod.Post,
            BuildSessionUri(connectedSession, "/check-in"),
            normalizedCheckIn,
            connectedSession.AppBearerToken,
            GaldeVoJsonContext.Default.DorteRioCheckInRequest,
            cancellationToken).ConfigureAwait(false);
        var envelope = await ReadJsonAsync(
            response,
            GaldeVoJsonContext.Default.DorteRioCheckInEnvelope,
            cancellationToken).ConfigureAwait(false);

        if (!envelope.Ok)
        {
            throw new InvalidOperationException("DorteRio check-in response was not accepted.");
        }

        return envelope;
    }

    /// <summary>
    /// A GET with a bearer header and no body, so it builds its request directly instead of using
    /// SendJsonAsync. ReadJsonAsync still enforces a success status.
    /// </summary>
    public async Task<DorteRioWorkItemsEnvelope> GetWorkItemsAsync(
        DorteRioConnectedSession session,
        CancellationToken cancellationToken = default)
    {
        var connectedSession = ValidateSession(session);
        // For a session API URL ".../sessions/{id}", the request goes to
        // ".../sessions/{id}/work-items".
        using var request = new HttpRequestMessage(HttpMethod.Get, BuildSessionUri(connectedSession, "/work-items"));
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", connectedSession.AppBearerToken);
        using var response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        var envelope = await ReadJsonAsync(
            response,
            GaldeVoJsonContext.Default.DorteRioWorkItemsEnvelope,
            cancellationToken).ConfigureAwait(false);

        if (!envelope.Ok)
        {
            throw new InvalidOperationException("DorteRio work-items response was not accepted.");
        }

        return envelope;
    }

    public async Task<DorteRioInstruction?> AcknowledgeInstructionAsync(
        DorteRioConnectedSession session,
        string instructionId,
        DorteRioInstructionAckRequest acknowledgement,
        CancellationToken cancellationToken = default)
    {
        var connectedSession = ValidateSession(session);
        // The id is put into the request path as given, so this check runs first and rejects any
        // text Guid.TryParse does not accept.
        if (!Guid.TryParse(instructionId, out _))
        {
            throw new ArgumentException("Instruction identifier must be a GUID.", nameof(instructionId));
        }

        ArgumentNullException.ThrowIfNull(acknowledgement);
        var normalizedAcknowledgement = acknowledgement with
        {
            Status = CleanToken(acknowledgement.Status, "received", 32),
            Message = CleanText(acknowledgement.Message, string.Empty, 1000),
        };
        using var response = await SendJsonAsync(
            HttpMethod.Post,
            BuildSessionUri(connectedSession, "/instructions/" + instructionId + "/ack"),
            normalizedAcknowledgement,
            connectedSession.AppBearerToken,
            GaldeVoJsonContext.Default.DorteRioInstructionAckRequest,
            cancellationToken).ConfigureAwait(false);
        var envelope = await ReadJsonAsync(
            response,
            GaldeVoJsonContext.Default.DorteRioInstructionAckEnvelope,
            cancellationToken).ConfigureAwait(false);

        // Only the acknowledged instruction is returned, so an Ok response without one is a
        // failure.
        if (!envelope.Ok || envelope.Instruction is null)
        {
            throw new InvalidOperationException("DorteRio instruction acknowledgement response was not accepted.");
        }

        return envelope.Instruction;
    }

    /// <summary>
    /// Checks the request id, nonce, scope and all four URLs, and that each URL path belongs to
    /// this request id. Returns the callback URI that ClaimAsync posts to.
    /// </summary>
    private static Uri ValidateHandoff(DorteRioHandoff handoff)
    {
        Uri callbackUri;
        Uri eventsUri;
        Uri statusUri;
        Uri manifestUri;
        if (!Guid.TryParse(handoff.RequestId, out _))
        {
            throw new ArgumentException("DorteRio handoff request identifier must be a GUID.", nameof(handoff));
        }

        if (!IsUrlSafeToken(handoff.Nonce))
        {
            throw new ArgumentException("DorteRio handoff nonce was malformed.", nameof(handoff));
        }

        // Scopes are compared without regard to case against three fixed values. A null scope does
        // not match any of them.
        if (!IsSupportedDorteRioScope(handoff.Scope))
        {
            throw new ArgumentException("DorteRio handoff scope was not supported.", nameof(handoff));
        }

        callbackUri = ValidateDorteRioUri(handoff.CallbackUrl, nameof(handoff.CallbackUrl));
        eventsUri = ValidateDorteRioUri(handoff.EventsUrl, nameof(handoff.EventsUrl));
        statusUri = ValidateDorteRioUri(handoff.StatusUrl, nameof(handoff.StatusUrl));
        manifestUri = ValidateDorteRioUri(handoff.ManifestUrl, nameof(handoff.ManifestUrl));
        // For RequestId R, the paths must be "/api/connect/sessions/R/claim",
        // "/api/connect/sessions/R/events" and "/connect/R", plus the fixed manifest path. The
        // comparison is ordinal, so R must appear in each URL with the same letter case as in
        // RequestId.
        var expectedSessionPath = "/api/connect/sessions/" + handoff.RequestId;
        if (!string.Equals(callbackUri.AbsolutePath, expectedSessionPath + "/claim", StringComparison.Ordinal)
            || !string.Equals(eventsUri.AbsolutePath, expectedSessionPath + "/events", StringComparison.Ordinal)
            || !string.Equals(statusUri.AbsolutePath, "/connect/" + handoff.RequestId, StringComparison.Ordinal)
            || !string.Equals(manifestUri.AbsolutePath, "/.well-known/dorterio-connect.json", StringComparison.Ordinal))
        {
            throw new ArgumentException("DorteRio handoff URLs did not match the claimed session.", nameof(handoff));
        }

        return callbackUri;
    }

    /// <summary>
    /// Runs at the start of every session-bound method. It checks the id format, the token format
    /// and both URLs, and returns the same instance unchanged.
    /// </summary>
    private static DorteRioConnectedSession ValidateSession(DorteRioConnectedSession session)
    {
        ArgumentNullException.ThrowIfNull(session);
        if (!Guid.TryParse(session.SessionId, out _))
        {
            throw new ArgumentException("DorteRio session identifier must be a GUID.", nameof(session));
        }

        if (!IsUrlSafeToken(session.AppBearerToken))
        {
            throw new ArgumentException("DorteRio app bearer token was malformed.", nameof(session));
        }

        // Only host, scheme, port, query and fragment are checked. The URL path is not compared
        // with SessionId here.
        ValidateDorteRioUri(session.SessionApiUrl, nameof(session.SessionApiUrl));
        ValidateDorteRioUri(session.EventsUrl, nameof(session.EventsUrl));
        return session;
    }

    /// <summary>
    /// Returns nothing on success. Any failed check throws instead.
    /// </summary>
    private static void ValidateDeviceAuthorization(DorteRioDeviceAuthorizationEnvelope authorization)
    {
        ArgumentNullException.ThrowIfNull(authorization);
        if (!authorization.Ok || !IsUrlSafeToken(authorization.DeviceCode) || !IsUserCode(authorization.UserCode))
        {
            throw new InvalidOperationException("DorteRio device authorization response was not accepted.");
        }

        // The plain verification URI must have no query at all. The complete URI may carry a
        // single "?user_code=" query.
        ValidateDorteRioWebsiteUri(authorization.VerificationUri, nameof(authorization.VerificationUri), allowUserCodeQuery: false);
        ValidateDorteRioWebsiteUri(authorization.VerificationUriComplete, nameof(authorization.VerificationUriComplete), allowUserCodeQuery: true);
    }

    private static void ValidateDeviceAuthorizationToken(DorteRioDeviceAuthorizationTokenEnvelope envelope)
    {
        ArgumentNullException.ThrowIfNull(envelope);
        // The status is trimmed and lowercased first, so " Approved " passes as "approved". A null
        // or empty status becomes empty and is rejected.
        var status = CleanToken(envelope.Status, string.Empty, 32);
        if (!status.Equals("pending", StringComparison.Ordinal)
            && !status.Equals("approved", StringComparison.Ordinal)
            && !status.Equals("issued", StringComparison.Ordinal))
        {
            throw new InvalidOperationException("DorteRio device authorization token status was not accepted.");
        }

        // An access token is required only for "approved". "pending" and "issued" pass without
        // one.
        if (status.Equals("approved", StringComparison.Ordinal) && !IsUrlSafeToken(envelope.AccessToken))
        {
            throw new InvalidOperationException("DorteRio device authorization did not include an access token after approval.");
        }
    }

    /// <summary>
    /// A null endpoint is returned as null. Otherwise the scheme is lowercased, the host is trimmed
    /// and checked, and the port is range-checked. PublicBaseUrl is always recomputed from these,
    /// replacing any value the caller set.
    /// </summary>
    private static DorteRioAdvertisedEndpoint? NormalizeAdvertisedEndpoint(DorteRioAdvertisedEndpoint? endpoint)
    {
        if (endpoint is null)
        {
            return null;
        }

        // " HTTPS " becomes "https" and is accepted. A null or empty scheme, or any other scheme,
        // throws.
        var scheme = (endpoint.Scheme ?? string.Empty).Trim().ToLowerInvariant();
        if (scheme is not ("http" or "https"))
        {
            throw new ArgumentException("Advertised endpoint scheme must be http or https.", nameof(endpoint));
        }

        var host = (endpoint.Host ?? string.Empty).Trim();
        if (!IsValidAdvertisedHost(host))
        {
            throw new ArgumentException("Advertised endpoint host must be a DNS name or IP address without a path.", nameof(endpoint));
        }

        // Port 0 or 70000 throws. Ports 1 through 65535 are kept as given.
        if (endpoint.Port is < 1 or > 65535)
        {
            throw new ArgumentException("Advertised endpoint port must be between 1 and 65535.", nameof(endpoint));
        }

        var publicBaseUrl = BuildAdvertisedBaseUrl(scheme, host, endpoint.Port);
        return endpoint with
        {
            Scheme = scheme,
            Host = host,
            PublicBaseUrl = publicBaseUrl,
        };
    }

    /// <summary>
    /// Serializes the payload with the supplied JSON type info as a UTF-8 "application/json" body,
    /// adds a bearer header when a token is given, and returns the response without checking its
    /// status. Every caller disposes the response with using.
    /// </summary>
    private async Task<HttpResponseMessage> SendJsonAsync<T>(
        HttpMethod method,
        Uri requestUri,
        T payload,
        string? bearerToken,
        System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> jsonTypeInfo,
        CancellationToken cancellationToken)
    {
        // The content is disposed when this method returns, which happens only after SendAsync has
        // completed.
        using var content = new StringContent(JsonSerializer.Serialize(payload, jsonTypeInfo), Encoding.UTF8, "application/json");
        var request = new HttpRequestMessage(method, requestUri)
        {
            Content = content,
        };
        // A null or whitespace token sends no Authorization header, as the claim and
        // device-authorization calls rely on.
        if (!string.IsNullOrWhiteSpace(bearerToken))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
        }

        return await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// EnsureSuccessStatusCode throws HttpRequestException for a non-2xx status. Malformed JSON
    /// throws JsonException from the serializer. A body of literal null throws
    /// InvalidOperationException.
    /// </summary>
    private static async Task<T> ReadJsonAsync<T>(
        HttpResponseMessage response,
        System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> jsonTypeInfo,
        CancellationToken cancellationToken)
    {
        response.EnsureSuccessStatusCode();
        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        return await JsonSerializer.DeserializeAsync(stream, jsonTypeInfo, cancellationToken).ConfigureAwait(false)
               ?? throw new InvalidOperationException("DorteRio response JSON was empty.");
    }

    /// <summary>
    /// Revalidates the session API URL, drops any trailing slash and appends the suffix. For
    /// example ".../sessions/{id}/" plus "/check-in" gives ".../sessions/{id}/check-in".
    /// </summary>
    private static Uri BuildSessionUri(DorteRioConnectedSession session, string suffix)
    {
        var baseUri = ValidateDorteRioUri(session.SessionApiUrl, nameof(session.SessionApiUrl));
        return new Uri(baseUri.ToString().TrimEnd('/') + suffix);
    }

    private static Uri BuildDorteRioApiUri(string path)
    {
        // Device-authorization calls always go to this fixed HTTPS host. They do not depend on any
        // URL supplied by a caller.
        return new Uri("https://" + AllowedHost + path);
    }

    /// <summary>
    /// Scheme, host and port are copied from the already validated callback URI. Only the path is
    /// replaced with the session path.
    /// </summary>
    private static string BuildSessionApiUrl(Uri callbackUri, string sessionId)
    {
        // Clearing the query and fragment keeps the result acceptable to
        // ValidateDorteRioUri, which rejects both. For example, ".../sessions/{id}/claim"
        // becomes ".../sessions/{id}".
        var builder = new UriBuilder(callbackUri)
        {
            Path = "/api/connect/sessions/" + sessionId,
            Query = string.Empty,
            Fragment = string.Empty,
        };
        // Uri.ToString can end the path with '/', so the slash is trimmed here. BuildSessionUri
        // trims it again before adding a suffix.
        return builder.Uri.ToString().TrimEnd('/');
    }

    /// <summary>
    /// Accepts only absolute HTTPS URLs on AllowedHost, with the host compared without regard to
    /// case. The port must be the default or an explicit 443, and any query or fragment is
    /// rejected. The path is not checked here.
    /// </summary>
    private static Uri ValidateDorteRioUri(string value, string parameterName)
    {
        if (!Uri.TryCreate(value, UriKind.Absolute, out var uri))
        {
            throw new ArgumentException("DorteRio URL must be absolute.", parameterName);
        }

        if (!string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
            || !string.Equals(uri.Host, AllowedHost, StringComparison.OrdinalIgnoreCase)
            || (!uri.IsDefaultPort && uri.Port != 443)
            || !string.IsNullOrEmpty(uri.Query)
            || !string.IsNullOrEmpty(uri.Fragment))
        {
            throw new ArgumentException("DorteRio URL must use HTTPS connect-broker.example without query or fragment values.", parameterName);
        }

        return uri;
    }

    private static bool IsSupportedDorteRioScope(string scope)
    {
        return string.Equals(scope, "plugin-gated-remote-control", StringComparison.OrdinalIgnoreCase)
               || string.Equals(scope, "remote-control", StringComparison.OrdinalIgnoreCase)
               || string.Equals(scope, "review-only", StringComparison.OrdinalIgnoreCase);
    }

    private static Uri ValidateDorteRioWebsiteUri(string value, string parameterName, bool allowUserCodeQuery)
    {
        if (!Uri.TryCreate(value, UriKind.Absolute, out var uri))
        {
            throw new ArgumentException("DorteRio website URL must be absolute.", parameterName);
        }

        // For the complete URI, "?user_code=ABCD-1234" is allowed. Any other query is rejected,
        // and so is a query containing "://" even after user_code.
        var hasUserCodeQuery = allowUserCodeQuery && uri.Query.StartsWith("?user_code=", StringComparison.Ordinal);
        if (!string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
            || !string.Equals(uri.Host, AllowedHost, StringComparison.OrdinalIgnoreCase)
            || (!uri.IsDefaultPort && uri.Port != 443)
            || !string.Equals(uri.AbsolutePath, DeviceAuthorizationWebsitePath, StringComparison.Ordinal)
            || (!string.IsNullOrEmpty(uri.Query) && !hasUserCodeQuery)
            || uri.Query.Contains("://", StringComparison.Ordinal)
            || !string.IsNullOrEmpty(uri.Fragment))
        {
            throw new ArgumentException(
                "DorteRio website URL must use the account device page without unsafe query or fragment values.",
                parameterName);
        }

        return uri;
    }

    /// <summary>
    /// Returns false for blank hosts and hosts longer than 253 characters. It also rejects any host
    /// containing '/', '\\', '?', '#' or a control character. The host must then parse as an IP
    /// address (with brackets stripped) or be classed by Uri.CheckHostName as DNS, IPv4 or IPv6.
    /// </summary>
    private static bool IsValidAdvertisedHost(string host)
    {
        if (string.IsNullOrWhiteSpace(host) || host.Length > 253)
        {
            return false;
        }

        if (host.Contains('/', StringComparison.Ordinal)
            || host.Contains('\\', StringComparison.Ordinal)
            || host.Contains('?', StringComparison.Ordinal)
            || host.Contains('#', StringComparison.Ordinal)
            || host.Any(char.IsControl))
        {
            return false;
        }

        // Stripping the brackets lets "[::1]" pass as an IP address as well as "::1".
        return IPAddress.TryParse(host.Trim('[', ']'), out _)
               || Uri.CheckHostName(host) is UriHostNameType.Dns or UriHostNameType.IPv4 or UriHostNameType.IPv6;
    }

    private static string? BuildAdvertisedBaseUrl(string scheme, string host, int port)
    {
        // An unbracketed IPv6 address such as "::1" is wrapped as "[::1]" so the port stays
        // separable. DNS names and IPv4 addresses are used as they are.
        var displayHost = IPAddress.TryParse(host, out var address) && address.AddressFamily == AddressFamily.InterNetworkV6
            ? "[" + host.Trim('[', ']') + "]"
            : host;
        return scheme + "://" + displayHost + ":" + port.ToString(CultureInfo.InvariantCulture);
    }

    private static bool IsUrlSafeToken(string? value)
    {
        // For example "abc" fails on length, and "abcd1234" passes. A space, slash or '+' anywhere
        // fails.
        return !string.IsNullOrWhiteSpace(value)
               && value!.Length is >= 8 and <= 256
               && value.All(character => char.IsAsciiLetterOrDigit(character)
                                         || character == '-'
                                         || character == '.'
                                         || character == '_');
    }

    private static bool IsUserCode(string? value)
    {
        // Dashes are removed before counting, so "ABCD-1234" becomes "ABCD1234". That is 8
        // alphanumerics, which passes the 6 to 12 range.
        var normalized = (value ?? string.Empty).Replace("-", string.Empty, StringComparison.Ordinal).Trim();
        return normalized.Length is >= 6 and <= 12 && normalized.All(character => char.IsAsciiLetterOrDigit(character));
    }

    private static string CleanText(string? value, string fallback, int maximumLength)
    {
        // Trims, removes control characters, then keeps at most maximumLength UTF-16 characters.
        // Input that is null or only whitespace, such as a tab and a newline, trims to empty.
        var cleaned = new string((value ?? string.Empty).Trim().Where(character => !char.IsControl(character))
            .Take(maximumLength)
            .ToArray());
        // The fallback is returned when nothing visible remains, so an empty fallback lets the
        // result be empty.
        return string.IsNullOrWhiteSpace(cleaned) ? fallback : cleaned;
    }

    private static string CleanToken(string? value, string fallback, int maximumLength)
    {
        // Characters are lowercased before filtering, so only lowercase letters, digits, '-' and
        // '_' can remain, cut to maximumLength.
        var cleaned = new string((value ?? string.Empty).Trim().ToLowerInvariant()
            .Where(character => char.IsAsciiLetterOrDigit(character) || character == '-' || character == '_')
            .Take(maximumLength)
            .ToArray());
        return string.IsNullOrWhiteSpace(cleaned) ? fallback : cleaned;
    }

    /// <summary>
    /// Always returns a new dictionary, empty for null input, so callers never send null evidence.
    /// </summary>
    private static Dictionary<string, string> CleanEvidence(IReadOnlyDictionary<string, string>? evidence)
    {
        var clean = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (evidence is null)
        {
            return clean;
        }

        // Only the first 16 entries in enumeration order are read. Entries whose keys clean to
        // empty are dropped and do not free up slots.
        foreach (var item in evidence.Take(16))
        {
            var key = CleanToken(item.Key, string.Empty, 80);
            if (string.IsNullOrWhiteSpace(key))
            {
                continue;
            }

            // CleanToken lowercases keys, so "Path" and "path" land on the same key and the later
            // entry wins. Values are capped at 240 characters and may be empty.
            clean[key] = CleanText(item.Value, string.Empty, 240);
        }

        return clean;
    }

}
