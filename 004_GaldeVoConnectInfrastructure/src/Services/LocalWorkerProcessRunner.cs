namespace GaldeVo.Connect.Infrastructure.Services;

using GaldeVo.Connect.Core.Domain;

/// <summary>
/// Internal subset of file checks used when inspecting a worker launch path.
/// </summary>
internal interface ILocalWorkerProcessLaunchPathInspector
{
    bool FileExists(string path);
    bool DirectoryExists(string path);
    FileAttributes GetAttributes(string path);
}

public interface ILocalWorkerProcessRunner
{
    /// <summary>
    /// Streams worker events as they arrive; the caller supplies generatedUtc rather than the
    /// runner reading the clock.
    /// </summary>
    IAsyncEnumerable<LocalModelWorkerStreamEvent> RunAsync(
        LocalWorkerProcessRunRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}
