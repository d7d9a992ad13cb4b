using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using SOLVELIA.LmRuntime.Tests;

namespace GaldeVo.Connect.Tests.GgufWorker;

/// <summary>
/// The built worker beside the tests, the tiny Llama written as GGUF, and a request that passes
/// every worker gate. tests/tiny-gguf.cs calls WriteModel, Request and Json by name for the README.
/// </summary>
internal static class GgufWorkerProcess
{
    public const string Contract = "galdevo.runtime.gguf.chat-instruct.v1";

    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>The apphost that the worker project builds: no extension here, .exe on Windows.</summary>
    public static string ExecutablePath { get; } = Path.Combine(
        AppContext.BaseDirectory,
        OperatingSystem.IsWindows() ? "GaldeVo.Connect.GgufWorker.exe" : "GaldeVo.Connect.GgufWorker");

    public static LocalChatSolveliaRuntimeContext SolveliaContext { get; } = new()
    {
        LoadedSolveliaProfilePresent = true,
        LoadedSolveliaProfileId = "p1",
        LoadedSolveliaProfileDisplayName = "Profile One",
        LoadedSolveliaLoadSessionId = "load-1",
        LoadedSolveliaUaiRelativePath = "Memories/Profiles/p1/.uai",
        LoadedSolveliaSessionRelativePath = "Memories/Sessions/load-1.json",
        LongTermMemoryRootId = "root-1",
        LongTermMemoryRootRelativePath = "Profiles/p1",
        LongTermMemoryMode = "Isolated",
    };

    /// <summary>
    /// The tiny Llama with "A" as its end-of-sequence token, so "user: AB" continues with C and ends on A,
    /// and a context that holds a chat prompt assembled with the built-in profile's memory before it.
    /// </summary>
    public static string WriteModel(string path) =>
        TestGgufWriter.ForLlama(TinyLlama.Config, TinyLlama.Weights(), TinyLlama.Tokens)
            .Add("tokenizer.ggml.eos_token_id", 1u)
            .Add("llama.context_length", 4096u)
            .Save(path);

    /// <summary>Copies the built worker (its apphost, program files and the assemblies beside it) into a folder.</summary>
    public static void CopyBuiltWorker(string folder)
    {
        Directory.CreateDirectory(folder);
        foreach (var file in Directory.GetFiles(AppContext.BaseDirectory)
                     .Where(file => file.EndsWith(".dll", StringComparison.Ordinal) || Path.GetFileName(file).StartsWith("GaldeVo.Connect.GgufWorker", StringComparison.Ordinal)))
        {
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }
    }

    public static string Sha256(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();

    public static LocalWorkerProtocolRequest Request(string modelPath, string prompt = "user: AB")
    {
        var model = File.ReadAllBytes(modelPath);
        return new LocalWorkerProtocolRequest
        {
            WorkerContract = Contract,
            SessionId = "session-1",
            TurnId = "turn-1",
            RuntimeEvidenceReceiptSha256 = Sha256("runtime"u8.ToArray()),
            WorkerEngineManifestEvidenceReceiptSha256 = Sha256("receipt"u8.ToArray()),
            WorkerEngineManifestSha256 = Sha256("manifest"u8.ToArray()),
            WorkerEngineExecutableSha256 = Sha256("executable"u8.ToArray()),
            PromptText = prompt,
            PromptSha256 = LocalWorkerProtocolEvidenceRules.ComputeSha256(prompt),
            PromptCharacterCount = prompt.Length,
            ModelPath = modelPath,
            ModelRelativePath = Path.GetFileName(modelPath),
            ModelSha256 = Sha256(model),
            ModelByteCount = model.Length,
            RuntimeOffload = LocalWorkerProtocolRuntimeOffload.Empty,
            SolveliaRuntimeContext = SolveliaContext,
            Temperature = 0.7,
            TopP = 0.9,
            MaximumOutputTokens = 4,
            ContextWindowTokens = 64,
        };
    }

    /// <summary>Runs the worker on one request line and returns its exit code and its events.</summary>
    public static async Task<(int ExitCode, IReadOnlyList<LocalModelWorkerStreamEvent> Events)> RunAsync(LocalWorkerProtocolRequest request)
    {
        var start = new ProcessStartInfo(ExecutablePath)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        using var process = Process.Start(start)!;
        await process.StandardInput.WriteLineAsync(JsonSerializer.Serialize(request, Json));
        process.StandardInput.Close();
        var output = await process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();
        var events = output.Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(line => JsonSerializer.Deserialize<LocalModelWorkerStreamEvent>(line, Json)!)
            .ToList();
        return (process.ExitCode, events);
    }
}
