using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Writes the conversion plan: every safetensors import in the registry with whether its stored
/// snapshot is verified and healthy enough for a sandboxed conversion, and every framework,
/// source-repository or archive file intake refused, which only a sandbox may turn into GGUF or
/// ONNX. The plan is evidence only; nothing is converted or run.
/// </summary>
public sealed class LocalModelConversionPlanService : ILocalModelConversionPlanService
{
    private static readonly LocalModelConversionBoundary Boundary = new();
    private readonly IFileSystem fileSystem;
    private readonly ILocalModelStoragePathService storagePaths;
    private readonly ILocalModelIntakeService intakeService;
    private readonly AtomicJsonFileStore<LocalModelConversionPlanDocument> store;

    public LocalModelConversionPlanService(IFileSystem fileSystem, ILocalModelStoragePathService storagePaths, ILocalModelIntakeService intakeService)
    {
        this.fileSystem = fileSystem;
        this.storagePaths = storagePaths;
        this.intakeService = intakeService;
        store = new AtomicJsonFileStore<LocalModelConversionPlanDocument>(fileSystem, GaldeVoJsonContext.Default.LocalModelConversionPlanDocument, () => new LocalModelConversionPlanDocument());
    }

    public LocalModelConversionBoundary GetBoundary() => Boundary;

    public string GetPlanPath() =>
        Path.Combine(storagePaths.GetModelStorageRootDirectory(), "Conversion", "local-model-conversion-plan.json");

    public Task<LocalModelConversionPlanDocument> LoadPlanAsync(CancellationToken cancellationToken = default) =>
        store.ReadAsync(GetPlanPath(), cancellationToken);

    public async Task<LocalModelConversionPlanDocument> BuildPlanAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        var registry = await intakeService.LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        var ledger = await intakeService.LoadIntakeLedgerAsync(cancellationToken).ConfigureAwait(false);
        var candidates = new List<LocalModelConversionCandidate>();
        foreach (var entry in registry.Entries.Where(entry => entry.Format == LocalModelArtifactFormat.Safetensors && entry.Status != LocalModelRegistryStatus.Tombstoned))
        {
            var health = await LocalModelStoredSnapshotReadinessEvidence.FromEntry(entry).ValidateAsync(
                intakeService.GetContentStoreDirectory(),
                fileSystem,
                (path, token) => LocalModelSidecarEvidence.ComputeSha256Async(fileSystem, path, token),
                LocalModelStoredSnapshotFindingStyle.Runtime,
                "Source snapshot healthy: stored safetensors artifact and sidecars match the registry entry.",
                cancellationToken).ConfigureAwait(false);
            var ready = entry.Status.HasVerifiedStoredSnapshot() && health.IsHealthy;
            candidates.Add(new LocalModelConversionCandidate
            {
                EntryId = entry.EntryId,
                Name = entry.Name,
                SourceFormat = entry.Format,
                SourceSha256 = entry.Sha256,
                RegistryStatus = entry.Status,
                StoredArtifactRelativePath = entry.StoredArtifactRelativePath,
                StoredLicenseSidecarSha256 = entry.StoredLicenseSidecarSha256,
                StoredInventorySidecarSha256 = entry.StoredInventorySidecarSha256,
                Readiness = ready ? LocalModelConversionReadiness.ReadyForSandboxedConversion : LocalModelConversionReadiness.Blocked,
                SourceSnapshotHealthy = health.IsHealthy,
                AllowedTargetFormats = Boundary.AllowedTargetFormats,
                RequiredEvidence = [Boundary.RequiredProofStatement],
                PlanReceiptSha256 = Sha256(string.Join('|', entry.EntryId, entry.Sha256, entry.StoredLicenseSidecarSha256, entry.StoredInventorySidecarSha256, ready)),
                Findings = ready ? health.Findings : [.. health.Findings, "Conversion blocked: the source must be a verified, healthy stored snapshot."]
            });
        }

        var blockedSources = ledger.Records
            .SelectMany(record => record.Candidates.Select(candidate => (Record: record, Candidate: candidate)))
            .Where(item => Boundary.SandboxRequiredSourceFormats.Contains(item.Candidate.Format.ToString(), StringComparer.Ordinal))
            .GroupBy(item => item.Candidate.RelativePath, StringComparer.OrdinalIgnoreCase)
            .Select(group => group.OrderBy(item => item.Record.GeneratedUtc).Last())
            .Select(item => new LocalModelConversionBlockedSource
            {
                Name = item.Candidate.Name,
                RelativePath = item.Candidate.RelativePath,
                SourceFormat = item.Candidate.Format,
                IntakeDecision = item.Candidate.Decision,
                IntakeDisposition = item.Candidate.Disposition,
                SourceIntakeRunId = item.Record.RunId,
                SourceIntakeGeneratedUtc = item.Record.GeneratedUtc,
                AllowedTargetFormats = Boundary.AllowedTargetFormats,
                BlockReceiptSha256 = Sha256(string.Join('|', item.Record.RunId, item.Candidate.RelativePath, item.Candidate.Format, item.Candidate.Disposition)),
                Findings = [Boundary.SandboxedFrameworkConversionStatement]
            })
            .ToList();
        var plan = new LocalModelConversionPlanDocument
        {
            GeneratedUtc = generatedUtc,
            Boundary = Boundary,
            RegistryEntryCount = registry.Entries.Count,
            SafetensorsImportCount = candidates.Count,
            IntakeLedgerRecordCount = ledger.Records.Count,
            Candidates = candidates,
            BlockedFrameworkSources = blockedSources,
            Findings = [Boundary.BoundaryStatement]
        };
        plan = plan with { PlanReceiptSha256 = Sha256(JsonSerializer.Serialize(plan, GaldeVoJsonContext.Default.LocalModelConversionPlanDocument)) };
        await store.WriteAsync(GetPlanPath(), plan, cancellationToken).ConfigureAwait(false);
        return plan;
    }

    private static string Sha256(string text) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
}
