/*
 * Turns model-source discovery results and folder picks into records the UI can bind to, each
 * labelled through Display attributes. A discovery candidate plus a source root becomes folder
 * intake field values. A picked folder path becomes a stage path and package name. Two approval
 * flags decide whether sidecars may be written. Each Create method checks its inputs in a fixed
 * order and returns at the first failure, with the flag left false and only StatusText set. Text
 * containing "://" is blocked or blanked at every step.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// One discovered source folder. Strings default to empty and lists to empty arrays, so a property
/// that is never set reads as empty rather than null.
/// </summary>
public sealed record LocalModelSourceFolderDiscoveryCandidate
{
    [Display(Name = "Source Folder Relative Path")]
    public string SourceFolderRelativePath { get; init; } = string.Empty;

    [Display(Name = "Source Folder Name")]
    public string SourceFolderName { get; init; } = string.Empty;

    [Display(Name = "Intake Package Relative Path")]
    public string IntakePackageRelativePath { get; init; } = string.Empty;

    [Display(Name = "Source File Count")]
    public int SourceFileCount { get; init; }

    [Display(Name = "Source File Names")]
    public IReadOnlyList<string> SourceFileNames { get; init; } = Array.Empty<string>();

    [Display(Name = "Model Artifact Names")]
    public IReadOnlyList<string> ModelArtifactNames { get; init; } = Array.Empty<string>();

    [Display(Name = "Selected Model Artifact Name")]
    public string SelectedModelArtifactName { get; init; } = string.Empty;

    [Display(Name = "Stage Readiness State")]
    public string StageReadinessState { get; init; } = string.Empty;

    [Display(Name = "Required For Stage Action")]
    public string RequiredForStageAction { get; init; } = string.Empty;

    /// <summary>
    /// Checked ahead of ReadyForStage when the review status is built, so a candidate with both set
    /// gets the artifact-selection message.
    /// </summary>
    [Display(Name = "Requires Artifact Selection")]
    public bool RequiresArtifactSelection { get; init; }

    [Display(Name = "Ready For Stage")]
    public bool ReadyForStage { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}

public sealed record LocalModelSourceDiscoveryCandidateFillProjection
{
    [Display(Name = "Can Fill Folder Intake Fields")]
    public bool CanFillFolderIntakeFields { get; init; }

    [Display(Name = "Selected Folder Stage Path")]
    public string SelectedFolderStagePath { get; init; } = string.Empty;

    [Display(Name = "Folder Stage Package Name")]
    public string FolderStagePackageName { get; init; } = string.Empty;

    [Display(Name = "Folder Sidecar Artifact File Name")]
    public string FolderSidecarArtifactFileName { get; init; } = string.Empty;

    [Display(Name = "Folder Review Status")]
    public string FolderReviewStatus { get; init; } = string.Empty;

    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    /// <summary>
    /// The null-candidate check comes before the root check, so when both are missing the caller
    /// sees the candidate message.
    /// </summary>
    public static LocalModelSourceDiscoveryCandidateFillProjection Create(
        string? sourceRootPath,
        LocalModelSourceFolderDiscoveryCandidate? candidate)
    {
        if (candidate is null)
        {
            return new LocalModelSourceDiscoveryCandidateFillProjection
            {
                StatusText = "Select a source discovery candidate before using it for folder intake review.",
            };
        }

        if (string.IsNullOrWhiteSpace(sourceRootPath))
        {
            return new LocalModelSourceDiscoveryCandidateFillProjection
            {
                StatusText = "Select a local model source root before using a discovery candidate.",
            };
        }

        // A relative path of "models/llama" under root "/srv" gives the full path
        // "/srv/models/llama". GetFullPath also resolves "." and ".." segments. If the relative
        // path is itself rooted, Path.Combine returns it and the root is ignored.
        var selectedFolderStagePath = ResolveDiscoveredSourceFolderPath(
            sourceRootPath,
            candidate.SourceFolderRelativePath);
        // The package name and artifact name pass through FormatFieldValue, so a URL-like value
        // fills the field with empty text instead. The resolved stage path is not filtered this
        // way.
        var packageName = FormatFieldValue(candidate.IntakePackageRelativePath);
        var sidecarArtifactFileName = FormatFieldValue(candidate.SelectedModelArtifactName);

        // CanFillFolderIntakeFields is true only on this path, after a candidate and a non-blank
        // root are both present. The status text changes only on RequiresArtifactSelection.
        return new LocalModelSourceDiscoveryCandidateFillProjection
        {
            CanFillFolderIntakeFields = true,
            SelectedFolderStagePath = selectedFolderStagePath,
            FolderStagePackageName = packageName,
            FolderSidecarArtifactFileName = sidecarArtifactFileName,
            FolderReviewStatus = CreateFolderReviewStatus(candidate),
            StatusText = candidate.RequiresArtifactSelection
                ? "Discovery candidate filled the package folder fields. Enter one artifact file name from the candidate before review."
                : "Discovery candidate filled the package folder fields. Review the folder before staging.",
        };
    }

    /// <summary>
    /// Priority is artifact selection first, then findings shown by ReadyForStage being false, then
    /// ready. Every branch still asks for an explicit review before staging.
    /// </summary>
    private static string CreateFolderReviewStatus(
        LocalModelSourceFolderDiscoveryCandidate candidate)
    {
        if (candidate.RequiresArtifactSelection)
        {
            return "Discovery candidate requires one exact artifact file name before review, sidecar writing, or staging.";
        }

        if (!candidate.ReadyForStage)
        {
            return "Discovery candidate has findings. Review or write required sidecars before staging.";
        }

        return "Discovery candidate is ready for explicit review. Run Review Folder before staging.";
    }

    private static string ResolveDiscoveredSourceFolderPath(
        string sourceRootPath,
        string sourceFolderRelativePath)
    {
        // A blank relative path or "." (ordinal match) means the candidate is the root itself. The
        // trimmed root is returned without GetFullPath.
        if (string.IsNullOrWhiteSpace(sourceFolderRelativePath)
            || string.Equals(sourceFolderRelativePath, ".", StringComparison.Ordinal))
        {
            return sourceRootPath.Trim();
        }

        return Path.GetFullPath(Path.Combine(sourceRootPath, sourceFolderRelativePath));
    }

    private static string FormatFieldValue(string? value)
    {
        var formatted = (value ?? string.Empty).Trim();
        return formatted.Length == 0
            || formatted.Contains("://", StringComparison.OrdinalIgnoreCase)
                ? string.Empty
                : formatted;
    }
}

/// <summary>
/// Projection for a folder the user picked by hand. The trimmed path is kept as typed and not made
/// absolute.
/// </summary>
public sealed record LocalModelFolderStagePathSelectionProjection
{
    [Display(Name = "Can Apply Selection")]
    public bool CanApplySelection { get; init; }

    [Display(Name = "Selected Folder Stage Path")]
    public string SelectedFolderStagePath { get; init; } = string.Empty;

    [Display(Name = "Folder Stage Package Name")]
    public string FolderStagePackageName { get; init; } = string.Empty;

    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    public static LocalModelFolderStagePathSelectionProjection Create(
        string? selectedFolderPath,
        string? currentPackageName)
    {
        // Checks run in this order: empty after trimming means nothing was picked, and "://"
        // anywhere blocks the pick.
        var selectedPath = (selectedFolderPath ?? string.Empty).Trim();
        if (selectedPath.Length == 0)
        {
            return new LocalModelFolderStagePathSelectionProjection
            {
                StatusText = "No local model package folder was selected.",
            };
        }

        if (selectedPath.Contains("://", StringComparison.OrdinalIgnoreCase))
        {
            return new LocalModelFolderStagePathSelectionProjection
            {
                StatusText = "Local model package folder selection was blocked before folder review.",
            };
        }

        return new LocalModelFolderStagePathSelectionProjection
        {
            CanApplySelection = true,
            SelectedFolderStagePath = selectedPath,
            FolderStagePackageName = ResolvePackageName(selectedPath, currentPackageName),
            StatusText = "Local model package folder selected. Review the folder before staging.",
        };
    }

    private static string ResolvePackageName(
        string selectedFolderPath,
        string? currentPackageName)
    {
        // An existing usable package name always wins over the folder name.
        var package = FormatFieldValue(currentPackageName);
        if (package.Length > 0)
        {
            return package;
        }

        // Trailing separators are trimmed first, so "/data/models/llama/" gives "llama" and not an
        // empty name.
        var folderName = Path.GetFileName(
            selectedFolderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        // When no usable name is left, for example a path of "/" that trims to empty, the fixed
        // name "LocalModelPackageFolder" is used.
        return FormatFieldValue(folderName).Length == 0
            ? "LocalModelPackageFolder"
            : FormatFieldValue(folderName);
    }

    /// <summary>
    /// Applies the same trimming and "://" rule as the fill projection's helper of the same name.
    /// </summary>
    private static string FormatFieldValue(string? value)
    {
        var formatted = (value ?? string.Empty).Trim();
        return formatted.Length == 0
            || formatted.Contains("://", StringComparison.OrdinalIgnoreCase)
                ? string.Empty
                : formatted;
    }
}

/// <summary>
/// Gate for writing sidecar files into the chosen folder. CanWriteSidecars is true only when all
/// three checks in Create pass.
/// </summary>
public sealed record LocalModelFolderSidecarWriteReadinessProjection
{
    [Display(Name = "Can Write Sidecars")]
    public bool CanWriteSidecars { get; init; }

    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    public static LocalModelFolderSidecarWriteReadinessProjection Create(
        string? selectedFolderStagePath,
        bool localUseAllowed,
        bool userApprovedWrite)
    {
        // Only the path text is checked here, not whether the folder exists. A blank or URL-like
        // path fails before either flag is looked at.
        if (string.IsNullOrWhiteSpace(selectedFolderStagePath)
            || selectedFolderStagePath.Contains("://", StringComparison.OrdinalIgnoreCase))
        {
            return new LocalModelFolderSidecarWriteReadinessProjection
            {
                StatusText = "Select a local model package folder before writing sidecars.",
            };
        }

        // The local-use allowance is checked before write approval, so when both are false the
        // allowance message is shown.
        if (!localUseAllowed)
        {
            return new LocalModelFolderSidecarWriteReadinessProjection
            {
                StatusText = "Confirm local model sidecar local-use allowance before writing sidecars.",
            };
        }

        if (!userApprovedWrite)
        {
            return new LocalModelFolderSidecarWriteReadinessProjection
            {
                StatusText = "Check local model sidecar write approval before writing files into the selected folder.",
            };
        }

        return new LocalModelFolderSidecarWriteReadinessProjection
        {
            CanWriteSidecars = true,
            StatusText = "Local model sidecar write readiness passed. Sidecar writing remains local and owner-approved.",
        };
    }
}
