using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Read-only converted model output folder selection projection.
/// </summary>
public sealed record LocalModelConvertedOutputFolderSelectionProjection
{
    /// <summary>
    /// Gets whether the selection can be applied to intake review.
    /// </summary>
    [Display(Name = "Can Apply Selection")]
    public bool CanApplySelection { get; init; }

    /// <summary>
    /// Gets the converted output folder path.
    /// </summary>
    [Display(Name = "Converted Output Folder Path")]
    public string ConvertedOutputFolderPath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the converted output intake package name.
    /// </summary>
    [Display(Name = "Converted Output Intake Package Name")]
    public string ConvertedOutputIntakePackageName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the status text.
    /// </summary>
    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    /// <summary>
    /// Creates a converted output folder selection projection.
    /// </summary>
    /// <param name="selectedFolderPath">Selected folder path.</param>
    /// <param name="currentPackageName">Current package name.</param>
    /// <returns>A converted output folder selection projection.</returns>
    public static LocalModelConvertedOutputFolderSelectionProjection Create(string? selectedFolderPath, string currentPackageName)
    {
        // Surrounding whitespace is trimmed, and null and blank selections are both reported as no
        // selection with CanApplySelection false.
        string folderPath = selectedFolderPath?.Trim() ?? string.Empty;
        if (folderPath.Length == 0)
        {
            return new LocalModelConvertedOutputFolderSelectionProjection
            {
                StatusText = "No converted model output folder was selected."
            };
        }

        // A path containing "://" is treated as a web address and rejected with CanApplySelection
        // left false and no path or package name, so a URL never reaches intake review.
        if (folderPath.Contains("://", StringComparison.OrdinalIgnoreCase))
        {
            return new LocalModelConvertedOutputFolderSelectionProjection
            {
                StatusText = "Converted output folder selection was blocked before review."
            };
        }

        // The trimmed path is stored, so later readiness checks see the same value that was tested
        // here.
        return new LocalModelConvertedOutputFolderSelectionProjection
        {
            CanApplySelection = true,
            ConvertedOutputFolderPath = folderPath,
            ConvertedOutputIntakePackageName = ResolvePackageName(folderPath, currentPackageName),
            StatusText = "Converted output folder selected. Review converted output evidence before stage/process."
        };
    }

    private static string ResolvePackageName(string selectedFolderPath, string currentPackageName)
    {
        // An existing package name wins over the folder name, so reselecting a folder keeps a name
        // the user already set; it is dropped only when it is blank or contains "://".
        string current = FormatFieldValue(currentPackageName);
        if (current.Length > 0)
        {
            return current;
        }

        // Trailing separators are trimmed first because Path.GetFileName returns an empty string
        // for a path ending in a separator; for example "C:\out\model\" gives "model" instead of
        // "".
        string folderName = FormatFieldValue(Path.GetFileName(
            selectedFolderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)));
        // A root path such as "C:\" still yields no file name, so the fixed name
        // "ConvertedOutputPackage" keeps the package name non-empty.
        return folderName.Length == 0 ? "ConvertedOutputPackage" : folderName;
    }

    /// <summary>
    /// Blank values and values containing "://" both collapse to an empty string, so callers test
    /// only Length to decide whether a value is usable.
    /// </summary>
    private static string FormatFieldValue(string? value)
    {
        string text = value?.Trim() ?? string.Empty;
        return text.Length == 0 || text.Contains("://", StringComparison.OrdinalIgnoreCase)
            ? string.Empty
            : text;
    }
}

/// <summary>
/// Read-only converted model output registry binding projection.
/// </summary>
public sealed record LocalModelConvertedOutputRegistryBindingProjection
{
    /// <summary>
    /// Gets whether the registry entry can be bound.
    /// </summary>
    [Display(Name = "Can Bind Registry Entry")]
    public bool CanBindRegistryEntry { get; init; }

    /// <summary>
    /// Gets the registry entry ID.
    /// </summary>
    [Display(Name = "Registry Entry ID")]
    public string RegistryEntryId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the registry SHA-256.
    /// </summary>
    [Display(Name = "Registry SHA 256")]
    public string RegistrySha256 { get; init; } = string.Empty;

    /// <summary>
    /// Gets whether the source has verified stored snapshot evidence.
    /// </summary>
    [Display(Name = "Source Has Verified Stored Snapshot")]
    public bool SourceHasVerifiedStoredSnapshot { get; init; }

    /// <summary>
    /// Gets the status text.
    /// </summary>
    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    /// <summary>
    /// Creates a registry binding projection.
    /// </summary>
    /// <param name="entry">Selected registry entry.</param>
    /// <returns>A converted output registry binding projection.</returns>
    public static LocalModelConvertedOutputRegistryBindingProjection Create(LocalModelRegistryEntry? entry)
    {
        // A null entry yields CanBindRegistryEntry false and empty ID and hash, with text asking
        // for a registry entry to be selected.
        if (entry is null)
        {
            return new LocalModelConvertedOutputRegistryBindingProjection
            {
                StatusText = "Select a verified stored registry entry before binding converted output intake evidence."
            };
        }

        // Binding is allowed for any non-null entry; verification only changes the status text and
        // SourceHasVerifiedStoredSnapshot, and the text states that review blocks later until the
        // entry is verified stored or active.
        bool hasVerifiedStoredSnapshot = LocalModelRegistryStatusRules.HasVerifiedStoredSnapshot(entry.Status);

        return new LocalModelConvertedOutputRegistryBindingProjection
        {
            CanBindRegistryEntry = true,
            RegistryEntryId = FormatFieldValue(entry.EntryId),
            RegistrySha256 = FormatFieldValue(entry.Sha256),
            SourceHasVerifiedStoredSnapshot = hasVerifiedStoredSnapshot,
            StatusText = hasVerifiedStoredSnapshot
                ? "Converted output intake is bound to the selected verified registry entry. Review the converted output folder before stage/process."
                : "Converted output intake is bound to the selected registry entry, but review will block until the entry is verified stored or active."
        };
    }

    private static string FormatFieldValue(string? value)
    {
        string text = value?.Trim() ?? string.Empty;
        return text.Length == 0 || text.Contains("://", StringComparison.OrdinalIgnoreCase)
            ? string.Empty
            : text;
    }
}

/// <summary>
/// Read-only converted model output review-readiness projection.
/// </summary>
public sealed record LocalModelConvertedOutputReviewReadinessProjection
{
    /// <summary>
    /// Gets whether converted output review can run.
    /// </summary>
    [Display(Name = "Can Review Converted Output")]
    public bool CanReviewConvertedOutput { get; init; }

    /// <summary>
    /// Gets the status text.
    /// </summary>
    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    /// <summary>
    /// Creates a converted output review-readiness projection.
    /// </summary>
    /// <param name="convertedOutputFolderPath">Converted output folder path.</param>
    /// <returns>Review-readiness projection.</returns>
    public static LocalModelConvertedOutputReviewReadinessProjection Create(string? convertedOutputFolderPath)
    {
        string path = convertedOutputFolderPath?.Trim() ?? string.Empty;
        // Readiness repeats the empty and "://" checks from folder selection, so a path set by
        // some other route is held to the same rule; both cases share one status text.
        if (path.Length == 0 || path.Contains("://", StringComparison.OrdinalIgnoreCase))
        {
            return new LocalModelConvertedOutputReviewReadinessProjection
            {
                StatusText = "Select a converted model output folder before review."
            };
        }

        // Readiness passing only means the path is non-empty and not a web address; the folder
        // contents are not inspected here.
        return new LocalModelConvertedOutputReviewReadinessProjection
        {
            CanReviewConvertedOutput = true,
            StatusText = "Converted output review readiness passed. Review remains read-only until stage/process approval."
        };
    }
}

/// <summary>
/// Read-only converted model output review completion status projection.
/// </summary>
public sealed record LocalModelConvertedOutputReviewCompletionStatusProjection
{
    /// <summary>
    /// Gets the status text.
    /// </summary>
    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    /// <summary>
    /// Creates a converted output review completion status projection.
    /// </summary>
    /// <param name="result">Review result.</param>
    /// <returns>Completion status projection.</returns>
    public static LocalModelConvertedOutputReviewCompletionStatusProjection Create(
        LocalModelConvertedOutputIntakeReviewResult result)
    {
        // Unlike the other Create methods, a null result throws instead of producing a blocked
        // status, since there is no review outcome to describe.
        ArgumentNullException.ThrowIfNull(result);

        return new LocalModelConvertedOutputReviewCompletionStatusProjection
        {
            StatusText = result.ReadyForIntakeReview
                ? "Converted output review passed. Check converted output stage/process approval before copying into app-local intake."
                : "Converted output review was blocked. Review converted output evidence before stage/process."
        };
    }
}

/// <summary>
/// Read-only converted output intake review result.
/// </summary>
public sealed record LocalModelConvertedOutputIntakeReviewResult
{
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    public LocalModelConvertedOutputIntakeReviewResult()
    {
    }

    /// <summary>
    /// Gets the UTC review timestamp.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public required DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>
    /// Gets the source folder name.
    /// </summary>
    [Display(Name = "Source Folder Name")]
    public string SourceFolderName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the intake package name.
    /// </summary>
    [Display(Name = "Intake Package Name")]
    public string IntakePackageName { get; init; } = string.Empty;

    /// <summary>
    /// Gets whether the source is bound to a registry entry.
    /// </summary>
    [Display(Name = "Source Registry Bound")]
    public bool SourceRegistryBound { get; init; }

    /// <summary>
    /// Gets the source registry status.
    /// </summary>
    [Display(Name = "Source Registry Status")]
    public required LocalModelRegistryStatus SourceRegistryStatus { get; init; }

    /// <summary>
    /// Gets the output handoff evidence.
    /// </summary>
    [Display(Name = "Handoff Evidence")]
    public required LocalModelConversionOutputHandoffEvidence HandoffEvidence { get; init; } = new();

    /// <summary>
    /// Gets the folder intake review result.
    /// </summary>
    [Display(Name = "Folder Review")]
    public required LocalModelFolderIntakeReviewResult FolderReview { get; init; } = new();

    /// <summary>
    /// Gets whether the converted output package is ready for intake review.
    /// </summary>
    [Display(Name = "Ready For Intake Review")]
    public required bool ReadyForIntakeReview { get; init; }

    /// <summary>
    /// Gets whether runtime execution is allowed.
    /// </summary>
    [Display(Name = "Runtime Execution Allowed")]
    public required bool RuntimeExecutionAllowed { get; init; }

    /// <summary>
    /// Gets findings.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
