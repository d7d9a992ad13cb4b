using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Provide the read-only executable boundary law for the app-local GGUF worker engine path.
/// </summary>
public sealed record LocalModelWorkerExecutableBoundary
{
    /// <summary>Engine root relative to the workspace root.</summary>
    [Display(Name = "Engine Root Relative Path")]
    public string EngineRootRelativePath { get; init; } = @"Models\Runtime\Engines\GGUF";

    /// <summary>Worker engine manifest relative to the workspace root.</summary>
    [Display(Name = "Engine Manifest Relative Path")]
    public string EngineManifestRelativePath { get; init; } = @"Models\Runtime\Engines\GGUF\local-gguf-worker-engine.json";

    /// <summary>Worker workload contract expected before any future bridge can run.</summary>
    [Display(Name = "Required Worker Contract")]
    public string RequiredWorkerContract { get; init; } = "galdevo.runtime.gguf.chat-instruct.v1";

    /// <summary>Adapter protocol expected before any future worker can run.</summary>
    [Display(Name = "Required Adapter Protocol")]
    public string RequiredAdapterProtocol { get; init; } = "galdevo.worker.stdin-stdout-jsonl.v1";

    /// <summary>Whether process launch is enabled by default.</summary>
    [Display(Name = "Process Launch Enabled By Default")]
    public bool ProcessLaunchEnabledByDefault { get; init; }

    /// <summary>Whether shell execution is allowed.</summary>
    [Display(Name = "Shell Execution Allowed")]
    public bool ShellExecutionAllowed { get; init; }

    /// <summary>Whether network access is allowed.</summary>
    [Display(Name = "Network Access Allowed")]
    public bool NetworkAccessAllowed { get; init; }

    /// <summary>Whether provider APIs are allowed.</summary>
    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    /// <summary>Whether telemetry is allowed.</summary>
    [Display(Name = "Telemetry Allowed")]
    public bool TelemetryAllowed { get; init; }

    /// <summary>Whether tool invocation or local command execution is allowed.</summary>
    [Display(Name = "Command Execution Allowed")]
    public bool CommandExecutionAllowed { get; init; }

    /// <summary>Whether prompt text persistence is allowed.</summary>
    [Display(Name = "Prompt Text Persistence Allowed")]
    public bool PromptTextPersistenceAllowed { get; init; }

    /// <summary>Executable extensions blocked by bridge policy.</summary>
    [Display(Name = "Blocked Executable Extensions")]
    public IReadOnlyList<string> BlockedExecutableExtensions { get; init; } =
    [
        ".cmd",
        ".bat",
        ".ps1",
        ".sh",
        ".py",
        ".dll"
    ];

    /// <summary>Executable file names blocked by bridge policy.</summary>
    [Display(Name = "Blocked Executable File Names")]
    public IReadOnlyList<string> BlockedExecutableFileNames { get; init; } =
    [
        "cmd.exe",
        "powershell.exe",
        "pwsh.exe",
        "python.exe",
        "pythonw.exe",
        "node.exe",
        "wscript.exe",
        "cscript.exe"
    ];

    /// <summary>Raw upstream engine executable names rejected as app-worker targets.</summary>
    [Display(Name = "Blocked Raw Engine Executable File Names")]
    public IReadOnlyList<string> BlockedRawEngineExecutableFileNames { get; init; } =
    [
        "llama-cli.exe",
        "llama-server.exe",
        "llama.exe",
        "main.exe",
        "server.exe",
        "onnxruntime.exe",
        "onnxruntime-genai.exe",
        "onnxruntime_genai.exe",
        "ort.exe",
        "ort-model.exe"
    ];

    /// <summary>Package file extensions blocked from inference payload admission.</summary>
    [Display(Name = "Blocked Package File Extensions")]
    public IReadOnlyList<string> BlockedPackageFileExtensions { get; init; } =
    [
        ".gguf",
        ".onnx",
        ".safetensors",
        ".pt",
        ".pth",
        ".ckpt",
        ".pb",
        ".tflite",
        ".py",
        ".ps1",
        ".cmd",
        ".bat",
        ".sh"
    ];

    /// <summary>Manifest gate statement.</summary>
    [Display(Name = "Manifest Gate Statement")]
    public string ManifestGateStatement { get; init; } =
        "GGUF worker execution requires an app-local manifest, matching executable SHA-256, closed provider/network/telemetry/tool flags, and verified runtime readiness.";
}
