using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// The local room beside each agent inbox request: its plain-language framing, the owner's
/// private notes and clarification drafts, system updates, snoozes and decision receipts. A room is
/// opened from its inbox request on first use; nothing in a room is sent anywhere. Each change
/// leaves an audit event that names the request but carries no note text.
/// </summary>
public sealed class RequestRoomService : IRequestRoomService
{
    private const string RoomActor = "GaldeVo Connect Request Room";

    private readonly JsonRequestRoomStore store;
    private readonly IAgentInboxService inboxService;
    private readonly IAgentInboxScenarioCatalog scenarioCatalog;
    private readonly IAuditLog auditLog;

    public RequestRoomService(
        JsonRequestRoomStore store,
        IAgentInboxService inboxService,
        IAgentInboxScenarioCatalog scenarioCatalog,
        IAuditLog auditLog)
    {
        ArgumentNullException.ThrowIfNull(store);
        ArgumentNullException.ThrowIfNull(inboxService);
        ArgumentNullException.ThrowIfNull(scenarioCatalog);
        ArgumentNullException.ThrowIfNull(auditLog);
        this.store = store;
        this.inboxService = inboxService;
        this.scenarioCatalog = scenarioCatalog;
        this.auditLog = auditLog;
    }

    /// <summary>
    /// Returns the existing room or opens one. An existing room is returned without consulting the
    /// inbox, so it stays available even after its request is gone.
    /// </summary>
    public async Task<RequestRoomSnapshot> GetOrCreateAsync(
        string requestId,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default)
    {
        var existing = await FindAsync(requestId, cancellationToken).ConfigureAwait(false);
        if (existing is not null)
        {
            return existing;
        }

        // An unknown request throws KeyNotFoundException before the store is touched.
        var request = await RequireRequestAsync(requestId, cancellationToken).ConfigureAwait(false);
        var created = false;
        var room = await store.UpdateAsync(rooms =>
        {
            // The room is looked up again inside the update, so a room created after the first
            // read is reused rather than added twice. Matching ignores case, so "REQ-1" and
            // "req-1" share one room.
            var found = rooms.Find(candidate => IsRoomOf(candidate, requestId));
            if (found is not null)
            {
                return found;
            }

            created = true;
            var opened = CreateRoom(request, observedUtc);
            rooms.Add(opened);
            return opened;
        }, cancellationToken).ConfigureAwait(false);
        // The flag is set only when this call added the room, so the "opened" audit event is
        // written once per room.
        if (created)
        {
            await AuditAsync(AuditEventType.PreviewRequestRoomOpened, RoomActor, observedUtc, room.RequestId, "Local request room opened.", cancellationToken).ConfigureAwait(false);
        }

        return room;
    }

    /// <summary>
    /// Never creates a room. A request without a room throws KeyNotFoundException here, while
    /// GetOrCreateAsync would open one.
    /// </summary>
    public async Task<RequestRoomSnapshot> GetAsync(string requestId, CancellationToken cancellationToken = default) =>
        await FindAsync(requestId, cancellationToken).ConfigureAwait(false)
        ?? throw new KeyNotFoundException($"Request room for '{requestId}' was not found.");

    /// <summary>
    /// Most recently changed rooms come first.
    /// </summary>
    public async Task<IReadOnlyList<RequestRoomSnapshot>> ListAsync(CancellationToken cancellationToken = default) =>
        (await store.LoadAsync(cancellationToken).ConfigureAwait(false))
            .OrderByDescending(room => room.UpdatedUtc)
            .ToArray();

    public Task<RequestRoomSnapshot> AddOwnerNoteAsync(
        string requestId,
        string note,
        string authoredBy,
        DateTimeOffset createdUtc,
        CancellationToken cancellationToken = default) =>
        AddMessageAsync(requestId, RequestRoomSide.Owner, RequestRoomActionKind.OwnerNote, "Private owner note", note, authoredBy, createdUtc,
            AuditEventType.PreviewRequestRoomNoteAdded, "Private owner note saved locally.", cancellationToken);

    public Task<RequestRoomSnapshot> DraftClarificationAsync(
        string requestId,
        string question,
        string authoredBy,
        DateTimeOffset createdUtc,
        CancellationToken cancellationToken = default) =>
        AddMessageAsync(requestId, RequestRoomSide.Owner, RequestRoomActionKind.ClarificationDraft, "Clarification draft", question, authoredBy, createdUtc,
            AuditEventType.PreviewRequestRoomClarificationDrafted, "Clarification draft saved locally; nothing was sent.", cancellationToken);

    public Task<RequestRoomSnapshot> AddSystemMessageAsync(
        string requestId,
        string title,
        string message,
        string authoredBy,
        DateTimeOffset createdUtc,
        CancellationToken cancellationToken = default) =>
        AddMessageAsync(requestId, RequestRoomSide.System, RequestRoomActionKind.SystemUpdate, title, message, authoredBy, createdUtc,
            AuditEventType.PreviewRequestRoomSystemMessageAdded, "System update added to the local request room.", cancellationToken);

    /// <summary>
    /// The audit actor here is fixed rather than caller-supplied. The reason text becomes the
    /// message body. The "u" format converts the time to UTC and ends in "Z".
    /// </summary>
    public Task<RequestRoomSnapshot> SnoozeAsync(
        string requestId,
        DateTimeOffset snoozedUntilUtc,
        string reason,
        DateTimeOffset createdUtc,
        CancellationToken cancellationToken = default) =>
        ChangeRoomAsync(requestId, createdUtc, room => room with
        {
            SnoozedUntilUtc = snoozedUntilUtc,
            Messages = [.. room.Messages, CreateMessage(requestId, RequestRoomSide.Owner, RequestRoomActionKind.Snoozed, $"Snoozed until {snoozedUntilUtc:u}", reason, createdUtc)]
        }, AuditEventType.PreviewRequestRoomSnoozed, "GaldeVo Connect UI", "Request room snoozed as a local reminder.", cancellationToken);

    /// <summary>
    /// A receipt records a decision, so the request must no longer be pending.
    /// </summary>
    public async Task<RequestRoomReceipt> CreateDecisionReceiptAsync(
        string requestId,
        DateTimeOffset createdUtc,
        CancellationToken cancellationToken = default)
    {
        // The status is read from the inbox, not from the room. The receipt therefore also copies
        // the inbox status onto the room.
        var request = await RequireRequestAsync(requestId, cancellationToken).ConfigureAwait(false);
        if (request.Status == AgentInboxRequestStatus.Pending)
        {
            throw new InvalidOperationException($"Agent inbox request '{requestId}' has no decision to record yet.");
        }

        // Example: "Approved FolderRead from Agent: read Documents" when the inbox request carries
        // those values.
        var summary = $"{request.Status} {request.RequestType} from {request.RequestedBy}: {request.ScopeSummary}";
        // Each call makes a new random ReceiptId. Calling twice appends two receipts and two
        // messages.
        var receipt = new RequestRoomReceipt
        {
            ReceiptId = $"receipt-{Guid.NewGuid():N}",
            RequestId = request.RequestId,
            Status = request.Status,
            Summary = summary,
            ShareableText = $"{summary} Decided by {request.DecisionBy} at {request.DecisionUtc:u}. {request.RuntimeEffect}",
            CreatedUtc = createdUtc,
            RuntimeEffect = request.RuntimeEffect
        };
        await ChangeRoomAsync(requestId, createdUtc, room => room with
        {
            Status = request.Status,
            Receipts = [.. room.Receipts, receipt],
            Messages = [.. room.Messages, CreateMessage(requestId, RequestRoomSide.System, RequestRoomActionKind.DecisionReceipt, "Decision receipt", summary, createdUtc)]
        }, AuditEventType.PreviewRequestRoomReceiptCreated, RoomActor, $"Local decision receipt created for a {request.Status} request.", cancellationToken).ConfigureAwait(false);
        return receipt;
    }

    private Task<RequestRoomSnapshot> AddMessageAsync(
        string requestId,
        RequestRoomSide side,
        RequestRoomActionKind kind,
        string title,
        string body,
        string authoredBy,
        DateTimeOffset createdUtc,
        AuditEventType auditEventType,
        string auditSummary,
        CancellationToken cancellationToken) =>
        ChangeRoomAsync(requestId, createdUtc, room => room with
        {
            Messages = [.. room.Messages, CreateMessage(requestId, side, kind, title, body, createdUtc)]
        }, auditEventType, authoredBy, auditSummary, cancellationToken);

    /// <summary>
    /// Opens the room when it does not exist yet, applies the change, stamps UpdatedUtc and audits.
    /// </summary>
    private async Task<RequestRoomSnapshot> ChangeRoomAsync(
        string requestId,
        DateTimeOffset changedUtc,
        Func<RequestRoomSnapshot, RequestRoomSnapshot> change,
        AuditEventType auditEventType,
        string actor,
        string auditSummary,
        CancellationToken cancellationToken)
    {
        // This guarantees the room exists, so FindIndex below finds an entry. It also writes the
        // "opened" audit event first when the room is new.
        await GetOrCreateAsync(requestId, changedUtc, cancellationToken).ConfigureAwait(false);
        var room = await store.UpdateAsync(rooms =>
        {
            var index = rooms.FindIndex(candidate => IsRoomOf(candidate, requestId));
            // UpdatedUtc is stamped after the change runs, so any UpdatedUtc that a change sets is
            // overwritten.
            rooms[index] = change(rooms[index]) with { UpdatedUtc = changedUtc };
            return rooms[index];
        }, cancellationToken).ConfigureAwait(false);
        await AuditAsync(auditEventType, actor, changedUtc, room.RequestId, auditSummary, cancellationToken).ConfigureAwait(false);
        return room;
    }

    private async Task<RequestRoomSnapshot?> FindAsync(string requestId, CancellationToken cancellationToken) =>
        (await store.LoadAsync(cancellationToken).ConfigureAwait(false)).Find(room => IsRoomOf(room, requestId));

    private async Task<AgentInboxRequest> RequireRequestAsync(string requestId, CancellationToken cancellationToken) =>
        await inboxService.GetByRequestIdAsync(requestId, cancellationToken).ConfigureAwait(false)
        ?? throw new KeyNotFoundException($"Agent inbox request '{requestId}' was not found.");

    private RequestRoomSnapshot CreateRoom(AgentInboxRequest request, DateTimeOffset observedUtc)
    {
        // When the scenario key is unknown, the title falls back to RequestType and the summary
        // falls back to ScopeSummary.
        var scenarioFound = scenarioCatalog.TryGetScenario(request.ScenarioKey, out var scenario);
        return new RequestRoomSnapshot
        {
            RoomId = $"room-{request.RequestId}",
            RequestId = request.RequestId,
            ScenarioKey = request.ScenarioKey,
            Title = scenarioFound ? scenario.Title : request.RequestType,
            OwnerPerspective = $"You decide whether {request.RequestedBy} may do this: {request.ScopeSummary}",
            RequesterPerspective = $"{request.RequestedBy} asked for: {request.RequestType}.",
            PlainLanguageSummary = scenarioFound ? scenario.Explanation : request.ScopeSummary,
            WhatStaysDisabled = request.SafetyBoundarySummary,
            ComfortPrompt = "Approve only if the scope feels clear. Denying is always safe.",
            ClarificationPrompt = $"What exactly should {request.RequestedBy} do, and why now?",
            Status = request.Status,
            CreatedUtc = observedUtc,
            UpdatedUtc = observedUtc,
            Messages = [CreateMessage(request.RequestId, RequestRoomSide.System, RequestRoomActionKind.RoomOpened, "Request room opened", request.ScopeSummary, observedUtc)],
            RuntimeEffect = request.RuntimeEffect
        };
    }

    private static RequestRoomMessage CreateMessage(
        string requestId,
        RequestRoomSide side,
        RequestRoomActionKind kind,
        string title,
        string body,
        DateTimeOffset createdUtc) =>
        new()
        {
            MessageId = $"msg-{Guid.NewGuid():N}",
            RequestId = requestId,
            Side = side,
            ActionKind = kind,
            Title = title,
            Body = body,
            CreatedUtc = createdUtc
        };

    private static bool IsRoomOf(RequestRoomSnapshot room, string requestId) =>
        string.Equals(room.RequestId, requestId, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Only the fixed summary and the request id reach the audit log. Note, clarification and
    /// message bodies never do.
    /// </summary>
    private Task AuditAsync(AuditEventType eventType, string actor, DateTimeOffset utcTimestamp, string requestId, string summary, CancellationToken cancellationToken) =>
        auditLog.AppendAsync(
            AuditEvent.Create(eventType, actor, utcTimestamp, requestId, ApprovalDecision.NotRequired, summary, "Room text was not persisted to the audit log."),
            cancellationToken);
}
