using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Builds the public site handoff readiness snapshot from the local inbox, request rooms and tray
/// status. Nothing is fetched: the site, localhost and the runtime are never contacted, so the
/// handoff stays ready for copy review only.
/// </summary>
public sealed class HandoffReadinessService : IHandoffReadinessService
{
    private readonly IAgentInboxService inboxService;
    private readonly IRequestRoomService requestRoomService;
    private readonly ITrayStatusService trayStatusService;
    private readonly IAgentInboxScenarioCatalog scenarioCatalog;

    public HandoffReadinessService(
        IAgentInboxService inboxService,
        IRequestRoomService requestRoomService,
        ITrayStatusService trayStatusService,
        IAgentInboxScenarioCatalog scenarioCatalog)
    {
        this.inboxService = inboxService;
        this.requestRoomService = requestRoomService;
        this.trayStatusService = trayStatusService;
        this.scenarioCatalog = scenarioCatalog;
    }

    public async Task<HandoffReadinessSnapshot> CreateSnapshotAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        if (generatedUtc.Offset != TimeSpan.Zero)
        {
            throw new ArgumentException("Handoff readiness timestamps must use UTC offsets.", nameof(generatedUtc));
        }

        var pending = await inboxService.ListPendingAsync(cancellationToken).ConfigureAwait(false);
        var rooms = await requestRoomService.ListAsync(cancellationToken).ConfigureAwait(false);
        var tray = await trayStatusService.GetSnapshotAsync(cancellationToken).ConfigureAwait(false);
        // A room counts as snoozed while its snooze end lies after the snapshot time; every other
        // pending room is open.
        var snoozed = rooms.Count(room => room.SnoozedUntilUtc > generatedUtc);
        var open = rooms.Count(room => room.Status == AgentInboxRequestStatus.Pending && !(room.SnoozedUntilUtc > generatedUtc));
        return new HandoffReadinessSnapshot
        {
            SnapshotId = $"handoff-readiness-{generatedUtc:yyyyMMddHHmmss}",
            AppVersion = AppSettings.CurrentVersion,
            GeneratedUtc = generatedUtc,
            PendingMockRequestCount = pending.Count,
            OpenRequestRoomCount = open,
            SnoozedRequestRoomCount = snoozed,
            DecisionReceiptCount = rooms.Sum(room => room.Receipts.Count),
            TrayStatusSummary = $"{tray.StatusLabel}.",
            RequestRoomReadinessSummary = $"{rooms.Count} local request room(s): {open} open, {snoozed} snoozed. Rooms stay on this computer.",
            DemoUris = scenarioCatalog.ListScenarios().Select(scenario => new PublicSiteDemoUri
            {
                ScenarioKey = scenario.ScenarioKey,
                Label = scenario.Title,
                ProtocolUri = $"galdevo-connect://preview/request?scenario={scenario.ScenarioKey}",
                ExpectedResult = $"A pending preview request appears in {scenario.UiDestination}.",
                SafetyBoundary = scenario.SafetyBoundarySummary
            }).ToList(),
            DisabledRuntimeCapabilities =
            [
                Disabled("runtime-endpoint-access", "Runtime endpoint access", "Any endpoint call from the desktop app."),
                Disabled("localhost-fetch", "Localhost fetch", "Any fetch of a local service."),
                Disabled("command-execution", "Command execution", "Any command started for an agent."),
                Disabled("mcp-relay", "MCP relay", "Any live MCP relay."),
                Disabled("tunnel", "Tunnel", "Any tunnel to this computer.")
            ],
            ReleaseReadinessCategories =
            [
                new() { CategoryId = "copy-review", DisplayName = "Public site copy review", Status = "Ready for copy review", EvidenceSummary = "Demo URIs and guardrails come from local constants." },
                new() { CategoryId = "windows-validation", DisplayName = "Windows build and manual validation", EvidenceSummary = "Build, tests, signing and clean-machine runs are not recorded." }
            ],
            CopyGuardrails =
            [
                new() { GuardrailId = "preview-only", UseCopy = "Preview requests are recorded locally.", AvoidCopy = "Agents can reach your computer.", Reason = "Runtime endpoint access is disabled." },
                new() { GuardrailId = "mock-grant", UseCopy = "Approval records a mock grant only.", AvoidCopy = "Approval grants access.", Reason = "No grant opens a runtime capability." }
            ]
        };
    }

    private static DisabledRuntimeCapabilityStatus Disabled(string id, string name, string failCondition) =>
        new() { CapabilityId = id, DisplayName = name, FailCondition = failCondition + " would fail this check." };
}
