using System.Globalization;
using System.Net;
using System.Text;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Builds the shareable views of one request: a card written to the share-cards folder under the
/// app data root (never uploaded), a plain-language explanation, the comfort checklist shown before
/// a mock approval and the first-run demo progress. Owner notes and clarification drafts stay out
/// of every shared text.
/// </summary>
public sealed class ShareCardService : IShareCardService
{
    /// <summary>
    /// This folder name is also the folder GetFirstRunDemoSnapshotAsync searches for cards.
    /// Renaming it in one place only would stop earlier cards from marking the share-card step
    /// Done.
    /// </summary>
    private const string ShareCardDirectoryName = "share-cards";

    /// <summary>
    /// Every returned card gets this same static list. The items describe fixed boundaries and take
    /// nothing from the request.
    /// </summary>
    private static readonly IReadOnlyList<ShareCardBoundaryItem> BoundaryItems =
    [
        new() { CapabilityId = "runtime-endpoint-access", DisplayName = "Runtime endpoint access", Evidence = "No endpoint is called for a preview request." },
        new() { CapabilityId = "localhost-fetch", DisplayName = "Localhost fetch", Evidence = "No local service is read." },
        new() { CapabilityId = "filesystem-read", DisplayName = "File access", Evidence = "No file is read for the requester." },
        new() { CapabilityId = "command-execution", DisplayName = "Command execution", Evidence = "No command runs." }
    ];

    private readonly IRequestRoomService requestRoomService;
    private readonly IAgentInboxService inboxService;
    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;
    private readonly IAuditLog auditLog;

    public ShareCardService(
        IRequestRoomService requestRoomService,
        IAgentInboxService inboxService,
        IAppDataPathProvider pathProvider,
        IFileSystem fileSystem,
        IAuditLog auditLog)
    {
        ArgumentNullException.ThrowIfNull(requestRoomService);
        ArgumentNullException.ThrowIfNull(inboxService);
        ArgumentNullException.ThrowIfNull(pathProvider);
        ArgumentNullException.ThrowIfNull(fileSystem);
        ArgumentNullException.ThrowIfNull(auditLog);
        this.requestRoomService = requestRoomService;
        this.inboxService = inboxService;
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
        this.auditLog = auditLog;
    }

    /// <summary>
    /// Markdown cards are written as .md; HTML and image-heavy cards as a self-contained .html file.
    /// </summary>
    public async Task<RequestRoomShareCard> GenerateShareCardAsync(
        string requestId,
        ShareCardFormat format,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        var request = await RequireRequestAsync(requestId, cancellationToken).ConfigureAwait(false);
        var room = await requestRoomService.GetOrCreateAsync(request.RequestId, generatedUtc, cancellationToken).ConfigureAwait(false);
        // The latest receipt's summary takes precedence over the request status. The status is
        // used only while the room has no receipts. For example, an approved request with no
        // receipt reads "Approved locally."
        var decisionSummary = room.Receipts.Count > 0
            ? room.Receipts[^1].Summary
            : request.Status == AgentInboxRequestStatus.Pending
                ? "No decision recorded yet."
                : $"{request.Status} locally.";
        // Both formats are built from these same lines, so the Markdown and HTML cards always
        // carry the same facts. Owner notes and clarification drafts are never among them.
        var lines = new[]
        {
            $"Request: {request.RequestType} from {request.RequestedBy}",
            $"Scope: {request.ScopeSummary}",
            $"Decision: {decisionSummary}",
            $"Runtime effect: {request.RuntimeEffect}",
            $"Boundary: {request.SafetyBoundarySummary}",
            "Private owner notes are not included."
        };
        // For a room titled "Demo", this gives "# Demo", a blank line, then one "- " bullet per
        // line above.
        var shareText = $"# {room.Title}\n\n" + string.Concat(lines.Select(line => $"- {line}\n"));
        // The title and every line are HTML-encoded, so a "<" in a request field shows as text
        // instead of becoming markup. This preview is built and returned even when only the
        // Markdown file is written.
        var htmlPreview = $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(room.Title)}</title></head><body><article><h1>{WebUtility.HtmlEncode(room.Title)}</h1><ul>"
            + string.Concat(lines.Select(line => $"<li>{WebUtility.HtmlEncode(line)}</li>"))
            + "</ul></article></body></html>";
        // Every format other than Markdown, image-heavy included, gets the .html extension.
        var extension = format == ShareCardFormat.Markdown ? "md" : "html";
        // The UTC timestamp is formatted with the invariant culture and down to milliseconds. So
        // two cards for one request get distinct names unless generated in the same millisecond.
        // The "galdevo-share-card-{id}-" prefix must keep matching the search pattern in
        // GetFirstRunDemoSnapshotAsync.
        var fileName = $"galdevo-share-card-{request.RequestId}-{generatedUtc.UtcDateTime.ToString("yyyyMMdd'T'HHmmssfff'Z'", CultureInfo.InvariantCulture)}.{extension}";
        var localPath = Path.Combine(pathProvider.GetRootDirectory(), ShareCardDirectoryName, fileName);
        await using (var stream = fileSystem.OpenCreate(localPath))
        {
            // Only the chosen format's text is written, as UTF-8.
            await stream.WriteAsync(Encoding.UTF8.GetBytes(format == ShareCardFormat.Markdown ? shareText : htmlPreview), cancellationToken).ConfigureAwait(false);
        }

        // The audit event is appended only after the file is written. If the write throws, no
        // event claims a card exists. Its metadata holds the file name only, not the full local
        // path.
        await auditLog.AppendAsync(
            AuditEvent.Create(
                AuditEventType.PreviewRequestRoomShareCardGenerated,
                "GaldeVo Connect Share Card",
                generatedUtc,
                request.RequestId,
                ApprovalDecision.NotRequired,
                $"Local {format} share card generated; it was not uploaded.",
                "Private owner notes were excluded.",
                new Dictionary<string, string> { ["fileName"] = fileName }),
            cancellationToken).ConfigureAwait(false);
        // ShareCardId is a fresh GUID on each call and is not derived from the file name.
        return new RequestRoomShareCard
        {
            ShareCardId = $"card-{Guid.NewGuid():N}",
            RequestId = request.RequestId,
            RoomId = room.RoomId,
            ScenarioKey = request.ScenarioKey,
            Title = room.Title,
            Format = format,
            FileName = fileName,
            LocalPath = localPath,
            GeneratedUtc = generatedUtc,
            DecisionSummary = decisionSummary,
            RuntimeEffect = request.RuntimeEffect,
            BoundarySummary = request.SafetyBoundarySummary,
            ShareText = shareText,
            HtmlPreview = htmlPreview,
            BoundaryItems = BoundaryItems
        };
    }

    public async Task<ShareableRequestExplanation> GenerateExplanationAsync(
        string requestId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        var request = await RequireRequestAsync(requestId, cancellationToken).ConfigureAwait(false);
        // Unlike the share card, the explanation reads only the request status and never looks at
        // room receipts.
        var decision = request.Status == AgentInboxRequestStatus.Pending
            ? "No decision has been recorded yet."
            : $"The owner's local decision: {request.Status}.";
        // The explanation parts are joined with single spaces and no added punctuation, so each
        // summary's own ending separates the sentences.
        return new ShareableRequestExplanation
        {
            ExplanationId = $"explanation-{Guid.NewGuid():N}",
            RequestId = request.RequestId,
            ScenarioKey = request.ScenarioKey,
            ExplanationText = $"{request.RequestedBy} asked GaldeVo Connect for \"{request.RequestType}\": {request.ScopeSummary} {decision} {request.RuntimeEffect} {request.SafetyBoundarySummary}",
            GeneratedUtc = generatedUtc,
            RuntimeEffect = request.RuntimeEffect
        };
    }

    public async Task<IReadOnlyList<ComfortCheckItem>> GetComfortChecklistAsync(
        string requestId,
        CancellationToken cancellationToken = default)
    {
        var request = await RequireRequestAsync(requestId, cancellationToken).ConfigureAwait(false);
        // Four items in a fixed order, with fixed CheckIds. Only the first, third and fourth
        // evidence statements come from the request.
        return
        [
            new() { CheckId = "preview-request", Label = "I understand this is a preview request.", EvidenceStatement = $"{request.RequestType}: {request.ScopeSummary}" },
            new() { CheckId = "mock-grant-only", Label = "I understand approval records a mock grant only.", EvidenceStatement = "No grant of endpoint access is recorded." },
            new() { CheckId = "runtime-disabled", Label = "I understand runtime endpoint access stays disabled.", EvidenceStatement = request.SafetyBoundarySummary },
            new() { CheckId = "no-runtime-action", Label = "I understand no request runs after my decision.", EvidenceStatement = request.RuntimeEffect }
        ];
    }

    /// <summary>
    /// Without a request id every step is ready to start; with one, each step reads Done once the
    /// request, its room, its decision and a share card exist.
    /// </summary>
    public async Task<FirstRunDemoSnapshot> GetFirstRunDemoSnapshotAsync(
        string? requestId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        // A blank id skips the lookup. An unknown id also yields null here rather than throwing,
        // so both cases show every step as Ready.
        var request = string.IsNullOrWhiteSpace(requestId)
            ? null
            : await inboxService.GetByRequestIdAsync(requestId, cancellationToken).ConfigureAwait(false);
        // Rooms are listed only when a request was found, because && short-circuits.
        var roomOpened = request is not null
            && (await requestRoomService.ListAsync(cancellationToken).ConfigureAwait(false)).Any(room => room.RequestId == request.RequestId);
        // The "*.*" suffix matches both .md and .html cards, so a card in either format completes
        // the step.
        var shareCardMade = request is not null
            && fileSystem.ListFiles(Path.Combine(pathProvider.GetRootDirectory(), ShareCardDirectoryName), $"galdevo-share-card-{request.RequestId}-*.*").Count > 0;
        return new FirstRunDemoSnapshot
        {
            DemoId = "first-run-demo",
            AppVersion = AppSettings.CurrentVersion,
            GeneratedUtc = generatedUtc,
            Summary = "Create a safe mock request, read its local request room, decide it and make a share card. Nothing leaves this computer.",
            CurrentRequestId = request?.RequestId ?? string.Empty,
            Steps =
            [
                Step(1, "create-request", "Create a safe demo request", "A demo agent asks for a localhost health check preview.", request is not null, "Start the demo."),
                Step(2, "open-room", "Read the local request room", "The room explains the request in plain language.", roomOpened, "Open Requests and select the demo request."),
                Step(3, "decide", "Approve or deny the mock request", "A decision records a mock grant or a denial only.", request is not null && request.Status != AgentInboxRequestStatus.Pending, "Complete the comfort check, then approve or deny."),
                Step(4, "share-card", "Generate a local share card", "The card stays on this computer.", shareCardMade, "Generate a share card.")
            ]
        };
    }

    /// <summary>
    /// A Done step replaces its next action with a fixed message, so the hint for that step is
    /// shown only while it is Ready.
    /// </summary>
    private static FirstRunDemoStep Step(int number, string id, string title, string description, bool done, string nextSafeAction) =>
        new()
        {
            StepId = id,
            StepNumber = number,
            Title = title,
            Description = description,
            Status = done ? "Done" : "Ready",
            NextSafeAction = done ? "Nothing more to do here." : nextSafeAction
        };

    /// <summary>
    /// A null result from the inbox becomes KeyNotFoundException, so callers never get a null
    /// request.
    /// </summary>
    private async Task<AgentInboxRequest> RequireRequestAsync(string requestId, CancellationToken cancellationToken) =>
        await inboxService.GetByRequestIdAsync(requestId, cancellationToken).ConfigureAwait(false)
        ?? throw new KeyNotFoundException($"Agent inbox request '{requestId}' was not found.");
}
