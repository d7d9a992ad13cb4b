/*
 * Binds the shared local executable worker adapter to ONNX: a static boundary fixes the engine
 * folder, manifest path, required worker contract and gate statement. The constructor passes that
 * boundary, the "ONNX" labels and the manifest file name to the base class.
 */
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Execute-only ONNX worker adapter. It preserves manifest and SHA-256 gates
/// and requires closed provider, network, telemetry and tool flags.
/// </summary>
public sealed class LocalOnnxExecutableWorkerEngineAdapter : LocalExecutableWorkerEngineAdapterBase, ILocalOnnxWorkerEngineAdapter
{
    /// <summary>
    /// One instance is shared by every adapter; the manifest path lies inside the engine root, and
    /// both paths are relative with backslash separators.
    /// </summary>
    private static readonly LocalModelWorkerExecutableBoundary Boundary = new()
    {
        EngineRootRelativePath = "Models\\Runtime\\Engines\\ONNX",
        EngineManifestRelativePath = "Models\\Runtime\\Engines\\ONNX\\local-onnx-worker-engine.json",
        RequiredWorkerContract = "galdevo.runtime.onnx.portable-inference.v1",
        ManifestGateStatement = "ONNX worker execution requires an app-local manifest, matching executable SHA-256, closed provider/network/telemetry/tool flags, and verified runtime readiness."
    };

    /// <summary>
    /// When modelStoragePaths is omitted it reaches the base as null; the manifest file name passed
    /// here matches the last segment of EngineManifestRelativePath.
    /// </summary>
    public LocalOnnxExecutableWorkerEngineAdapter(IFileSystem fileSystem, IAppDataPathProvider pathProvider, ILocalWorkerProcessRunner processRunner, ILocalModelStoragePathService? modelStoragePaths = null)
        : base(fileSystem, pathProvider, processRunner, Boundary, "ONNX", "ONNX", "local-onnx-worker-engine.json", modelStoragePaths)
    {
    }
}
