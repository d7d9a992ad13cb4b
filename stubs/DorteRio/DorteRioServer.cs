// Stand-in for the DorteRio.com connect broker, which is a remote account and session service that
// this project cannot reach. It keeps everything in memory and answers on the URLs it is started
// with: device authorization (start, poll, and the website page where the signed-in user approves
// a user code), connect sessions (created by the website user, claimed once by the app with the
// nonce, then used with the issued bearer token for events, agent activity, check-ins, work items
// and instruction acknowledgements) and the website view of a session where the operator queues
// instructions and reads the app's activity. Sign-in itself is not rebuilt: website calls are
// taken as the signed-in user. URLs it hands out use the Host the request was sent to.
using System.Security.Cryptography;
using System.Text.Json;

namespace GaldeVo.Connect.Stubs.DorteRio;

public static class DorteRioServer
{
    /// <summary>
    /// Starts the stand-in on the given URL (port 0 picks a free port; read it back from Urls).
    /// </summary>
    public static WebApplication Start(string url)
    {
        var app = Create(["--urls", url]);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var state = new BrokerState();

        app.MapPost("/api/account/device-authorizations", (HttpContext context) =>
        {
            var authorization = state.StartDeviceAuthorization();
            var page = $"https://{context.Request.Host}/account/device";
            return Results.Json(new
            {
                ok = true,
                device_code = authorization.DeviceCode,
                user_code = authorization.UserCode,
                verification_uri = page,
                verification_uri_complete = page + "?user_code=" + authorization.UserCode
            });
        });
        app.MapPost("/api/account/device-authorizations/token", (JsonElement body) =>
        {
            var status = state.PollDeviceAuthorization(Read(body, "device_code"), out var accessToken);
            return status is null
                ? Results.BadRequest(new { ok = false })
                : Results.Json(new { status, access_token = accessToken });
        });
        app.MapPost("/account/device", (string user_code) =>
            state.ApproveUserCode(user_code) ? Results.Json(new { ok = true }) : Results.NotFound(new { ok = false }));

        app.MapPost("/api/connect/sessions", (HttpContext context, JsonElement body) =>
        {
            var session = state.CreateSession(Read(body, "scope", "plugin-gated-remote-control"));
            var site = $"https://{context.Request.Host}";
            var sessionUrl = $"{site}/api/connect/sessions/{session.Id}";
            var query = new Dictionary<string, string>
            {
                ["scenario"] = Read(body, "scenario", "dorterio-remote-session"),
                ["request_id"] = session.Id,
                ["nonce"] = session.Nonce,
                ["origin"] = "DorteRio.com",
                ["summary"] = Read(body, "summary", "Connect this DorteRio.com session to GaldeVo Connect"),
                ["scope"] = session.Scope,
                ["callback_url"] = sessionUrl + "/claim",
                ["events_url"] = sessionUrl + "/events",
                ["status_url"] = $"{site}/connect/{session.Id}",
                ["manifest_url"] = $"{site}/.well-known/dorterio-connect.json"
            };
            var activationUri = "galdevo-connect://preview/request?" + string.Join("&", query.Select(pair => pair.Key + "=" + Uri.EscapeDataString(pair.Value)));
            return Results.Json(new { ok = true, request_id = session.Id, activation_uri = activationUri });
        });
        app.MapPost("/api/connect/sessions/{id}/claim", (HttpContext context, string id, JsonElement body) =>
        {
            var token = state.Claim(id, Read(body, "nonce"));
            return token is null
                ? Results.Json(new { ok = false }, statusCode: StatusCodes.Status409Conflict)
                : Results.Json(new { ok = true, app_bearer_token = token, events_url = $"https://{context.Request.Host}/api/connect/sessions/{id}/events" });
        });

        // Calls from the app carry the bearer token issued by the claim.
        app.MapPost("/api/connect/sessions/{id}/events", (HttpContext context, string id, JsonElement body) =>
            WithSession(state, context, id, session => Results.Json(new { ok = true, events = new[] { session.AddEvent(Read(body, "event_type"), Read(body, "message")) } })));
        app.MapPost("/api/connect/sessions/{id}/agent-activity", (HttpContext context, string id, JsonElement body) =>
            WithSession(state, context, id, session => Results.Json(new { ok = true, agent_activity = session.PublishActivity(body) })));
        app.MapPost("/api/connect/sessions/{id}/check-in", (HttpContext context, string id, JsonElement body) =>
            WithSession(state, context, id, session =>
            {
                session.ReceivingRemoteMessages = body.TryGetProperty("receiving_remote_messages", out var receiving) && receiving.ValueKind == JsonValueKind.True;
                session.CheckIns++;
                return Results.Json(new { ok = true, receiving_remote_messages = session.ReceivingRemoteMessages, checked_in_at_utc = Now() });
            }));
        app.MapGet("/api/connect/sessions/{id}/work-items", (HttpContext context, string id) =>
            WithSession(state, context, id, session => Results.Json(new { ok = true, instructions = session.ListInstructions(), approval_requests = Array.Empty<object>() })));
        app.MapPost("/api/connect/sessions/{id}/instructions/{instructionId}/ack", (HttpContext context, string id, string instructionId, JsonElement body) =>
            WithSession(state, context, id, session =>
            {
                var instruction = session.Acknowledge(instructionId, Read(body, "status"), Read(body, "message"));
                return instruction is null ? Results.NotFound(new { ok = false }) : Results.Json(new { ok = true, instruction });
            }));

        // The website side, used by the signed-in operator.
        app.MapPost("/api/connect/sessions/{id}/instructions", (string id, JsonElement body) =>
        {
            var session = state.Find(id);
            return session is null ? Results.NotFound(new { ok = false }) : Results.Json(new { ok = true, instruction = session.Queue(Read(body, "instruction_text")) });
        });
        app.MapGet("/api/connect/sessions/{id}", (string id) =>
        {
            var session = state.Find(id);
            return session is null
                ? Results.NotFound(new { ok = false })
                : Results.Json(new
                {
                    ok = true,
                    claimed = session.Token is not null,
                    receiving_remote_messages = session.ReceivingRemoteMessages,
                    check_ins = session.CheckIns,
                    event_types = session.EventTypes(),
                    agent_activity = session.Activity,
                    instructions = session.ListInstructions()
                });
        });
        return app;
    }

    private static IResult WithSession(BrokerState state, HttpContext context, string id, Func<ConnectSession, IResult> handle)
    {
        var session = state.Find(id);
        if (session is null)
        {
            return Results.NotFound(new { ok = false });
        }

        return session.Token is not null && context.Request.Headers.Authorization.ToString() == "Bearer " + session.Token
            ? handle(session)
            : Results.Unauthorized();
    }

    private static string Read(JsonElement body, string name, string fallback = "") =>
        body.ValueKind == JsonValueKind.Object && body.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString() ?? fallback
            : fallback;

    internal static string Now() => DateTimeOffset.UtcNow.ToString("O");

    internal static string NewToken(int bytes) =>
        Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).Replace('+', '-').Replace('/', '_').TrimEnd('=');
}
