using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Seeds the Scenario Lab's deterministic local scenarios through the real permission and
/// governance services: pending preview requests, an approved mock grant, and a blocked write to a
/// protected governance anchor that lands in the human review queue. No scenario reads a folder,
/// fetches localhost or writes the anchor.
/// </summary>
public sealed class ScaffoldScenarioService : IScaffoldScenarioService
{
    private const string RequestedBy = "GaldeVo Connect Scenario Lab";

    private static readonly IReadOnlyList<ScaffoldScenarioDefinition> Scenarios =
    [
        new() { ScenarioKey = "baseline-demo", Title = "Baseline", Description = "Creates a pending folder-read and a pending localhost-fetch preview request." },
        new() { ScenarioKey = "approval-demo", Title = "Approval", Description = "Creates a localhost-fetch preview request and approves it as a mock grant." },
        new() { ScenarioKey = "governance-block-demo", Title = "Governance block", Description = "Attempts a write to .uai/totem.uai; the guard blocks it and queues a talk-back request for review." }
    ];

    private readonly IPermissionManifestService permissionService;
    private readonly IGovernanceAnchorGuard governanceAnchorGuard;
    private readonly IAppDataPathProvider pathProvider;
    private readonly IAuditLog auditLog;
    private readonly IUtcClock clock;

    public ScaffoldScenarioService(
        IPermissionManifestService permissionService,
        IGovernanceAnchorGuard governanceAnchorGuard,
        IAppDataPathProvider pathProvider,
        IAuditLog auditLog,
        IUtcClock clock)
    {
        this.permissionService = permissionService;
        this.governanceAnchorGuard = governanceAnchorGuard;
        this.pathProvider = pathProvider;
        this.auditLog = auditLog;
        this.clock = clock;
    }

    public IReadOnlyList<ScaffoldScenarioDefinition> ListScenarios() => Scenarios;

    /// <summary>
    /// An unknown key throws before anything is written. The audit summaries are those of the
    /// events the run appended.
    /// </summary>
    public async Task<ScaffoldScenarioRunResult> RunAsync(string scenarioKey, CancellationToken cancellationToken = default)
    {
        // Keys match exactly and case-sensitively. An unknown key throws before the clock is read
        // or any service is called.
        if (!Scenarios.Any(scenario => scenario.ScenarioKey == scenarioKey))
        {
            throw new ArgumentException($"Unknown scaffold scenario '{scenarioKey}'.", nameof(scenarioKey));
        }

        var startedUtc = clock.UtcNow();
        // Events already logged at or after startedUtc are recorded first. The later listing then
        // keeps only events added during the run, including any that another writer appended
        // meanwhile.
        var earlierEventIds = (await auditLog.ListAsync(fromUtc: startedUtc, cancellationToken: cancellationToken).ConfigureAwait(false))
            .Select(auditEvent => auditEvent.EventId)
            .ToHashSet();
        var requestIds = new List<string>();
        var talkBackIds = new List<string>();
        switch (scenarioKey)
        {
            case "baseline-demo":
                // Both requests are left pending; no decision is submitted.
                requestIds.Add((await permissionService.CreateFolderReadRequestAsync(pathProvider.GetDocumentsDirectory(), RequestedBy, cancellationToken).ConfigureAwait(false)).RequestId);
                requestIds.Add((await permissionService.CreateLocalhostFetchRequestAsync("localhost", 8080, "/health", RequestedBy, cancellationToken).ConfigureAwait(false)).RequestId);
                break;
            case "approval-demo":
                var request = await permissionService.CreateLocalhostFetchRequestAsync("127.0.0.1", 8080, "/health", RequestedBy, cancellationToken).ConfigureAwait(false);
                await permissionService.SubmitDecisionAsync(request.RequestId, ApprovalDecision.Approved, RequestedBy, cancellationToken).ConfigureAwait(false);
                requestIds.Add(request.RequestId);
                break;
            // Because the key was validated above, this branch runs only for
            // "governance-block-demo".
            default:
                var validation = await governanceAnchorGuard.ValidateWriteAttemptAsync(
                    Path.Combine(pathProvider.GetRootDirectory(), ".uai", "totem.uai"),
                    "Scenario Lab governance block demo",
                    "Overwrite protected anchor totem.uai",
                    cancellationToken).ConfigureAwait(false);
                // The guard may return no talk-back request. In that case TalkBackRequestIds stays
                // empty.
                if (validation.TalkBackRequest is not null)
                {
                    talkBackIds.Add(validation.TalkBackRequest.TalkBackRequestId);
                }

                break;
        }

        // The summaries keep the audit log's own order.
        var auditSummaries = (await auditLog.ListAsync(fromUtc: startedUtc, cancellationToken: cancellationToken).ConfigureAwait(false))
            .Where(auditEvent => !earlierEventIds.Contains(auditEvent.EventId))
            .Select(auditEvent => $"{auditEvent.EventType}: {auditEvent.ScopeSummary}")
            .ToList();
        return new ScaffoldScenarioRunResult
        {
            ScenarioKey = scenarioKey,
            CompletedUtc = clock.UtcNow(),
            CreatedRequestIds = requestIds,
            AuditSummaries = auditSummaries,
            TalkBackRequestIds = talkBackIds
        };
    }
}
