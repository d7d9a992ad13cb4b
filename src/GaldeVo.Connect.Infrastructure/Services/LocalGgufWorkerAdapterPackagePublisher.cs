using System.Globalization;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Publishes the GGUF worker program (the GaldeVo.Connect.GgufWorker output) as a worker engine
/// package: preview builds and checks the package, install also installs it into the app-local GGUF
/// engine folder. The manifest records the worker executable that exists in the folder (with
/// ".exe" on Windows, without an extension elsewhere).
/// </summary>
public sealed class LocalGgufWorkerAdapterPackagePublisher : ILocalGgufWorkerAdapterPackagePublisher
{
    private const string WorkerExecutableName = "GaldeVo.Connect.GgufWorker";

    private readonly IAppDataPathProvider pathProvider;
    private readonly ILocalGgufWorkerEngineAdapter adapter;
    private readonly ILocalWorkerEnginePackageBuilder builder;
    private readonly ILocalWorkerEnginePackageInstaller installer;

    public LocalGgufWorkerAdapterPackagePublisher(
        IAppDataPathProvider pathProvider,
        ILocalGgufWorkerEngineAdapter adapter,
        ILocalWorkerEnginePackageBuilder builder,
        ILocalWorkerEnginePackageInstaller installer)
    {
        this.pathProvider = pathProvider;
        this.adapter = adapter;
        this.builder = builder;
        this.installer = installer;
    }

    /// <summary>The worker program shipped with the app, in its own folder beside the app.</summary>
    public string GetDefaultAdapterOutputDirectory() => Path.Combine(AppContext.BaseDirectory, "GgufWorker");

    public string GetPackageOutputDirectory() => Path.Combine(pathProvider.GetRootDirectory(), "Models", "Runtime", "Gguf", "Packages");

    /// <summary>
    /// The stamp is UTC to the millisecond, so publishes within the same millisecond share a path.
    /// </summary>
    public string CreateDefaultOutputPackagePath(DateTimeOffset generatedUtc) =>
        Path.Combine(GetPackageOutputDirectory(), $"galdevo-gguf-worker-{generatedUtc.UtcDateTime.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture)}.zip");

    public Task<LocalGgufWorkerAdapterPackagePublishResult> PreviewGgufAdapterPackageAsync(LocalGgufWorkerAdapterPackagePublishRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default) =>
        PublishAsync(request, install: false, generatedUtc, cancellationToken);

    public Task<LocalGgufWorkerAdapterPackagePublishResult> InstallGgufAdapterPackageAsync(LocalGgufWorkerAdapterPackagePublishRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default) =>
        PublishAsync(request, install: true, generatedUtc, cancellationToken);

    private async Task<LocalGgufWorkerAdapterPackagePublishResult> PublishAsync(
        LocalGgufWorkerAdapterPackagePublishRequest request,
        bool install,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken)
    {
        // A blank or whitespace-only value counts as absent and falls back to the default.
        var folder = string.IsNullOrWhiteSpace(request.AdapterOutputDirectory) ? GetDefaultAdapterOutputDirectory() : request.AdapterOutputDirectory;
        var output = string.IsNullOrWhiteSpace(request.OutputPackagePath) ? CreateDefaultOutputPackagePath(generatedUtc) : request.OutputPackagePath;
        // The ".exe" name is used only if that file exists in the folder; otherwise the bare name
        // is passed, and the builder decides whether it is acceptable.
        var executable = File.Exists(Path.Combine(folder, WorkerExecutableName + ".exe")) ? WorkerExecutableName + ".exe" : WorkerExecutableName;
        var build = await builder.BuildGgufPackageAsync(new LocalWorkerEnginePackageBuildRequest
        {
            EngineKind = LocalWorkerEngineBoundary.LocalModelEngineKind,
            PackageFolder = folder,
            OutputPackagePath = output,
            ExecutableRelativePath = executable,
            LicenseId = request.LicenseId,
            Revision = request.Revision,
            UserApprovedBuild = request.UserApprovedBuild
        }, generatedUtc, cancellationToken).ConfigureAwait(false);
        // A successful build reads as PreviewVerified even when an install was requested; that
        // outcome is replaced only after the install.
        var result = new LocalGgufWorkerAdapterPackagePublishResult
        {
            Outcome = build.Outcome == LocalWorkerEnginePackageBuildOutcome.Built
                ? LocalGgufWorkerAdapterPackagePublishOutcome.PreviewVerified
                : LocalGgufWorkerAdapterPackagePublishOutcome.Blocked,
            GeneratedUtc = generatedUtc,
            AdapterOutputDirectory = folder,
            OutputPackagePath = output,
            OutputPackageFileName = build.OutputPackageFileName,
            PackageSha256 = build.PackageSha256,
            ManifestSha256 = build.ManifestSha256,
            ExecutableSha256 = build.ExecutableSha256,
            FileInventorySha256 = build.FileInventorySha256,
            FileCount = build.FileCount,
            ManifestEvidenceReceiptSha256 = build.ManifestEvidenceReceiptSha256,
            EngineRootDirectory = adapter.GetEngineRootDirectory(),
            EngineManifestPath = adapter.GetManifestPath(),
            Findings = build.Findings
        };
        // Installing happens only after a successful build, and only from the path just built.
        if (!install || result.Outcome == LocalGgufWorkerAdapterPackagePublishOutcome.Blocked)
        {
            return result;
        }

        var installed = await installer.InstallGgufPackageAsync(new LocalWorkerEnginePackageInstallRequest
        {
            SourcePackagePath = output,
            UserApprovedInstall = request.UserApprovedInstall
        }, generatedUtc, cancellationToken).ConfigureAwait(false);
        // The install's hashes, count and findings replace the build's values, while the package
        // file name and package hash stay as the build reported them.
        return result with
        {
            Outcome = installed.Outcome == LocalWorkerEnginePackageInstallOutcome.Installed
                ? LocalGgufWorkerAdapterPackagePublishOutcome.Installed
                : LocalGgufWorkerAdapterPackagePublishOutcome.Blocked,
            ManifestSha256 = installed.ManifestSha256,
            ExecutableSha256 = installed.ExecutableSha256,
            FileInventorySha256 = installed.FileInventorySha256,
            FileCount = installed.FileCount,
            ManifestEvidenceReceiptSha256 = installed.ManifestEvidenceReceiptSha256,
            Findings = installed.Findings
        };
    }
}
