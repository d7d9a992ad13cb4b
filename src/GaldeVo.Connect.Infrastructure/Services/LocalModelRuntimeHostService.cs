using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Decides whether the active model of the local model registry may be handed to its worker: the
/// policy engine's runtime readiness decision for the entry, its stored snapshot still matching
/// the registry on disk, an unblocked offload plan and a verified worker engine. Nothing starts
/// here; the gate is ReadyForWorker whenever nothing blocks, and the local API opens only with its
/// own approval on a named pipe or 127.0.0.1.
/// </summary>
public sealed class LocalModelRuntimeHostService : ILocalModelRuntimeHostService
{
    private readonly IFileSystem fileSystem;
    private readonly ILocalModelIntakeService intake;
    private readonly ILocalModelPolicyEngine policyEngine;
    private readonly ILocalModelWorkerEngineAvailability engineAvailability;

    public LocalModelRuntimeHostService(
        IFileSystem fileSystem,
        ILocalModelIntakeService intake,
        ILocalModelPolicyEngine policyEngine,
        ILocalModelWorkerEngineAvailability engineAvailability)
    {
        this.fileSystem = fileSystem;
        this.intake = intake;
        this.policyEngine = policyEngine;
        this.engineAvailability = engineAvailability;
    }

    public LocalModelRuntimeBoundary GetBoundary() => new();

    public async Task<LocalModelRuntimeReadiness> EvaluateReadinessAsync(
        DateTimeOffset generatedUtc,
        bool userApprovedRuntimeStart = false,
        bool userApprovedLocalApi = false,
        LocalModelLocalApiBinding requestedLocalApiBinding = LocalModelLocalApiBinding.Disabled,
        LocalModelRuntimeOffloadPreference runtimeOffloadPreference = LocalModelRuntimeOffloadPreference.Auto,
        LocalModelRuntimeBackendDeviceSelection? backendDeviceSelection = null,
        CancellationToken cancellationToken = default)
    {
        var registry = await intake.LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        // An entry matches only when ActiveEntryId is non-blank and equals its EntryId ordinally,
        // so the match is case-sensitive.
        var entry = registry.Entries.FirstOrDefault(item => !string.IsNullOrWhiteSpace(registry.ActiveEntryId)
                                                            && string.Equals(item.EntryId, registry.ActiveEntryId, StringComparison.Ordinal));
        var readiness = new LocalModelRuntimeReadiness { GeneratedUtc = generatedUtc };
        if (entry is null)
        {
            // Returns with only this finding. Every other field keeps the record's defaults.
            return readiness with { Findings = ["Runtime blocked: no verified model is active in the local model registry."] };
        }

        // Safetensors and unknown formats get an empty worker contract. An empty contract skips
        // the engine lookup and turns off streaming, cancellation, sampling, context tracking and
        // structured output below. Whether these formats block is left to the policy engine.
        var (runtimeKind, workerContract) = entry.Format switch
        {
            LocalModelArtifactFormat.Gguf => (LocalModelRuntimeKind.GgufChatInstruct, LocalModelWorkerHandoffIntegrityEvidence.GgufChatInstructWorkerContract),
            LocalModelArtifactFormat.Onnx => (LocalModelRuntimeKind.OnnxPortableInference, LocalModelWorkerHandoffIntegrityEvidence.OnnxPortableInferenceWorkerContract),
            LocalModelArtifactFormat.Safetensors => (LocalModelRuntimeKind.SafetensorsImportOnly, string.Empty),
            _ => (LocalModelRuntimeKind.None, string.Empty)
        };
        var findings = policyEngine.EvaluateRuntimeReadinessEntry(entry, runtimeKind, workerContract, readiness.Boundary).Findings.ToList();
        // Re-hashes the stored files under the content store. Its findings are added only when the
        // snapshot is unhealthy.
        var snapshot = await LocalModelStoredSnapshotRuntimeReadinessEvidence.FromEntry(entry).ValidateAsync(
            intake.GetContentStoreDirectory(),
            fileSystem,
            (path, token) => LocalModelSidecarEvidence.ComputeSha256Async(fileSystem, path, token),
            cancellationToken).ConfigureAwait(false);
        if (!snapshot.IsHealthy)
        {
            findings.AddRange(snapshot.Findings);
        }

        // An empty contract uses a default engine status and adds no engine finding. Worker engine
        // kind and availability then come from that default.
        var engine = workerContract.Length == 0 ? new LocalModelWorkerEngineStatus() : engineAvailability.GetStatus(workerContract);
        if (workerContract.Length > 0 && !engine.EngineAvailable)
        {
            findings.Add("Runtime blocked: the verified worker engine for the active model is not available.");
            findings.AddRange(engine.Findings);
        }

        // The preference is applied before the device selection. Offload findings are merged only
        // at the end, after the gate is decided, so they block only through
        // BlocksRuntimeReadiness.
        var offload = LocalModelRuntimeOffloadPlan.FromRegistryEntry(entry)
            .ApplyPreference(runtimeOffloadPreference)
            .ApplyBackendDeviceSelection(backendDeviceSelection);
        if (offload.BlocksRuntimeReadiness)
        {
            findings.Add("Runtime blocked: the runtime offload plan blocks readiness.");
        }

        // Every finding so far blocks; the local API note below does not.
        var blocked = findings.Count > 0;
        // Approval alone does not enable the API: a Disabled binding keeps it off and adds no
        // finding.
        var localApiEnabled = userApprovedLocalApi && requestedLocalApiBinding != LocalModelLocalApiBinding.Disabled;
        if (requestedLocalApiBinding != LocalModelLocalApiBinding.Disabled && !userApprovedLocalApi)
        {
            findings.Add("Runtime local API stays disabled: the user has not approved the local API.");
        }

        // ReadyForWorker means only that nothing blocked. No worker or API is started by this
        // method.
        var gateState = blocked ? LocalModelRuntimeGateState.Blocked : LocalModelRuntimeGateState.ReadyForWorker;

        // Findings are de-duplicated ordinally, keeping the first occurrence, so runtime findings
        // stay ahead of offload findings.
        return readiness with
        {
            GateState = gateState,
            RuntimeKind = runtimeKind,
            ActiveEntryId = entry.EntryId,
            ModelName = entry.Name,
            ModelFormat = entry.Format,
            StoredArtifactRelativePath = entry.StoredArtifactRelativePath,
            StoredArtifactSha256 = entry.Sha256,
            StoredArtifactByteCount = entry.SizeBytes,
            StoredLicenseSidecarRelativePath = entry.StoredLicenseSidecarRelativePath,
            StoredLicenseSidecarSha256 = entry.StoredLicenseSidecarSha256,
            StoredInventorySidecarRelativePath = entry.StoredInventorySidecarRelativePath,
            StoredInventorySidecarSha256 = entry.StoredInventorySidecarSha256,
            RuntimeArtifactExpectation = LocalModelRuntimeArtifactExpectation.FromRegistryEntry(entry),
            RuntimeOffloadPlan = offload,
            RuntimeEvidenceReceiptSha256 = LocalModelRuntimeEvidenceReceipt.FromRegistryEntry(entry, runtimeKind, workerContract).Sha256,
            WorkerContract = workerContract,
            WorkerEngineKind = engine.EngineKind,
            WorkerEngineAvailable = engine.EngineAvailable,
            RuntimeExecutionAllowed = gateState == LocalModelRuntimeGateState.ReadyForWorker,
            LocalApiEnabled = localApiEnabled,
            LocalApiBinding = localApiEnabled ? requestedLocalApiBinding : LocalModelLocalApiBinding.Disabled,
            StreamingSupported = workerContract.Length > 0,
            CancellationSupported = workerContract.Length > 0,
            SamplingControlsSupported = workerContract.Length > 0,
            ContextTrackingSupported = workerContract.Length > 0,
            StructuredOutputValidationSupported = workerContract.Length > 0,
            Findings = findings.Concat(offload.Findings).Distinct(StringComparer.Ordinal).ToList()
        };
    }
}
