using System.IO.Compression;
using System.Security.Cryptography;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Reviews the package archive of a native asset lane where NuGet keeps it on this machine (the
/// global packages folder): every entry with its SHA-256, checked against the lane's native asset
/// path. A lane whose package is not there gets missing-package evidence.
/// </summary>
public sealed class LocalModelRuntimeNativePackageManifestEvidenceService : ILocalModelRuntimeNativePackageManifestEvidenceService
{
    public Task<LocalModelRuntimeNativeAssetPackageManifestEvidence> CreateEvidenceAsync(
        LocalModelRuntimeNativeAssetPackageLane lane,
        string packageVersion,
        CancellationToken cancellationToken = default)
    {
        var id = lane.PackageId.ToLowerInvariant();
        var fileName = $"{id}.{packageVersion}.nupkg";
        var root = Environment.GetEnvironmentVariable("NUGET_PACKAGES") is { Length: > 0 } configured
            ? configured
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
        var packagePath = Path.Combine(root, id, packageVersion, fileName);
        if (!File.Exists(packagePath))
        {
            return Task.FromResult(LocalModelRuntimeNativeAssetPackageManifestEvidence.CreateMissing(lane.PackageId, lane.RuntimeIdentifier, lane.NativeAssetPackagePath));
        }

        using var archive = ZipFile.OpenRead(packagePath);
        var entries = archive.Entries
            .Where(entry => !entry.FullName.EndsWith('/'))
            .Select(entry =>
            {
                using var stream = entry.Open();
                return LocalModelRuntimeNativeAssetPackageManifestEntry.Create(
                    entry.FullName, entry.Length, Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant(), lane.NativeAssetPackagePath);
            })
            .ToList();
        return Task.FromResult(LocalModelRuntimeNativeAssetPackageManifestEvidence.Create(
            lane.PackageId,
            packageVersion,
            fileName,
            LocalWorkerEnginePackageInstaller.HashFile(packagePath),
            lane.RuntimeIdentifier,
            lane.NativeAssetPackagePath,
            entries));
    }
}
