/*
 * Declares one call that builds manifest evidence for a lane and a package version. Its result is
 * the input type of the generation execution evidence service.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface ILocalModelRuntimeNativePackageManifestEvidenceService
{
    Task<LocalModelRuntimeNativeAssetPackageManifestEvidence> CreateEvidenceAsync(
        LocalModelRuntimeNativeAssetPackageLane lane,
        string packageVersion,
        CancellationToken cancellationToken = default);
}
