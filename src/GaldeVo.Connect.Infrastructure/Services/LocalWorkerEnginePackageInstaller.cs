using System.IO.Compression;
using System.Security.Cryptography;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Installs a worker engine package (a .zip holding the engine files and their manifest) into the
/// app-local engine folder. The package is unpacked beside the engine folder first and its manifest
/// evidence checked there by the engine's own adapter; only a verified package replaces the
/// installed engine, which is then checked again in place.
/// </summary>
public sealed class LocalWorkerEnginePackageInstaller : ILocalWorkerEnginePackageInstaller
{
    private readonly LocalExecutableWorkerEngineAdapterBase ggufAdapter;
    private readonly LocalExecutableWorkerEngineAdapterBase onnxAdapter;

    public LocalWorkerEnginePackageInstaller(ILocalGgufWorkerEngineAdapter ggufAdapter, ILocalOnnxWorkerEngineAdapter onnxAdapter)
    {
        this.ggufAdapter = AsExecutableAdapter(ggufAdapter);
        this.onnxAdapter = AsExecutableAdapter(onnxAdapter);
    }

    public Task<LocalWorkerEnginePackageInstallResult> PreviewGgufPackageAsync(string packagePath, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default) =>
        Task.FromResult(Run(ggufAdapter, "GGUF", new LocalWorkerEnginePackageInstallRequest { SourcePackagePath = packagePath }, install: false, generatedUtc));

    public Task<LocalWorkerEnginePackageInstallResult> PreviewOnnxPackageAsync(string packagePath, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default) =>
        Task.FromResult(Run(onnxAdapter, "ONNX", new LocalWorkerEnginePackageInstallRequest { EngineKind = "ONNX", SourcePackagePath = packagePath }, install: false, generatedUtc));

    public Task<LocalWorkerEnginePackageInstallResult> InstallGgufPackageAsync(LocalWorkerEnginePackageInstallRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default) =>
        Task.FromResult(Run(ggufAdapter, "GGUF", request, install: true, generatedUtc));

    public Task<LocalWorkerEnginePackageInstallResult> InstallOnnxPackageAsync(LocalWorkerEnginePackageInstallRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default) =>
        Task.FromResult(Run(onnxAdapter, "ONNX", request, install: true, generatedUtc));

    /// <summary>The registered engine adapters are the app-local executable ones.</summary>
    internal static LocalExecutableWorkerEngineAdapterBase AsExecutableAdapter(ILocalModelWorkerEngineAdapter adapter) =>
        adapter as LocalExecutableWorkerEngineAdapterBase
        ?? throw new ArgumentException("Worker engine packages install only into an app-local executable worker engine.", nameof(adapter));

    /// <summary>
    /// Unpacks a package into a fresh folder beside the engine folder and reads its manifest
    /// evidence there. The caller deletes the folder; it is null when the package cannot be read.
    /// </summary>
    internal static (string? StagingDirectory, LocalModelWorkerEngineManifestEvidence Evidence) Stage(string packagePath, LocalExecutableWorkerEngineAdapterBase adapter, string findingPrefix)
    {
        // The staging folder shares the engine folder's parent, so the later Directory.Move stays
        // on one volume. The GUID gives every call its own folder.
        var staging = Path.Combine(Path.GetDirectoryName(adapter.GetEngineRootDirectory())!, $".staging-{Guid.NewGuid():N}");
        try
        {
            // ExtractToDirectory creates the staging folder itself.
            ZipFile.ExtractToDirectory(packagePath, staging);
        }
        catch (Exception exception) when (exception is IOException or InvalidDataException or UnauthorizedAccessException)
        {
            // This removes whatever was partly extracted before the failure. The returned folder
            // is null, so the caller has nothing to delete.
            DeleteDirectory(staging);
            return (null, new LocalModelWorkerEngineManifestEvidence { Findings = [$"{findingPrefix}: package could not be unpacked as a .zip package."] });
        }

        return (staging, adapter.GetManifestEvidence(staging, Path.Combine(staging, adapter.ManifestFileName)));
    }

    internal static string HashFile(string path)
    {
        using var stream = File.OpenRead(path);
        // The result is 64 lowercase hex characters, the same form on every call.
        return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
    }

    internal static void DeleteDirectory(string? path)
    {
        // A null or already-removed path is a no-op, so callers may delete unconditionally.
        if (path is not null && Directory.Exists(path))
        {
            Directory.Delete(path, recursive: true);
        }
    }

    /// <summary>
    /// Preview and install share these checks. Only an install with a verified package changes the
    /// engine folder.
    /// </summary>
    private static LocalWorkerEnginePackageInstallResult Run(
        LocalExecutableWorkerEngineAdapterBase adapter,
        string engineKind,
        LocalWorkerEnginePackageInstallRequest request,
        bool install,
        DateTimeOffset generatedUtc)
    {
        var prefix = $"{engineKind} worker package {(install ? "install" : "preview")} blocked";
        var packagePath = request.SourcePackagePath ?? string.Empty;
        var result = new LocalWorkerEnginePackageInstallResult
        {
            GeneratedUtc = generatedUtc,
            EngineKind = engineKind,
            SourcePackageFileName = Path.GetFileName(packagePath),
            EngineRootDirectory = adapter.GetEngineRootDirectory(),
            EngineManifestPath = adapter.GetManifestPath()
        };
        var findings = new List<string>();
        // Preview never writes to the engine folder, so approval is required only for install.
        if (install && !request.UserApprovedInstall)
        {
            findings.Add($"{prefix}: the user must approve the package install.");
        }

        if (!string.Equals(request.EngineKind, engineKind, StringComparison.Ordinal))
        {
            findings.Add($"{prefix}: the request names engine kind {request.EngineKind}.");
        }

        if (!string.Equals(Path.GetExtension(packagePath), ".zip", StringComparison.OrdinalIgnoreCase) || !File.Exists(packagePath))
        {
            findings.Add($"{prefix}: package file is missing or is not a .zip package.");
        }

        if (findings.Count > 0)
        {
            return result with { Findings = findings };
        }

        // The package hash is recorded before unpacking, so it is reported even when the package
        // is blocked.
        result = result with { PackageSha256 = HashFile(packagePath) };
        var (staging, evidence) = Stage(packagePath, adapter, prefix);
        try
        {
            // Both preview and unverified packages stop here. The finally block still deletes the
            // staging folder.
            if (!evidence.IsVerified || !install)
            {
                return WithEvidence(result, evidence) with
                {
                    Outcome = evidence.IsVerified ? LocalWorkerEnginePackageInstallOutcome.PreviewVerified : LocalWorkerEnginePackageInstallOutcome.Blocked
                };
            }

            var root = adapter.GetEngineRootDirectory();
            // Directory.Move fails when the target exists, so the installed engine is removed
            // first.
            DeleteDirectory(root);
            Directory.Move(staging!, root);
            // The installed copy is checked again in its final place, and that evidence, not the
            // staging evidence, decides the outcome.
            var installed = adapter.GetManifestEvidence();
            return WithEvidence(result, installed) with
            {
                Outcome = installed.IsVerified ? LocalWorkerEnginePackageInstallOutcome.Installed : LocalWorkerEnginePackageInstallOutcome.Blocked
            };
        }
        finally
        {
            // After a successful move the staging path no longer exists, so this does nothing.
            DeleteDirectory(staging);
        }
    }

    /// <summary>
    /// The evidence findings replace the result's findings rather than adding to them.
    /// </summary>
    private static LocalWorkerEnginePackageInstallResult WithEvidence(LocalWorkerEnginePackageInstallResult result, LocalModelWorkerEngineManifestEvidence evidence) =>
        result with
        {
            ManifestSha256 = evidence.ManifestSha256,
            ExecutableSha256 = evidence.ExecutableSha256,
            FileInventorySha256 = evidence.FileInventorySha256,
            FileCount = evidence.FileCount,
            ManifestEvidenceReceiptSha256 = evidence.ManifestEvidenceReceiptSha256,
            Findings = evidence.Findings
        };
}
