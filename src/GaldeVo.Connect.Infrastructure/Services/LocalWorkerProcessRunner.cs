namespace GaldeVo.Connect.Infrastructure.Services;

using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Persistence;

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

/// <summary>
/// Starts a verified worker executable with no shell, writes the request as one JSON line to its
/// standard input and streams the JSON-lines events it writes to standard output
/// (galdevo.worker.stdin-stdout-jsonl.v1) until the terminal event. Every run ends with exactly one
/// terminal event: the worker's own, or one this runner writes when the launch path is refused, the
/// worker breaks the protocol, exits early or the caller cancels.
/// </summary>
public sealed class LocalWorkerProcessRunner : ILocalWorkerProcessRunner
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly ILocalWorkerProcessLaunchPathInspector inspector;

    public LocalWorkerProcessRunner(IFileSystem fileSystem)
    {
        inspector = new FileSystemLaunchPathInspector(fileSystem);
    }

    public async IAsyncEnumerable<LocalModelWorkerStreamEvent> RunAsync(
        LocalWorkerProcessRunRequest request,
        DateTimeOffset generatedUtc,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var sessionId = request.WorkerRequest.SessionId;
        var launch = LocalWorkerProcessLaunchPathEvidence.Create(request, inspector);
        if (!launch.IsAccepted)
        {
            yield return Terminal(sessionId, LocalModelWorkerStreamEventKind.Blocked, generatedUtc, launch.Findings);
            yield break;
        }

        using var process = new Process
        {
            StartInfo = new ProcessStartInfo(Path.GetFullPath(request.ExecutablePath))
            {
                WorkingDirectory = Path.GetFullPath(request.WorkingDirectory),
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            }
        };
        // Standard error is drained and dropped so that a talkative worker cannot block on a full
        // pipe; only standard output carries the protocol.
        process.ErrorDataReceived += static (_, _) => { };
        var started = await StartAsync(process, request.WorkerRequest).ConfigureAwait(false);
        if (started is not null)
        {
            yield return Terminal(sessionId, LocalModelWorkerStreamEventKind.Error, generatedUtc, [started]);
            yield break;
        }

        try
        {
            while (true)
            {
                var (line, cancelled) = await ReadLineAsync(process, cancellationToken).ConfigureAwait(false);
                if (cancelled)
                {
                    yield return Terminal(sessionId, LocalModelWorkerStreamEventKind.Cancelled, generatedUtc, ["Worker process cancelled: the worker was stopped before its terminal event."]);
                    yield break;
                }

                if (line is null)
                {
                    await process.WaitForExitAsync(CancellationToken.None).ConfigureAwait(false);
                    yield return Terminal(sessionId, LocalModelWorkerStreamEventKind.Error, generatedUtc, [$"Worker process failed: the worker exited with code {process.ExitCode} before its terminal event."]);
                    yield break;
                }

                var workerEvent = Parse(line);
                if (workerEvent is null || !string.Equals(workerEvent.SessionId, sessionId, StringComparison.Ordinal))
                {
                    yield return Terminal(sessionId, LocalModelWorkerStreamEventKind.Error, generatedUtc, ["Worker process failed: the worker wrote an event that is not a JSON event of this session."]);
                    yield break;
                }

                yield return workerEvent with
                {
                    GeneratedUtc = generatedUtc,
                    RuntimeAdapterDeviceObservation = workerEvent.GeneratedOutputEvidence?.RuntimeAdapterDeviceObservation ?? new LocalModelRuntimeAdapterDeviceObservation()
                };
                if (workerEvent.Terminal)
                {
                    yield break;
                }
            }
        }
        finally
        {
            // A worker still running after the stream ends (cancelled, protocol broken, or a
            // caller that stopped reading) is stopped with everything it started.
            if (!process.HasExited)
            {
                process.Kill(entireProcessTree: true);
            }
        }
    }

    /// <summary>Starts the process and hands it the request; returns a finding when it cannot start.</summary>
    private static async Task<string?> StartAsync(Process process, LocalWorkerProtocolRequest request)
    {
        try
        {
            process.Start();
        }
        catch (Exception exception) when (exception is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            return "Worker process failed: the verified executable could not be started.";
        }

        process.BeginErrorReadLine();
        try
        {
            await process.StandardInput.WriteLineAsync(JsonSerializer.Serialize(request, JsonOptions)).ConfigureAwait(false);
            process.StandardInput.Close();
        }
        catch (IOException)
        {
            // A worker that exits without reading its request is reported by the missing
            // terminal event.
        }

        return null;
    }

    private static async Task<(string? Line, bool Cancelled)> ReadLineAsync(Process process, CancellationToken cancellationToken)
    {
        // A line already buffered would be returned without looking at the token.
        if (cancellationToken.IsCancellationRequested)
        {
            return (null, true);
        }

        try
        {
            return (await process.StandardOutput.ReadLineAsync(cancellationToken).ConfigureAwait(false), false);
        }
        catch (OperationCanceledException)
        {
            return (null, true);
        }
    }

    private static LocalModelWorkerStreamEvent? Parse(string line)
    {
        try
        {
            return JsonSerializer.Deserialize<LocalModelWorkerStreamEvent>(line, JsonOptions);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static LocalModelWorkerStreamEvent Terminal(
        string sessionId,
        LocalModelWorkerStreamEventKind kind,
        DateTimeOffset generatedUtc,
        IReadOnlyList<string> findings) => new()
    {
        SessionId = sessionId,
        Kind = kind,
        Terminal = true,
        GeneratedUtc = generatedUtc,
        Findings = findings
    };

    private sealed class FileSystemLaunchPathInspector(IFileSystem fileSystem) : ILocalWorkerProcessLaunchPathInspector
    {
        public bool FileExists(string path) => fileSystem.FileExists(path);

        public bool DirectoryExists(string path) => fileSystem.DirectoryExists(path);

        public FileAttributes GetAttributes(string path) => fileSystem.GetAttributes(path);
    }
}
