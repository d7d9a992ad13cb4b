using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Brings one sandbox conversion output (a GGUF or ONNX file with its two sidecars) into normal
/// intake: the review binds it to its verified source registry entry and the sandbox receipt, and
/// the owner-approved stage/process copies it into intake, processes it, and accepts it only when
/// intake stored exactly that artifact.
/// </summary>
public sealed class LocalModelConvertedOutputIntakeService : ILocalModelConvertedOutputIntakeService
{
    private readonly IFileSystem fileSystem;
    private readonly ILocalModelIntakeService intakeService;

    public LocalModelConvertedOutputIntakeService(IFileSystem fileSystem, ILocalModelIntakeService intakeService)
    {
        this.fileSystem = fileSystem;
        this.intakeService = intakeService;
    }

    public async Task<LocalModelConvertedOutputIntakeReviewResult> ReviewConvertedOutputAsync(
        LocalModelConvertedOutputIntakeRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var folderReview = await intakeService.ReviewFolderForIntakeAsync(
            new LocalModelFolderIntakeReviewRequest
            {
                SourceFolderPath = request.SourceFolderPath,
                IntakePackageName = request.IntakePackageName,
                ArtifactFileName = request.ArtifactFileName
            },
            generatedUtc,
            cancellationToken).ConfigureAwait(false);
        var registry = await intakeService.LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        var source = registry.Entries.FirstOrDefault(entry =>
            string.Equals(entry.EntryId, request.SourceEntryId.Trim(), StringComparison.OrdinalIgnoreCase) &&
            string.Equals(entry.Sha256, request.SourceSha256.Trim(), StringComparison.OrdinalIgnoreCase));
        var sourceBound = source is not null && source.Status.HasVerifiedStoredSnapshot();

        var artifactName = folderReview.SelectedModelArtifactName;
        var artifactPath = artifactName.Length == 0 ? string.Empty : Path.Combine(Path.GetFullPath(request.SourceFolderPath.Trim()), artifactName);
        var artifact = await HashAsync(artifactPath, cancellationToken).ConfigureAwait(false);
        var license = await HashAsync(artifactPath.Length == 0 ? string.Empty : LocalModelSidecarPaths.GetLicenseSidecarPath(artifactPath), cancellationToken).ConfigureAwait(false);
        var inventory = await HashAsync(artifactPath.Length == 0 ? string.Empty : LocalModelSidecarPaths.GetInventorySidecarPath(artifactPath), cancellationToken).ConfigureAwait(false);
        var handoff = LocalModelConversionOutputHandoffEvidence.Validate(
            request.SourceEntryId,
            request.SourceSha256,
            Path.GetExtension(request.ArtifactFileName.Trim()).TrimStart('.'),
            request.ArtifactFileName,
            artifact.Sha256,
            artifact.SizeBytes,
            artifactName + LocalModelSidecarPaths.LicenseSuffix,
            license.Sha256,
            artifactName + LocalModelSidecarPaths.InventorySuffix,
            inventory.Sha256,
            request.SandboxReceiptSha256);

        var findings = new List<string>(folderReview.ReadyForStage ? [] : folderReview.Findings);
        findings.AddRange(handoff.Findings);
        if (!sourceBound)
        {
            findings.Add("Converted output review blocked: the source entry is not a verified stored registry snapshot with that SHA-256.");
        }

        return new LocalModelConvertedOutputIntakeReviewResult
        {
            GeneratedUtc = generatedUtc,
            SourceFolderName = folderReview.SourceFolderName,
            IntakePackageName = folderReview.IntakePackageRelativePath,
            SourceRegistryBound = sourceBound,
            SourceRegistryStatus = source?.Status ?? LocalModelRegistryStatus.VerificationBlocked,
            HandoffEvidence = handoff,
            FolderReview = folderReview,
            ReadyForIntakeReview = folderReview.ReadyForStage && handoff.IsAccepted && sourceBound,
            RuntimeExecutionAllowed = false,
            Findings = findings.Distinct(StringComparer.Ordinal).ToList()
        };
    }

    public async Task<LocalModelConvertedOutputStageProcessResult> StageAndProcessConvertedOutputAsync(
        LocalModelConvertedOutputIntakeRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        var review = await ReviewConvertedOutputAsync(request, generatedUtc, cancellationToken).ConfigureAwait(false);
        var target = LocalModelConvertedOutputIntakeTarget.Create(request.IntakePackageName, request.ArtifactFileName, review.HandoffEvidence.OutputSha256, review.HandoffEvidence.TargetFormat);
        var result = new LocalModelConvertedOutputStageProcessResult
        {
            GeneratedUtc = generatedUtc,
            Review = review,
            ConvertedArtifactTarget = target,
            RuntimeExecutionAllowed = false
        };
        LocalModelConvertedOutputStageProcessResult Blocked(LocalModelConvertedOutputStageProcessResult current, IReadOnlyList<string> findings) =>
            current with { ConvertedArtifactAcceptance = LocalModelConvertedOutputIntakeTargetAcceptance.Blocked(target.IntakeRelativePath, findings), Findings = findings };

        if (!request.UserApprovedStage)
        {
            return Blocked(result, ["Converted output stage blocked: owner approval is required before copying into app-local intake."]);
        }

        if (!review.ReadyForIntakeReview || !target.IsValid)
        {
            return Blocked(result, [.. review.Findings, .. target.Findings]);
        }

        var stage = await intakeService.StageFolderToIntakeAsync(
            new LocalModelFolderIntakeStageRequest
            {
                SourceFolderPath = request.SourceFolderPath,
                IntakePackageName = request.IntakePackageName,
                ArtifactFileName = request.ArtifactFileName,
                UserApprovedStage = true
            },
            generatedUtc,
            cancellationToken).ConfigureAwait(false);
        result = result with { Stage = stage };
        if (stage.Outcome != LocalModelFolderIntakeStageOutcome.Staged)
        {
            return Blocked(result, stage.Findings);
        }

        var process = await intakeService.ProcessIntakeAsync(generatedUtc, cancellationToken).ConfigureAwait(false);
        var acceptance = target.Evaluate(process);
        return result with { Process = process, ConvertedArtifactAcceptance = acceptance, Findings = acceptance.Findings };
    }

    private async Task<(string Sha256, long SizeBytes)> HashAsync(string path, CancellationToken cancellationToken) =>
        path.Length > 0 && fileSystem.FileExists(path)
            ? (await LocalModelSidecarEvidence.ComputeSha256Async(fileSystem, path, cancellationToken).ConfigureAwait(false), fileSystem.GetFileInfo(path).Length)
            : (string.Empty, 0);
}
