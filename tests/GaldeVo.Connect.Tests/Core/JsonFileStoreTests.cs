using System.Diagnostics.CodeAnalysis;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Tests.Core;

public sealed class JsonFileStoreTests
{
    /// <summary>
    /// A fixed UTC instant, so the time-window filters and expiry times below come out the same on
    /// every run.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2025, 3, 4, 10, 0, 0, TimeSpan.Zero);

    [Fact]
    public async Task AuditLogWritesEventsAndReadsThemBackFiltered()
    {
        using var folder = new TempFolder();
        var path = folder.File("audit/audit-log.json");
        // Each append goes through a new instance on the same path, so the second write has to
        // keep the first event already in the file.
        await new JsonFileAuditLog(path).AppendAsync(AuditEvent.Create(AuditEventType.SettingsChanged, "owner", Now, details: new() { ["key"] = "value" }));
        await new JsonFileAuditLog(path).AppendAsync(AuditEvent.Create(AuditEventType.PermissionDecision, "owner", Now.AddMinutes(5), "req-1", ApprovalDecision.Approved));

        // A new instance holds nothing in memory, so every read below comes from the file.
        var reopened = new JsonFileAuditLog(path);
        var all = await reopened.ListAsync();
        var decisions = await reopened.ListAsync(AuditEventType.PermissionDecision);
        // The cut-off is Now+1 min, which lies between the events at Now and Now+5 min, so only
        // SettingsChanged is returned.
        var early = await reopened.ListAsync(toUtc: Now.AddMinutes(1));

        Assert.Equal([AuditEventType.SettingsChanged, AuditEventType.PermissionDecision], all.Select(item => item.EventType));
        Assert.Equal("value", all[0].Details["key"]);
        var decision = Assert.Single(decisions);
        Assert.Equal(("req-1", ApprovalDecision.Approved), (decision.RequestId, decision.Decision));
        Assert.Equal(AuditEventType.SettingsChanged, Assert.Single(early).EventType);
        Assert.Contains("PermissionDecision", await reopened.ExportJsonAsync());
    }

    [Fact]
    public async Task AgentInboxCreatesDecidesExpiresAndReadsBack()
    {
        using var folder = new TempFolder();
        var path = folder.File("agent-inbox.json");
        var inbox = new JsonFileAgentInboxService(path, new OneScenarioCatalog());
        var approved = await inbox.CreateFromScenarioAsync("health", "Demo Agent", AgentInboxRequestSource.Demo, Now);
        var stale = await inbox.CreateFromScenarioAsync("health", "Dashboard", AgentInboxRequestSource.Local, Now.AddMinutes(1));
        await inbox.SubmitDecisionAsync(approved.RequestId, AgentInboxRequestDecision.Approve, "owner", Now.AddMinutes(2), "looks fine");

        var reopened = new JsonFileAgentInboxService(path, new OneScenarioCatalog());
        // The approved request's expiry is its creation plus two hours, so at Now+3h only the
        // request still pending is expired and counted.
        var expired = await reopened.ExpirePendingAsync(Now.AddHours(3));
        var decided = await reopened.GetByRequestIdAsync(approved.RequestId);

        Assert.NotNull(decided);
        Assert.Equal((AgentInboxRequestStatus.Approved, "owner", "looks fine"), (decided.Status, decided.DecisionBy, decided.DecisionNote));
        Assert.Equal(Now.AddHours(2), decided.ExpiresUtc);
        Assert.Equal(1, expired);
        Assert.Equal(AgentInboxRequestStatus.Expired, (await reopened.GetByRequestIdAsync(stale.RequestId))!.Status);
        Assert.Empty(await reopened.ListPendingAsync());
        // Once a request has expired, any later decision on it throws.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            reopened.SubmitDecisionAsync(stale.RequestId, AgentInboxRequestDecision.Deny, "owner", Now.AddHours(4)));
        await Assert.ThrowsAsync<ArgumentException>(() =>
            reopened.CreateFromScenarioAsync("missing", "Demo Agent", AgentInboxRequestSource.Demo, Now));
        // Only the request created with the Demo source is cleared, so the Local one is the single
        // request left.
        Assert.Equal(1, await reopened.ClearDemoRequestsAsync("owner", Now.AddHours(5)));
        Assert.Equal(stale.RequestId, Assert.Single(await reopened.ListAllAsync()).RequestId);
    }

    private sealed class OneScenarioCatalog : IAgentInboxScenarioCatalog
    {
        private static readonly AgentInboxScenario Health = new()
        {
            ScenarioKey = "health",
            Title = "Health check",
            Explanation = "Checks a local endpoint.",
            RequestType = "localhost.fetch",
            ScopeSummary = "localhost:8080/health",
            RuntimeEffect = "None. Preview request only.",
            UiDestination = "ApprovalQueue",
            AuditMetadata = new Dictionary<string, string>(),
            SafetyBoundarySummary = "Runtime endpoint access remains disabled.",
        };

        public IReadOnlyList<AgentInboxScenario> ListScenarios() => [Health];

        public bool TryGetScenario(string scenarioKey, [MaybeNullWhen(false)] out AgentInboxScenario scenario)
        {
            // With MaybeNullWhen(false), returning false means scenario is null, so null! only
            // silences the compiler.
            scenario = scenarioKey == Health.ScenarioKey ? Health : null!;
            return scenario is not null;
        }
    }
}
