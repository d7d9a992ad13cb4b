using System.Globalization;
using System.Security.Cryptography;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Stages a package that the SOLVELIA wizard page downloads straight into app-local intake, with the
/// browser's download UI suppressed, then previews it. Import stays a separate, approved action.
/// </summary>
public sealed class SolveliaWizardExportCaptureService : ISolveliaWizardExportCaptureService
{
    private readonly ISolveliaMemoryPackageService memoryPackageService;
    private readonly IFileSystem fileSystem;

    public SolveliaWizardExportCaptureService(ISolveliaMemoryPackageService memoryPackageService, IFileSystem fileSystem)
    {
        this.memoryPackageService = memoryPackageService;
        this.fileSystem = fileSystem;
    }

    public string GetDownloadStageDirectory() => memoryPackageService.GetIntakeDirectory();

    /// <summary>
    /// Only the file name of the browser's suggested path is kept; a name already in intake gets
    /// the generation time appended, so a capture never overwrites a staged package.
    /// </summary>
    public SolveliaWizardExportCapturePrepareResult PrepareCapture(string browserResultPath, DateTimeOffset generatedUtc)
    {
        var intakeDirectory = GetDownloadStageDirectory();
        // The extension comes from the boundary, so it is the canonical spelling used for any
        // renamed file.
        var extension = memoryPackageService.GetBoundary().CanonicalPackageExtension;
        // The browser reports the path in its own form, Windows separators included.
        var fileName = (browserResultPath ?? string.Empty).Split('/', '\\')[^1].Trim();
        var result = new SolveliaWizardExportCapturePrepareResult
        {
            GeneratedUtc = generatedUtc,
            IntakeDirectory = intakeDirectory,
            BrowserDownloadUiSuppressed = true
        };
        // A name no longer than the extension, such as ".solvelia" alone, has no stem and is
        // rejected. This also keeps the stem slice in the rename from being empty. The extension
        // compare ignores case. A null browser path becomes an empty name and fails here.
        if (fileName.Length <= extension.Length ||
            !fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase) ||
            fileName.Any(character => char.IsControl(character) || Path.GetInvalidFileNameChars().Contains(character)))
        {
            const string blocked = "Wizard export capture blocked: only a .solvelia package download is staged into intake.";
            // A blocked result keeps the default Outcome and has no TargetPath or FileName.
            return result with { Message = blocked, Findings = [blocked] };
        }

        // The directory is created before the existence check so the check and the browser's later
        // write both have a folder to use.
        fileSystem.CreateDirectory(intakeDirectory);
        if (fileSystem.FileExists(Path.Combine(intakeDirectory, fileName)))
        {
            // This cuts the browser's suffix whatever its case and appends the canonical
            // extension. For example, Pack.SOLVELIA becomes Pack-20240102030405 followed by the
            // canonical extension, with the generation time in yyyyMMddHHmmss form.
            fileName = $"{fileName[..^extension.Length]}-{generatedUtc.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)}{extension}";
        }

        return result with
        {
            Outcome = SolveliaMemoryPackageOutcome.Success,
            TargetPath = Path.Combine(intakeDirectory, fileName),
            FileName = fileName,
            Message = $"Wizard export will be staged into app-local intake as {fileName}.",
            Findings = ["Browser download UI is suppressed; the package stays local and is not imported until approved."]
        };
    }

    public async Task<SolveliaWizardExportCaptureCompleteResult> CompleteCaptureAsync(
        string capturedPath,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        var intakeDirectory = GetDownloadStageDirectory();
        // GetFullPath resolves ".." segments, so a relative path cannot pass the directory compare
        // below. The intake path is trimmed because GetDirectoryName returns no trailing
        // separator. A blank input becomes empty and is blocked.
        var fullPath = string.IsNullOrWhiteSpace(capturedPath) ? string.Empty : Path.GetFullPath(capturedPath);
        var result = new SolveliaWizardExportCaptureCompleteResult
        {
            GeneratedUtc = generatedUtc,
            IntakeDirectory = intakeDirectory,
            CapturedPath = fullPath,
            FileName = Path.GetFileName(fullPath)
        };
        // The preview resolves a bare file name against intake, so the capture must sit directly in it.
        if (fullPath.Length == 0 ||
            !string.Equals(Path.GetDirectoryName(fullPath), Path.GetFullPath(intakeDirectory).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase) ||
            !fileSystem.FileExists(fullPath))
        {
            const string blocked = "Wizard export capture blocked: the staged package was not found in app-local intake.";
            return result with { Message = blocked, Findings = [blocked] };
        }

        string sha256;
        // The read stream is disposed before the preview opens the same file. The hash is
        // lowercase hex.
        await using (var stream = fileSystem.OpenRead(fullPath))
        {
            sha256 = Convert.ToHexStringLower(await SHA256.HashDataAsync(stream, cancellationToken).ConfigureAwait(false));
        }

        // Only the bare file name is passed. This is correct only because the capture was
        // confirmed to sit directly in intake.
        var preview = await memoryPackageService.PreviewPackageAsync(result.FileName, generatedUtc, cancellationToken).ConfigureAwait(false);
        // Outcome is Success whenever the file was captured, even if validation blocks it.
        // ReadyForImportApproval carries the validation verdict.
        return result with
        {
            Outcome = SolveliaMemoryPackageOutcome.Success,
            CapturedSizeBytes = fileSystem.GetFileInfo(fullPath).Length,
            CapturedSha256 = sha256,
            ExportCaptured = true,
            ReadyForImportApproval = preview.ReadyForImportApproval,
            Preview = preview,
            Message = preview.ReadyForImportApproval
                ? "Wizard export captured and validated locally. Import waits for local approval."
                : "Wizard export captured but blocked by local package validation.",
            Findings = preview.Findings
        };
    }
}
