using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Execute-only GGUF worker adapter for the galdevo.runtime.gguf.chat-instruct.v1 contract: the
/// app-local GaldeVo.Connect.GgufWorker program behind its manifest and SHA-256 gates, with closed
/// provider, network, telemetry and tool flags.
/// </summary>
public sealed class LocalGgufExecutableWorkerEngineAdapter : LocalExecutableWorkerEngineAdapterBase, ILocalGgufWorkerEngineAdapter
{
    /// <summary>The boundary's defaults are the GGUF engine's folder, manifest and contract.</summary>
    private static readonly LocalModelWorkerExecutableBoundary Boundary = new();

    public LocalGgufExecutableWorkerEngineAdapter(IFileSystem fileSystem, IAppDataPathProvider pathProvider, ILocalWorkerProcessRunner processRunner, ILocalModelStoragePathService? modelStoragePaths = null)
        : base(fileSystem, pathProvider, processRunner, Boundary, "GGUF", "GGUF", "local-gguf-worker-engine.json", modelStoragePaths)
    {
    }
}
