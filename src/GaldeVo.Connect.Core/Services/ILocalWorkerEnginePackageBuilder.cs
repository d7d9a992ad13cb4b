/*
 * Declares two parallel package builds, one for GGUF engines and one for ONNX engines. They share
 * the same request and result types and a generatedUtc supplied by the caller.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface ILocalWorkerEnginePackageBuilder
{
    Task<LocalWorkerEnginePackageBuildResult> BuildGgufPackageAsync(
        LocalWorkerEnginePackageBuildRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    Task<LocalWorkerEnginePackageBuildResult> BuildOnnxPackageAsync(
        LocalWorkerEnginePackageBuildRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}
