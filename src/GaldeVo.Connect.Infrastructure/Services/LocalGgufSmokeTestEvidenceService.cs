using System.Globalization;
using System.Security.Cryptography;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Builds the GGUF smoke-test evidence packet from what the app already holds: the verified worker
/// package, the runtime gate of the active model, the worker session registry (completed and
/// cancelled sessions on the current runtime and package evidence), the device the worker reported
/// and the app's identity; exports it as a local-only JSON file with its SHA-256.
/// </summary>
public sealed class LocalGgufSmokeTestEvidenceService : ILocalGgufSmokeTestEvidenceService
{
    private const string WorkerContract = LocalModelWorkerHandoffIntegrityEvidence.GgufChatInstructWorkerContract;
    private const string FindingPrefix = "GGUF smoke evidence";

    private readonly IFileSystem fileSystem;
    private readonly IAppDataPathProvider pathProvider;
    private readonly ILocalModelRuntimeHostService runtimeHost;
    private readonly ILocalModelWorkerEngineAvailability engineAvailability;
    private readonly ILocalModelWorkerHostManager workerHost;
    private readonly IDesktopAppRuntimeIdentityEvidenceService identityEvidence;

    public LocalGgufSmokeTestEvidenceService(
        IFileSystem fileSystem,
        IAppDataPathProvider pathProvider,
        ILocalModelRuntimeHostService runtimeHost,
        ILocalModelWorkerEngineAvailability engineAvailability,
        ILocalModelWorkerHostManager workerHost,
        IDesktopAppRuntimeIdentityEvidenceService identityEvidence)
    {
        this.fileSystem = fileSystem;
        this.pathProvider = pathProvider;
        this.runtimeHost = runtimeHost;
        this.engineAvailability = engineAvailability;
        this.workerHost = workerHost;
        this.identityEvidence = identityEvidence;
    }

    public string GetEvidenceDirectory() => Path.Combine(pathProvider.GetRootDirectory(), "Evidence", "GgufSmoke");

    /// <summary>The runtime gate is read as it stands once the user has approved a runtime start.</summary>
    public async Task<LocalGgufSmokeTestEvidencePacket> BuildEvidencePacketAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        // Readiness, engine status and the session registry are each read once here, and every
        // later piece of evidence is derived from these same three snapshots.
        var readiness = await runtimeHost.EvaluateReadinessAsync(generatedUtc, userApprovedRuntimeStart: true, cancellationToken: cancellationToken).ConfigureAwait(false);
        var engine = engineAvailability.GetStatus(WorkerContract);
        var registry = await workerHost.LoadSessionRegistryAsync(cancellationToken).ConfigureAwait(false);
        var smokeReadiness = LocalGgufSmokeReadinessEvidence.Create(readiness, engine, WorkerContract);
        var activeModel = LocalGgufSmokeActiveModelEvidence.Create(
            readiness.ActiveEntryId, readiness.ModelName, readiness.ModelFormat, readiness.StoredArtifactSha256, readiness.StoredArtifactByteCount, FindingPrefix);
        var sessions = LocalGgufSmokeSessionEvidence.Create(registry, WorkerContract, readiness, engine);
        var completed = sessions.LatestCompletedWithTokenOutputSession;
        var cancelled = sessions.LatestCancelledSession;
        // When there is no completed session the predicate is false for every record, so
        // completedRecord is null and an empty device observation is used below.
        var completedRecord = registry.Sessions.FirstOrDefault(record => completed.HasSession && record.SessionId == completed.SessionId);
        // Unlike the completed and cancelled picks, "latest" means any session on this contract in
        // any state. OrderByDescending is stable, so on equal timestamps the earlier registry
        // record wins. An empty registry yields null, and the fields then fall back to "None", 0
        // or empty.
        var latest = registry.Sessions
            .Where(record => record.WorkerContract == WorkerContract)
            .OrderByDescending(record => record.LastUpdatedUtc)
            .FirstOrDefault();
        // Device use is taken from the completed session's observation only, not from the latest
        // session.
        var deviceUse = LocalModelRuntimeDeviceUseEvidence.Create(
            readiness.RuntimeOffloadPlan, completedRecord?.RuntimeAdapterDeviceObservation ?? new LocalModelRuntimeAdapterDeviceObservation(), FindingPrefix);
        // Each evidence step builds on the previous one: actual GPU evidence is derived from
        // device use, and the K80 evidence from actual GPU evidence.
        var actualGpu = LocalGgufActualGpuSmokeEvidence.Create(deviceUse, FindingPrefix);
        var k80 = LocalGgufK80GpuSmokeEvidence.Create(actualGpu, FindingPrefix);
        // A single session that persisted prompt text is enough to mark the whole registry as
        // persisted; the same holds for generated text on the next line.
        var registryPromptPersisted = registry.PromptTextPersisted || registry.Sessions.Any(record => record.PromptTextPersisted);
        var registryGeneratedPersisted = registry.GeneratedTextPersisted || registry.Sessions.Any(record => record.GeneratedTextPersisted);
        var privacy = LocalModelWorkerTerminalArtifactPrivacyEvidence.Create(registryPromptPersisted, registryGeneratedPersisted, false, false, FindingPrefix);
        var identity = identityEvidence.GetIdentityEvidence(generatedUtc);
        // OverallState and Summary for the packet both come from this checklist.
        var checklist = LocalGgufSmokeEvidenceChecklist.Create(
            smokeReadiness.EnginePackageReady, smokeReadiness.RuntimeReady, activeModel, sessions, identity, privacy, deviceUse, actualGpu, k80);
        var offload = readiness.RuntimeOffloadPlan;
        return new LocalGgufSmokeTestEvidencePacket
        {
            GeneratedUtc = generatedUtc,
            OverallState = checklist.OverallState,
            Summary = checklist.Summary,
            WorkerContract = WorkerContract,
            RuntimeGateState = readiness.GateState,
            ActiveModelEntryId = activeModel.ActiveEntryId,
            ActiveModelName = activeModel.ModelName,
            ActiveModelFormat = activeModel.ModelFormat,
            ActiveModelArtifactSha256 = activeModel.ArtifactSha256,
            ActiveModelArtifactByteCount = activeModel.ArtifactByteCount,
            ActiveModelEvidence = activeModel,
            RuntimeEvidenceReceiptSha256 = readiness.RuntimeEvidenceReceiptSha256,
            RuntimeExecutionAllowed = readiness.RuntimeExecutionAllowed,
            RuntimeOffloadPreference = offload.Preference.ToString(),
            RuntimeOffloadMode = offload.Mode.ToString(),
            RuntimeOffloadCpuFallbackAllowed = offload.CpuFallbackAllowed,
            RuntimeOffloadGpuEligible = offload.GpuEligible,
            RuntimeOffloadGpuMemoryRequired = offload.GpuMemoryRequired,
            RuntimeOffloadRequiredGpuMemoryBytes = offload.RequiredGpuMemoryBytes,
            RuntimeOffloadLocalGpuMemoryBytes = offload.LocalGpuMemoryBytes,
            RuntimeOffloadHardwareProfileSource = offload.HardwareProfileSource,
            RuntimeOffloadBlocksReadiness = offload.BlocksRuntimeReadiness,
            RuntimeDeviceUseEvidence = deviceUse,
            ActualGpuSmokeEvidence = actualGpu,
            K80GpuSmokeEvidence = k80,
            RuntimeDeviceUseClaim = deviceUse.Claim,
            ActualGpuExecutionEvidencePresent = actualGpu.ActualGpuExecutionEvidencePresent,
            CpuExecutionEvidencePresent = deviceUse.CpuExecutionEvidencePresent,
            RuntimeGpuExecutionClaimAllowed = actualGpu.RuntimeGpuExecutionClaimAllowed,
            WorkerEngineAvailable = engine.EngineAvailable,
            WorkerEngineRootDirectory = engine.EngineRootDirectory,
            WorkerEngineManifestEvidenceReceiptSha256 = engine.ManifestEvidenceReceiptSha256,
            WorkerEngineManifestSha256 = engine.EngineManifestSha256,
            WorkerEngineExecutableSha256 = engine.EngineExecutableSha256,
            WorkerEngineFileInventorySha256 = engine.FileInventorySha256,
            WorkerEngineFileCount = engine.FileCount,
            WorkerSessionRegistryPath = workerHost.GetSessionRegistryPath(),
            LatestWorkerSessionId = latest?.SessionId ?? string.Empty,
            LatestWorkerTerminalKind = latest?.TerminalKind?.ToString() ?? "None",
            LatestWorkerState = latest?.State.ToString() ?? "None",
            LatestWorkerTokenEventCount = latest?.TokenEventCount ?? 0,
            LatestWorkerStreamedContentCharacterCount = latest?.StreamedContentCharacterCount ?? 0,
            LatestWorkerTerminalEventCount = latest?.TerminalEventCount ?? 0,
            LatestWorkerRuntimeEvidenceReceiptSha256 = latest?.RuntimeEvidenceReceiptSha256 ?? string.Empty,
            LatestWorkerManifestEvidenceReceiptSha256 = latest?.WorkerEngineManifestEvidenceReceiptSha256 ?? string.Empty,
            LatestWorkerManifestSha256 = latest?.WorkerEngineManifestSha256 ?? string.Empty,
            LatestWorkerExecutableSha256 = latest?.WorkerEngineExecutableSha256 ?? string.Empty,
            LatestWorkerPromptTextPersisted = latest?.PromptTextPersisted ?? false,
            LatestWorkerGeneratedTextPersisted = latest?.GeneratedTextPersisted ?? false,
            LatestCompletedWorkerSessionId = completed.SessionId,
            LatestCompletedWorkerTokenEventCount = completed.TokenEventCount,
            LatestCompletedWorkerStreamedContentCharacterCount = completed.StreamedContentCharacterCount,
            LatestCancelledWorkerSessionId = cancelled.SessionId,
            LatestCancelledWorkerTerminalEventCount = cancelled.TerminalEventCount,
            RegistryPromptTextPersisted = registryPromptPersisted,
            RegistryGeneratedTextPersisted = registryGeneratedPersisted,
            RegistryPrivacyEvidence = privacy,
            TokenStreamingEvidencePresent = sessions.TokenStreamingEvidencePresent,
            CancellationEvidencePresent = sessions.CancellationEvidencePresent,
            Items = checklist.Items,
            Findings = smokeReadiness.Findings.Concat(activeModel.Findings).Concat(sessions.Findings).Concat(deviceUse.Findings).Concat(privacy.Findings)
                .Distinct(StringComparer.Ordinal).ToList(),
            DesktopAppRuntimeIdentity = identity
        };
    }

    /// <summary>Writes the packet as local-gguf-smoke-{UTC stamp}.json in the evidence directory.</summary>
    public async Task<LocalGgufSmokeTestEvidenceExportResult> ExportEvidencePacketAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        // A fresh packet is built on every export, so the file always reflects the state at export
        // time.
        var packet = await BuildEvidencePacketAsync(generatedUtc, cancellationToken).ConfigureAwait(false);
        var directory = GetEvidenceDirectory();
        // The stamp uses UTC to the millisecond and gives 17 digits, so the local offset never
        // changes the name. Two exports within the same millisecond map to the same path.
        var fileName = $"local-gguf-smoke-{generatedUtc.UtcDateTime.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture)}.json";
        var path = Path.Combine(directory, fileName);
        fileSystem.CreateDirectory(directory);
        await new AtomicJsonFileStore<LocalGgufSmokeTestEvidencePacket>(fileSystem, GaldeVoJsonContext.Default.LocalGgufSmokeTestEvidencePacket, static () => new())
            .WriteAsync(path, packet, cancellationToken).ConfigureAwait(false);
        string sha256;
        // The hash is computed from the file read back after the write, so it covers exactly the
        // bytes the store wrote.
        await using (var stream = fileSystem.OpenRead(path))
        {
            sha256 = Convert.ToHexString(await SHA256.HashDataAsync(stream, cancellationToken).ConfigureAwait(false)).ToLowerInvariant();
        }

        return new LocalGgufSmokeTestEvidenceExportResult
        {
            GeneratedUtc = generatedUtc,
            EvidencePath = path,
            EvidenceFileName = fileName,
            EvidenceSha256 = sha256,
            PacketState = packet.OverallState,
            ExportTarget = LocalGgufSmokeEvidenceExportTarget.Create(directory, fileName, path),
            PacketGeneratedUtc = packet.GeneratedUtc,
            Packet = packet
        };
    }
}
