using System.Security.Cryptography;
using System.Text;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Security;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Infrastructure.Settings;

namespace GaldeVo.Connect.Tests.Infrastructure.LocalActions;

public sealed class LocalCommandChainTests
{
    /// <summary>
    /// Two actions. Only list_windows has an executor lane; type-001 can be granted and found
    /// eligible but is refused at execution.
    /// </summary>
    private const string ListWindowsPlanJson = """
        {
          "planVersion": "1.1",
          "reviewedByOperator": true,
          "createdUtc": "2026-06-10T00:55:00Z",
          "actions": [
            { "actionId": "list-windows-001", "actionType": "list_windows", "reason": "Count the visible windows.", "parameters": {} },
            { "actionId": "type-001", "actionType": "type", "reason": "Type a test sentence.", "parameters": { "text": "Hello." } }
          ]
        }
        """;

    /// <summary>
    /// The services as the infrastructure registration composes them, over a temp app-data root.
    /// </summary>
    private sealed class Chain
    {
        /// <summary>
        /// Built in dependency order: the planner smoke needs the queue, records, eligibility,
        /// settings and permissions, and the dispatch smoke wraps the planner smoke.
        /// </summary>
        public Chain(TempAppData appData)
        {
            Settings = new JsonSettingsStore(appData.PathProvider, appData.FileSystem);
            Permissions = new PermissionManifestService(
                new JsonPermissionManifestStore(appData.PathProvider, appData.FileSystem), Settings, appData.AuditLog, appData.Clock);
            Queue = new LocalActionQueueService(new CommandExecutionGrantConsumptionService());
            PlannerRecords = new LocalCommandPlannerRecordService(new LocalCommandPlanningBoundaryService(), new LocalCommandStepEvidenceService());
            Eligibility = new LocalCommandDispatchEligibilityService();
            Execution = new LocalCommandDispatchExecutionService(new ProcessDesktopObservationProvider());
            PlannerSmoke = new LocalCommandPlannerRecordSmokeService(
                Queue, PlannerRecords, Eligibility, Settings, Permissions, appData.PathProvider, appData.FileSystem);
            DispatchSmoke = new LocalCommandDispatchExecutionSmokeService(PlannerSmoke, Execution, appData.PathProvider, appData.FileSystem);
        }

        public JsonSettingsStore Settings { get; }
        public PermissionManifestService Permissions { get; }
        public LocalActionQueueService Queue { get; }
        public LocalCommandPlannerRecordService PlannerRecords { get; }
        public LocalCommandDispatchEligibilityService Eligibility { get; }
        public LocalCommandDispatchExecutionService Execution { get; }
        public LocalCommandPlannerRecordSmokeService PlannerSmoke { get; }
        public LocalCommandDispatchExecutionSmokeService DispatchSmoke { get; }

        /// <summary>
        /// Binds the command gate in settings and has the owner approve a command grant for the action.
        /// </summary>
        public async Task<(AppSettings Settings, LocalPermissionGrant Grant)> ApproveAsync(string actionId)
        {
            var gate = new AppSettings
            {
                CommandExecutionGateEnabled = true,
                CommandExecutionStatus = CommandExecutionCapabilityPreferenceEvidence.ScopedGateStatus,
                CommandExecutionGateStatus = CommandExecutionCapabilityPreferenceEvidence.ScopedGateStatus,
                CommandExecutionGateLoadSessionId = "load-1",
                CommandExecutionGateWikiRootId = "wiki-1",
                CommandExecutionGateUpdatedUtc = new DateTimeOffset(2026, 6, 10, 0, 0, 0, TimeSpan.Zero)
            };
            // The receipt is computed from the gate settings before the receipt field is set, then
            // stored with them; the request below cites that same receipt.
            var receipt = CommandExecutionGateBindingEvidence.CreateReceiptSha256(gate);
            var settings = gate with { CommandExecutionGateReceiptSha256 = receipt };
            await Settings.SaveAsync(settings);
            // The load-session and wiki-root ids must match the ones saved in the gate settings.
            var request = await Permissions.CreateCommandExecutionRequestAsync("load-1", "wiki-1", actionId, receipt, "Agent");
            await Permissions.SubmitDecisionAsync(request.RequestId, ApprovalDecision.Approved, "owner");
            // Picks the grant made from this request only, so grants from earlier ApproveAsync
            // calls in the same test are ignored.
            return (settings, Assert.Single(await Permissions.ListApprovedGrantsAsync(), grant => grant.RequestId == request.RequestId));
        }
    }

    /// <summary>
    /// Lowercase hex, the form the services' hashes are compared against.
    /// </summary>
    private static string Sha256(byte[] content) => Convert.ToHexString(SHA256.HashData(content)).ToLowerInvariant();

    [Fact]
    public void QueuedPlanIsValidatedAndItsReceiptCarriesThePlanHash()
    {
        var queue = new LocalActionQueueService(new CommandExecutionGrantConsumptionService());
        var now = DateTimeOffset.UtcNow;
        var sample = queue.GetSamplePlanJson(now);

        var receipt = queue.BuildReceipt(sample, now);

        Assert.True(receipt.ValidationResult.Valid);
        // The sample plan is valid but carries a warning that it is not marked as reviewed.
        Assert.Contains(receipt.ValidationResult.Warnings, warning => warning.Contains("not marked as reviewed", StringComparison.Ordinal));
        // The hash covers the exact UTF-8 bytes of the JSON text with no normalising, so a single
        // trailing space yields a different hash.
        Assert.Equal(Sha256(Encoding.UTF8.GetBytes(sample)), receipt.PlanSha256);
        Assert.NotEqual(receipt.PlanSha256, queue.BuildReceipt(sample + " ", now).PlanSha256);
        // A receipt built without settings or a grant never accepts a grant binding.
        Assert.False(receipt.GrantBindingEvidence.IsAccepted);
        Assert.Contains("type-001", sample, StringComparison.Ordinal);
    }

    [Fact]
    public void PlanWithUnlistedDuplicateOrSecretActionsIsRefused()
    {
        var queue = new LocalActionQueueService(new CommandExecutionGrantConsumptionService());
        var plan = """
            { "actions": [
              { "actionId": "a-1", "actionType": "run_shell", "reason": "Clean up." },
              { "actionId": "a-1", "actionType": "type", "reason": "" },
              { "actionId": "a-2", "actionType": "type", "reason": "Type password=hunter2 please." } ] }
            """;

        // One call reports every problem instead of stopping at the first.
        var result = queue.ValidatePlan(plan, DateTimeOffset.UtcNow);

        Assert.False(result.Valid);
        Assert.Contains(result.Errors, error => error.Contains("'run_shell' is not in the local action allowlist", StringComparison.Ordinal));
        Assert.Contains(result.Errors, error => error.Contains("'a-1' appears more than once", StringComparison.Ordinal));
        // "Action 2" is the 1-based position of the entry whose reason is empty.
        Assert.Contains(result.Errors, error => error.StartsWith("Action 2: a reason is required", StringComparison.Ordinal));
        // Only the third action holds secret-like text, so there is a single redaction hit.
        Assert.Single(result.RedactionHits);
        // Text that is not JSON gives an invalid result instead of throwing.
        Assert.False(queue.ValidatePlan("not json", DateTimeOffset.UtcNow).Valid);
    }

    [Fact]
    public async Task ApprovedListWindowsActionIsPlannedFoundEligibleExecutedAndItsEvidenceExported()
    {
        using var appData = new TempAppData();
        var chain = new Chain(appData);
        var (settings, grant) = await chain.ApproveAsync("list-windows-001");
        // One timestamp is shared by every step so their evidence lines up.
        var now = appData.Clock.UtcNow();

        var receipt = chain.Queue.BuildCommandExecutionReceipt(ListWindowsPlanJson, now, settings, grant, "list-windows-001");
        var record = chain.PlannerRecords.Build(receipt, "list-windows-001");
        var eligibility = chain.Eligibility.Build(record, "list-windows-001");
        // ExportAsync runs the whole chain again from the plan JSON, apart from the objects built
        // above, and finds the grant through the permission service.
        var export = await chain.DispatchSmoke.ExportAsync(ListWindowsPlanJson, "list-windows-001", now);

        Assert.True(receipt.GrantBindingEvidence.IsAccepted, string.Join(" | ", receipt.GrantBindingEvidence.Findings));
        Assert.True(record.IsAccepted, string.Join(" | ", record.Findings));
        Assert.True(eligibility.IsAccepted, string.Join(" | ", eligibility.Findings));
        Assert.True(export.PacketAccepted, string.Join(" | ", export.Packet.Findings));
        Assert.True(export.Packet.CommandDispatchExecuted);
        Assert.Equal("list_windows", export.Packet.ExecutionLane);
        Assert.Equal(grant.GrantId, export.Packet.GrantId);
        // The reported evidence hash must match the bytes actually written to disk.
        Assert.Equal(Sha256(await File.ReadAllBytesAsync(export.EvidencePath)), export.EvidenceSha256);
        Assert.StartsWith(chain.DispatchSmoke.GetEvidenceDirectory(), export.EvidencePath, StringComparison.Ordinal);
        Assert.True((await chain.PlannerSmoke.ExportAsync(ListWindowsPlanJson, "list-windows-001", now)).PacketAccepted);
    }

    [Fact]
    public async Task CommandWithoutGrantOrWithRevokedGrantIsRefusedAndNothingRuns()
    {
        using var appData = new TempAppData();
        var chain = new Chain(appData);
        var now = appData.Clock.UtcNow();

        // Before any approval there is no grant, so the planner smoke refuses.
        var missing = await chain.PlannerSmoke.BuildAsync(ListWindowsPlanJson, "list-windows-001", now);
        var (_, grant) = await chain.ApproveAsync("list-windows-001");
        // Revoking after approval leaves a grant that exists but is no longer active.
        await chain.Permissions.RevokeGrantAsync(grant.GrantId, "owner");
        var revoked = await chain.DispatchSmoke.BuildAsync(ListWindowsPlanJson, "list-windows-001", appData.Clock.UtcNow());

        Assert.False(missing.IsAccepted);
        Assert.Contains("Installed-app command planner smoke blocked: active command execution grant is required for the requested action identity.", missing.Findings);
        Assert.False(revoked.IsAccepted);
        Assert.False(revoked.CommandDispatchExecuted);
        // The refusal comes before any desktop observation is attempted.
        Assert.False(revoked.DesktopWindowObservation.ObservationAttempted);
        Assert.Contains(
            "Command execution grant consumption blocked: grant is no longer active.",
            revoked.DispatchEligibilityEvidence.PlannerRecord.CommandStepEvidence.PlanningBoundaryEvidence.GrantBindingEvidence.GrantConsumptionEvidence.Findings);
    }

    [Fact]
    public async Task EligibleCommandIsRefusedWhenThePlanChangedOrItsTypeHasNoExecutorLane()
    {
        using var appData = new TempAppData();
        var chain = new Chain(appData);
        var (settings, listGrant) = await chain.ApproveAsync("list-windows-001");
        var (_, typeGrant) = await chain.ApproveAsync("type-001");
        var now = appData.Clock.UtcNow();
        // Builds eligibility through the same receipt, planner-record and eligibility steps for a
        // given grant and action.
        LocalCommandDispatchEligibilityEvidence Eligible(LocalPermissionGrant grant, string actionId) =>
            chain.Eligibility.Build(
                chain.PlannerRecords.Build(chain.Queue.BuildCommandExecutionReceipt(ListWindowsPlanJson, now, settings, grant, actionId), actionId),
                actionId);

        // Editing the reason text changes the plan's hash, so eligibility built over the original
        // plan no longer matches.
        var edited = await chain.Execution.ExecuteAsync(
            ListWindowsPlanJson.Replace("Count the visible windows.", "Count them.", StringComparison.Ordinal),
            Eligible(listGrant, "list-windows-001"),
            "list-windows-001",
            now);
        // type-001 is granted and eligible; it is refused only at execution.
        var typeEligibility = Eligible(typeGrant, "type-001");
        var typed = await chain.Execution.ExecuteAsync(ListWindowsPlanJson, typeEligibility, "type-001", now);

        Assert.False(edited.IsAccepted);
        Assert.Contains("Owner-local command dispatch execution blocked: source plan SHA-256 does not match dispatch eligibility.", edited.Findings);
        Assert.True(typeEligibility.IsAccepted);
        Assert.False(typed.IsAccepted);
        Assert.Contains("Owner-local command dispatch execution blocked: selected action type does not have an implemented executor lane.", typed.Findings);
        Assert.False(typed.DesktopWindowObservation.ObservationAttempted);
    }
}
