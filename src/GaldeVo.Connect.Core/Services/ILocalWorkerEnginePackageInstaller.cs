/*
 * Declares preview and install calls for GGUF and ONNX worker engine packages. All four return the
 * same LocalWorkerEnginePackageInstallResult type. A preview takes only a package path, while an
 * install takes a LocalWorkerEnginePackageInstallRequest object. All four take the time from the
 * caller as generatedUtc.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface ILocalWorkerEnginePackageInstaller
{
    Task<LocalWorkerEnginePackageInstallResult> PreviewGgufPackageAsync(
        string packagePath,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    Task<LocalWorkerEnginePackageInstallResult> PreviewOnnxPackageAsync(
        string packagePath,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    Task<LocalWorkerEnginePackageInstallResult> InstallGgufPackageAsync(
        LocalWorkerEnginePackageInstallRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    Task<LocalWorkerEnginePackageInstallResult> InstallOnnxPackageAsync(
        LocalWorkerEnginePackageInstallRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}
