using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Reports the app-local worker engine that serves a contract from its manifest evidence, read
/// afresh on every call; the boundary's launch, shell, network, provider, telemetry and command
/// flags are reported as they stand (closed).
/// </summary>
public sealed class LocalModelWorkerEngineAvailabilityService : ILocalModelWorkerEngineAvailability
{
    /// <summary>
    /// Each boundary is read once at construction, while manifest evidence is read again on every
    /// GetStatus call.
    /// </summary>
    private readonly IReadOnlyList<(ILocalModelWorkerEngineAdapter Adapter, LocalModelWorkerExecutableBoundary Boundary)> engines;

    public LocalModelWorkerEngineAvailabilityService(ILocalGgufWorkerEngineAdapter ggufAdapter, ILocalOnnxWorkerEngineAdapter onnxAdapter)
    {
        engines = [(ggufAdapter, ggufAdapter.GetExecutableBoundary()), (onnxAdapter, onnxAdapter.GetExecutableBoundary())];
    }

    public LocalModelWorkerEngineStatus GetStatus(string workerContract)
    {
        // The contract match is ordinal and case-sensitive. When nothing matches, FirstOrDefault
        // gives a default tuple with a null adapter. If both engines required the same contract,
        // the GGUF engine would win.
        var (adapter, boundary) = engines.FirstOrDefault(engine => string.Equals(engine.Boundary.RequiredWorkerContract, workerContract, StringComparison.Ordinal));
        if (adapter is null)
        {
            // A null contract is reported as an empty WorkerContract, but the finding text still
            // interpolates the null.
            return new LocalModelWorkerEngineStatus
            {
                WorkerContract = workerContract ?? string.Empty,
                Findings = [$"Worker engine blocked: no local worker engine serves the contract {workerContract}."]
            };
        }

        var evidence = adapter.GetManifestEvidence();
        return new LocalModelWorkerEngineStatus
        {
            WorkerContract = workerContract,
            EngineKind = evidence.EngineKind,
            ContractSupported = true,
            EngineAvailable = evidence.IsVerified,
            EngineRootDirectory = evidence.EngineRootDirectory,
            EngineManifestPath = evidence.EngineManifestPath,
            EngineManifestSha256 = evidence.ManifestSha256,
            EngineExecutableSha256 = evidence.ExecutableSha256,
            FileInventorySha256 = evidence.FileInventorySha256,
            FileCount = evidence.FileCount,
            EngineExecutableRelativePath = evidence.ExecutableRelativePath,
            ManifestEvidenceReceiptSha256 = evidence.ManifestEvidenceReceiptSha256,
            ManifestLicenseId = evidence.LicenseId,
            ManifestRevision = evidence.Revision,
            ManifestAdapterProtocol = evidence.AdapterProtocol,
            ManifestGateStatement = boundary.ManifestGateStatement,
            ProcessLaunchEnabledByDefault = boundary.ProcessLaunchEnabledByDefault,
            ShellExecutionAllowed = boundary.ShellExecutionAllowed,
            NetworkAccessAllowed = boundary.NetworkAccessAllowed,
            ProviderApisAllowed = boundary.ProviderApisAllowed,
            TelemetryAllowed = boundary.TelemetryAllowed,
            CommandExecutionAllowed = boundary.CommandExecutionAllowed,
            Findings = evidence.Findings
        };
    }
}
