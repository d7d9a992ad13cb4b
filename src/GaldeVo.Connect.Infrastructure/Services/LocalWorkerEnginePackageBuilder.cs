using System.IO.Compression;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Builds a worker engine package from a folder: a .zip with every file of the folder and a
/// manifest that names the engine's contract and adapter protocol, keeps every authority flag
/// closed and pins the executable and each other file by SHA-256. The written package is unpacked
/// once and checked by the engine's adapter, as an install would check it.
/// </summary>
public sealed class LocalWorkerEnginePackageBuilder : ILocalWorkerEnginePackageBuilder
{
    /// <summary>
    /// Web defaults write camelCase property names; indenting only affects layout, not which fields
    /// the manifest holds.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly LocalExecutableWorkerEngineAdapterBase ggufAdapter;
    private readonly LocalExecutableWorkerEngineAdapterBase onnxAdapter;

    public LocalWorkerEnginePackageBuilder(ILocalGgufWorkerEngineAdapter ggufAdapter, ILocalOnnxWorkerEngineAdapter onnxAdapter)
    {
        this.ggufAdapter = LocalWorkerEnginePackageInstaller.AsExecutableAdapter(ggufAdapter);
        this.onnxAdapter = LocalWorkerEnginePackageInstaller.AsExecutableAdapter(onnxAdapter);
    }

    public Task<LocalWorkerEnginePackageBuildResult> BuildGgufPackageAsync(LocalWorkerEnginePackageBuildRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default) =>
        Task.FromResult(Build(ggufAdapter, "GGUF", request, generatedUtc));

    public Task<LocalWorkerEnginePackageBuildResult> BuildOnnxPackageAsync(LocalWorkerEnginePackageBuildRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default) =>
        Task.FromResult(Build(onnxAdapter, "ONNX", request, generatedUtc));

    /// <summary>
    /// Runs every request check first and returns them all together as findings. Only a request
    /// with no findings is packed, then unpacked again and checked by the adapter.
    /// </summary>
    private static LocalWorkerEnginePackageBuildResult Build(
        LocalExecutableWorkerEngineAdapterBase adapter,
        string engineKind,
        LocalWorkerEnginePackageBuildRequest request,
        DateTimeOffset generatedUtc)
    {
        var prefix = $"{engineKind} worker package build blocked";
        // A blank path stays empty instead of going to GetFullPath, which throws on an empty
        // string. The empty value then fails the folder check and the .zip check below.
        var folder = string.IsNullOrWhiteSpace(request.PackageFolder) ? string.Empty : Path.GetFullPath(request.PackageFolder);
        var output = string.IsNullOrWhiteSpace(request.OutputPackagePath) ? string.Empty : Path.GetFullPath(request.OutputPackagePath);
        var executableRelativePath = request.ExecutableRelativePath ?? string.Empty;
        var result = new LocalWorkerEnginePackageBuildResult
        {
            GeneratedUtc = generatedUtc,
            EngineKind = engineKind,
            OutputPackageFileName = Path.GetFileName(output)
        };
        var findings = new List<string>();
        if (!request.UserApprovedBuild)
        {
            findings.Add($"{prefix}: the user must approve the package build.");
        }

        if (!string.Equals(request.EngineKind, engineKind, StringComparison.Ordinal))
        {
            findings.Add($"{prefix}: the request names engine kind {request.EngineKind}.");
        }

        if (folder.Length == 0 || !Directory.Exists(folder))
        {
            findings.Add($"{prefix}: package folder is missing.");
        }

        // The output path is tested only when it names a .zip. Without the separator, a folder
        // "C:\pkg" would also match "C:\pkg2\out.zip".
        if (!string.Equals(Path.GetExtension(output), ".zip", StringComparison.OrdinalIgnoreCase))
        {
            findings.Add($"{prefix}: output package path must name a .zip file.");
        }
        else if (folder.Length > 0 && output.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.Ordinal))
        {
            findings.Add($"{prefix}: output package must be written outside the package folder.");
        }

        LocalWorkerProtocolEvidenceRules.ValidateRequiredRelativePath(executableRelativePath, "executable", prefix, findings);
        // Backslashes in the requested relative path are mapped to this platform's separator, so a
        // Windows-style path still resolves here.
        var executablePath = Path.Combine(folder, executableRelativePath.Replace('\\', Path.DirectorySeparatorChar));
        // Existence is only tested once everything else passed, because a missing folder or a
        // rejected relative path makes the combined path meaningless.
        if (findings.Count == 0 && !File.Exists(executablePath))
        {
            findings.Add($"{prefix}: executable {executableRelativePath} is missing from the package folder.");
        }

        if (findings.Count > 0)
        {
            return result with { Findings = findings };
        }

        // The executable is pinned by its own hash and the manifest is written fresh, so neither
        // goes into the file inventory. A manifest already in the folder is replaced, not copied.
        var files = Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
            .Where(path => !string.Equals(path, executablePath, StringComparison.Ordinal)
                           && !string.Equals(Path.GetRelativePath(folder, path), adapter.ManifestFileName, StringComparison.Ordinal))
            .ToList();
        var boundary = adapter.GetExecutableBoundary();
        var manifest = new LocalModelWorkerEngineManifest
        {
            EngineKind = engineKind,
            WorkerContract = boundary.RequiredWorkerContract,
            AdapterProtocol = boundary.RequiredAdapterProtocol,
            ExecutableRelativePath = executableRelativePath,
            ExecutableSha256 = LocalWorkerEnginePackageInstaller.HashFile(executablePath),
            Arguments = request.Arguments,
            Files = files.Select(path => new LocalModelWorkerEngineManifestFile
            {
                // Stored as the code stores relative paths: Windows separators.
                RelativePath = Path.GetRelativePath(folder, path).Replace(Path.DirectorySeparatorChar, '\\'),
                Sha256 = LocalWorkerEnginePackageInstaller.HashFile(path)
            }).ToList(),
            LicenseId = request.LicenseId,
            Revision = request.Revision,
            LocalUseAllowed = true,
            CreatedUtc = generatedUtc
        };

        // Create mode needs the file to be absent. File.Delete does nothing when it is missing.
        Directory.CreateDirectory(Path.GetDirectoryName(output)!);
        File.Delete(output);
        using (var package = ZipFile.Open(output, ZipArchiveMode.Create))
        {
            // Entry names use '/', the zip separator. The executable is packed after the other
            // files.
            foreach (var path in files.Append(executablePath))
            {
                package.CreateEntryFromFile(path, Path.GetRelativePath(folder, path).Replace(Path.DirectorySeparatorChar, '/'));
            }

            // The manifest stream is disposed before the archive, so its bytes are written before
            // the archive closes.
            using var manifestStream = package.CreateEntry(adapter.ManifestFileName).Open();
            JsonSerializer.Serialize(manifestStream, manifest, JsonOptions);
        }

        // Stage returns a null folder when the zip cannot be read, and DeleteDirectory ignores
        // null.
        var (staging, evidence) = LocalWorkerEnginePackageInstaller.Stage(output, adapter, prefix);
        LocalWorkerEnginePackageInstaller.DeleteDirectory(staging);
        // The package file stays on disk even when the outcome is Blocked.
        return result with
        {
            Outcome = evidence.IsVerified ? LocalWorkerEnginePackageBuildOutcome.Built : LocalWorkerEnginePackageBuildOutcome.Blocked,
            PackageSha256 = LocalWorkerEnginePackageInstaller.HashFile(output),
            ManifestSha256 = evidence.ManifestSha256,
            ExecutableSha256 = evidence.ExecutableSha256,
            FileInventorySha256 = evidence.FileInventorySha256,
            FileCount = evidence.FileCount,
            ManifestEvidenceReceiptSha256 = evidence.ManifestEvidenceReceiptSha256,
            Findings = evidence.Findings
        };
    }
}
