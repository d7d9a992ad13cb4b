using System.Security.Cryptography;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Runs the installed app's whole planning chain for one requested action: the stored settings and
/// the owner's command grant for that action bind the queue receipt, which becomes the planner
/// record and its dispatch eligibility. Export writes the evidence to an app-local JSON file.
/// </summary>
public sealed class LocalCommandPlannerRecordSmokeService : ILocalCommandPlannerRecordSmokeService
{
    private readonly ILocalActionQueueService queueService;
    private readonly ILocalCommandPlannerRecordService plannerRecordService;
    private readonly ILocalCommandDispatchEligibilityService eligibilityService;
    private readonly ISettingsStore settingsStore;
    private readonly IPermissionManifestService permissionService;
    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;

    public LocalCommandPlannerRecordSmokeService(
        ILocalActionQueueService queueService,
        ILocalCommandPlannerRecordService plannerRecordService,
        ILocalCommandDispatchEligibilityService eligibilityService,
        ISettingsStore settingsStore,
        IPermissionManifestService permissionService,
        IAppDataPathProvider pathProvider,
        IFileSystem fileSystem)
    {
        this.queueService = queueService;
        this.plannerRecordService = plannerRecordService;
        this.eligibilityService = eligibilityService;
        this.settingsStore = settingsStore;
        this.permissionService = permissionService;
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
    }

    public string GetEvidenceDirectory() =>
        Path.Combine(pathProvider.GetRootDirectory(), "evidence", "command-planner-record-smoke");

    public async Task<LocalCommandPlannerRecordSmokeEvidence> BuildAsync(
        string planJson,
        string requestedActionId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        var settings = await settingsStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        var grant = await FindGrantAsync(requestedActionId, cancellationToken).ConfigureAwait(false);
        // A missing grant flows on as null; the grant consumption and smoke evidence report it.
        var receipt = queueService.BuildCommandExecutionReceipt(planJson, generatedUtc, settings, grant!, requestedActionId);
        var plannerRecord = plannerRecordService.Build(receipt, requestedActionId);
        return LocalCommandPlannerRecordSmokeEvidence.Create(
            generatedUtc,
            requestedActionId,
            grant,
            receipt,
            plannerRecord,
            eligibilityService.Build(plannerRecord, requestedActionId));
    }

    /// <summary>
    /// Blocked evidence is written too, so the file shows why planning was refused.
    /// </summary>
    public async Task<LocalCommandPlannerRecordSmokeExportResult> ExportAsync(
        string planJson,
        string requestedActionId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        var packet = await BuildAsync(planJson, requestedActionId, generatedUtc, cancellationToken).ConfigureAwait(false);
        var directory = GetEvidenceDirectory();
        var fileName = $"local-command-planner-record-smoke-{generatedUtc.UtcDateTime:yyyyMMddTHHmmssfffZ}.json";
        var path = Path.Combine(directory, fileName);
        var sha256 = await WriteEvidenceAsync(
            fileSystem,
            path,
            JsonSerializer.SerializeToUtf8Bytes(packet, GaldeVoJsonContext.Default.LocalCommandPlannerRecordSmokeEvidence),
            cancellationToken).ConfigureAwait(false);
        return new LocalCommandPlannerRecordSmokeExportResult
        {
            EvidencePath = path,
            EvidenceSha256 = sha256,
            PacketAccepted = packet.IsAccepted,
            ExportTarget = new LocalCommandPlannerRecordSmokeExportTarget
            {
                FilePattern = "local-command-planner-record-smoke-*.json"
            },
            Packet = packet
        };
    }

    /// <summary>
    /// Writes the evidence bytes and returns their lower-case hex SHA-256.
    /// </summary>
    internal static async Task<string> WriteEvidenceAsync(IFileSystem fileSystem, string path, byte[] content, CancellationToken cancellationToken)
    {
        await using (var stream = fileSystem.OpenCreate(path))
        {
            await stream.WriteAsync(content, cancellationToken).ConfigureAwait(false);
        }

        return Convert.ToHexString(SHA256.HashData(content)).ToLowerInvariant();
    }

    /// <summary>
    /// The latest approved command-execution grant whose scope names this action. Revoked and
    /// expired grants are kept, so the consumption check reports them instead of a missing grant.
    /// </summary>
    private async Task<LocalPermissionGrant?> FindGrantAsync(string requestedActionId, CancellationToken cancellationToken)
    {
        var actionId = requestedActionId?.Trim() ?? string.Empty;
        var grants = await permissionService.ListApprovedGrantsAsync(cancellationToken).ConfigureAwait(false);
        return grants
            .Where(grant => string.Equals(grant.RequestType, PermissionRequestTypes.CommandExecution, StringComparison.Ordinal)
                && grant.Scope is CommandExecutionScope scope
                && string.Equals(scope.ActionId, actionId, StringComparison.Ordinal))
            .OrderByDescending(grant => grant.ApprovedUtc)
            .FirstOrDefault();
    }
}
