// Stand-in for DorteRio.com: the in-memory state of the stand-in broker (device authorizations and
// connect sessions). Names in the records below are the wire names of the DorteRio JSON.
using System.Text.Json;

namespace GaldeVo.Connect.Stubs.DorteRio;

internal sealed class BrokerState
{
    private readonly object gate = new();
    private readonly List<DeviceAuthorization> authorizations = [];
    private readonly Dictionary<string, ConnectSession> sessions = new(StringComparer.OrdinalIgnoreCase);

    public DeviceAuthorization StartDeviceAuthorization()
    {
        var code = DorteRioServer.NewToken(6).ToUpperInvariant().Replace("-", "X").Replace("_", "Y")[..8];
        var authorization = new DeviceAuthorization(DorteRioServer.NewToken(32), code[..4] + "-" + code[4..]);
        lock (gate)
        {
            authorizations.Add(authorization);
        }

        return authorization;
    }

    public bool ApproveUserCode(string userCode)
    {
        lock (gate)
        {
            var authorization = authorizations.Find(candidate => candidate.UserCode == userCode && candidate.Status == "pending");
            authorization?.Approve();
            return authorization is not null;
        }
    }

    /// <summary>
    /// The access token is handed out once, on the first poll after approval; later polls read
    /// "issued". Null means the device code is unknown.
    /// </summary>
    public string? PollDeviceAuthorization(string deviceCode, out string accessToken)
    {
        accessToken = string.Empty;
        lock (gate)
        {
            var authorization = authorizations.Find(candidate => candidate.DeviceCode == deviceCode);
            if (authorization is null)
            {
                return null;
            }

            var status = authorization.Status;
            if (status == "approved")
            {
                accessToken = DorteRioServer.NewToken(32);
                authorization.Issue();
            }

            return status;
        }
    }

    public ConnectSession CreateSession(string scope)
    {
        var session = new ConnectSession(Guid.NewGuid().ToString(), DorteRioServer.NewToken(24), scope);
        lock (gate)
        {
            sessions[session.Id] = session;
        }

        return session;
    }

    /// <summary>
    /// A session is claimed once, with its nonce; the bearer token is returned only then.
    /// </summary>
    public string? Claim(string id, string nonce)
    {
        lock (gate)
        {
            if (!sessions.TryGetValue(id, out var session) || session.Token is not null || session.Nonce != nonce)
            {
                return null;
            }

            session.Token = DorteRioServer.NewToken(32);
            return session.Token;
        }
    }

    public ConnectSession? Find(string id)
    {
        lock (gate)
        {
            return sessions.GetValueOrDefault(id);
        }
    }
}

internal sealed class DeviceAuthorization(string deviceCode, string userCode)
{
    public string DeviceCode { get; } = deviceCode;
    public string UserCode { get; } = userCode;
    public string Status { get; private set; } = "pending";

    public void Approve() => Status = "approved";

    public void Issue() => Status = "issued";
}

internal sealed class ConnectSession(string id, string nonce, string scope)
{
    private readonly List<Instruction> instructions = [];
    private readonly List<SessionEvent> events = [];

    public string Id { get; } = id;
    public string Nonce { get; } = nonce;
    public string Scope { get; } = scope;
    public string? Token { get; set; }
    public bool ReceivingRemoteMessages { get; set; }
    public int CheckIns { get; set; }
    public AgentActivity? Activity { get; private set; }

    public Instruction Queue(string text)
    {
        lock (instructions)
        {
            var instruction = new Instruction(Guid.NewGuid().ToString(), text, "queued", null, DorteRioServer.Now(), DorteRioServer.Now());
            instructions.Add(instruction);
            return instruction;
        }
    }

    public Instruction[] ListInstructions()
    {
        lock (instructions)
        {
            return [.. instructions];
        }
    }

    public Instruction? Acknowledge(string instructionId, string status, string message)
    {
        lock (instructions)
        {
            var index = instructions.FindIndex(candidate => candidate.id == instructionId);
            if (index < 0)
            {
                return null;
            }

            instructions[index] = instructions[index] with { status = status, app_message = message, updated_at_utc = DorteRioServer.Now() };
            return instructions[index];
        }
    }

    public SessionEvent AddEvent(string eventType, string message)
    {
        lock (events)
        {
            var sessionEvent = new SessionEvent(events.Count + 1, eventType, message, DorteRioServer.Now());
            events.Add(sessionEvent);
            return sessionEvent;
        }
    }

    public string[] EventTypes()
    {
        lock (events)
        {
            return [.. events.Select(sessionEvent => sessionEvent.event_type)];
        }
    }

    public AgentActivity PublishActivity(JsonElement body)
    {
        string Text(string name) => body.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString()! : string.Empty;
        lock (events)
        {
            Activity = new AgentActivity(
                (Activity?.id ?? 0) + 1,
                Text("agent_status"),
                Text("headline"),
                Text("detail"),
                Text("active_app"),
                body.TryGetProperty("progress_percent", out var progress) && progress.TryGetInt32(out var percent) ? percent : null,
                body.TryGetProperty("needs_attention", out var attention) && attention.ValueKind == JsonValueKind.True,
                Text("risk_level"),
                DorteRioServer.Now());
            return Activity;
        }
    }
}

internal sealed record Instruction(string id, string instruction_text, string status, string? app_message, string created_at_utc, string updated_at_utc);

internal sealed record SessionEvent(int id, string event_type, string message, string created_at_utc);

internal sealed record AgentActivity(int id, string agent_status, string headline, string detail, string active_app, int? progress_percent, bool needs_attention, string risk_level, string updated_at_utc);
