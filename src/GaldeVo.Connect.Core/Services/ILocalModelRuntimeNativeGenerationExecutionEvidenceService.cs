/*
 * Declares one call that builds generation execution evidence for a package lane. It needs the
 * manifest evidence type that the package manifest evidence service returns.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface ILocalModelRuntimeNativeGenerationExecutionEvidenceService
{
    Task<LocalModelRuntimeNativeGenerationExecutionEvidence> CreateEvidenceAsync(
        LocalModelRuntimeNativeAssetPackageLane lane,
        LocalModelRuntimeNativeAssetPackageManifestEvidence manifestEvidence,
        CancellationToken cancellationToken = default);
}
