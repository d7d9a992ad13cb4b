using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// One worker process start: the verified worker folder and executable, and the request line the
/// worker reads on standard input. The model and its associated artifacts are the ones that request
/// names, so the launch checks and the worker see the same files.
/// </summary>
public sealed record LocalWorkerProcessRunRequest
{
    /// <summary>Absolute path of the verified worker engine folder; the process starts there.</summary>
    public string WorkingDirectory { get; init; } = string.Empty;

    /// <summary>Absolute path of the worker executable inside <see cref="WorkingDirectory"/>.</summary>
    public string ExecutablePath { get; init; } = string.Empty;

    public LocalWorkerProtocolRequest WorkerRequest { get; init; } = new();

    public string ModelPath => WorkerRequest.ModelPath;

    public IReadOnlyList<LocalWorkerProtocolAssociatedArtifact> AssociatedArtifacts => WorkerRequest.AssociatedArtifacts;
}
