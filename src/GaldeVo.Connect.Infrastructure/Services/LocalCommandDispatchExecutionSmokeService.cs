using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Runs the planning chain for one requested action and then its execution, so the installed app
/// can show and export what the owner-local dispatch did. Export writes the evidence to an
/// app-local JSON file.
/// </summary>
public sealed class LocalCommandDispatchExecutionSmokeService : ILocalCommandDispatchExecutionSmokeService
{
    private readonly ILocalCommandPlannerRecordSmokeService plannerRecordSmokeService;
    private readonly ILocalCommandDispatchExecutionService executionService;
    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;

    public LocalCommandDispatchExecutionSmokeService(
        ILocalCommandPlannerRecordSmokeService plannerRecordSmokeService,
        ILocalCommandDispatchExecutionService executionService,
        IAppDataPathProvider pathProvider,
        IFileSystem fileSystem)
    {
        this.plannerRecordSmokeService = plannerRecordSmokeService;
        this.executionService = executionService;
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
    }

    /// <summary>
    /// This is a separate folder from the planner record smoke evidence, so the two kinds of export
    /// never share a directory.
    /// </summary>
    public string GetEvidenceDirectory() =>
        Path.Combine(pathProvider.GetRootDirectory(), "evidence", "command-dispatch-execution");

    public async Task<LocalCommandDispatchExecutionEvidence> BuildAsync(
        string planJson,
        string requestedActionId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        // Execution takes the eligibility evidence that planning produced, so planning always runs
        // first, with the same plan JSON, action id and timestamp.
        var planning = await plannerRecordSmokeService
            .BuildAsync(planJson, requestedActionId, generatedUtc, cancellationToken)
            .ConfigureAwait(false);
        // The plan JSON and action id go to execution again instead of being read back from the
        // planning evidence.
        return await executionService
            .ExecuteAsync(planJson, planning.DispatchEligibilityEvidence, requestedActionId, generatedUtc, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Blocked evidence is written too, so the file shows why execution was refused.
    /// </summary>
    public async Task<LocalCommandDispatchExecutionExportResult> ExportAsync(
        string planJson,
        string requestedActionId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        var packet = await BuildAsync(planJson, requestedActionId, generatedUtc, cancellationToken).ConfigureAwait(false);
        var directory = GetEvidenceDirectory();
        // The name comes from generatedUtc converted to UTC, down to the millisecond. Two exports
        // with the same generatedUtc therefore get the same file name.
        var fileName = $"local-command-dispatch-execution-{generatedUtc.UtcDateTime:yyyyMMddTHHmmssfffZ}.json";
        var path = Path.Combine(directory, fileName);
        // The writer is shared with the planner smoke service. The returned hash is the lower-case
        // hex SHA-256 of exactly the serialized bytes passed in.
        var sha256 = await LocalCommandPlannerRecordSmokeService.WriteEvidenceAsync(
            fileSystem,
            path,
            JsonSerializer.SerializeToUtf8Bytes(packet, GaldeVoJsonContext.Default.LocalCommandDispatchExecutionEvidence),
            cancellationToken).ConfigureAwait(false);
        return new LocalCommandDispatchExecutionExportResult
        {
            GeneratedUtc = generatedUtc,
            EvidencePath = path,
            EvidenceFileName = fileName,
            EvidenceSha256 = sha256,
            PacketAccepted = packet.IsAccepted,
            ExportTarget = LocalCommandDispatchExecutionExportTarget.Create(directory, fileName, path),
            PacketGeneratedUtc = packet.GeneratedUtc,
            Packet = packet
        };
    }
}
