using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Binds a lane's generation execution evidence to its reviewed package manifest: the lane's
/// generation binary candidate from that manifest. This app runs no native generation binary, so
/// no runtime library identity or execution evidence hash is recorded and the evidence stays
/// unaccepted with its findings.
/// </summary>
public sealed class LocalModelRuntimeNativeGenerationExecutionEvidenceService : ILocalModelRuntimeNativeGenerationExecutionEvidenceService
{
    public Task<LocalModelRuntimeNativeGenerationExecutionEvidence> CreateEvidenceAsync(
        LocalModelRuntimeNativeAssetPackageLane lane,
        LocalModelRuntimeNativeAssetPackageManifestEvidence manifestEvidence,
        CancellationToken cancellationToken = default)
    {
        var binary = manifestEvidence.GenerationBinaryCandidates.FirstOrDefault();
        return Task.FromResult(LocalModelRuntimeNativeGenerationExecutionEvidence.Create(
            manifestEvidence,
            binary?.FileName ?? string.Empty,
            binary?.Sha256 ?? string.Empty,
            runtimeLibraryIdentity: string.Empty,
            generationExecutionEvidenceSha256: string.Empty,
            $"{lane.PackageId} generation execution evidence"));
    }
}
