/*
 * Extends the worker engine adapter with getters for an executable boundary, a manifest path and
 * an engine root directory.
 */
namespace GaldeVo.Connect.Core.Services;

public interface ILocalOnnxWorkerEngineAdapter : ILocalModelWorkerEngineAdapter
{
    Domain.LocalModelWorkerExecutableBoundary GetExecutableBoundary();

    string GetManifestPath();

    string GetEngineRootDirectory();
}
