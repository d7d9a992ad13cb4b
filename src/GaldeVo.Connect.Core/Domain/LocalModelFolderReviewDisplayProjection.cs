namespace GaldeVo.Connect.Core.Domain;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

/// <summary>
/// Represents a bounded UI-ready local model folder review projection.
/// </summary>
public sealed record LocalModelFolderReviewDisplayProjection
{
    /// <summary>
    /// Gets the message used when no artifact has been selected.
    /// </summary>
    public const string NoSelectedArtifactName = "none recorded";

    /// <summary>Gets the number of discovered source files.</summary>
    [Display(Name = "Source File Count")]
    public int SourceFileCount { get; init; }

    /// <summary>Gets the number of discovered model artifacts.</summary>
    [Display(Name = "Model Artifact Count")]
    public int ModelArtifactCount { get; init; }

    /// <summary>Gets the selected model artifact name.</summary>
    [Display(Name = "Selected Model Artifact Name")]
    public string SelectedModelArtifactName { get; init; } = NoSelectedArtifactName;

    /// <summary>Gets bounded display text for the selected model review.</summary>
    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    /// <summary>
    /// Creates a display projection from a model folder review result.
    /// </summary>
    /// <param name="result">The model folder review result.</param>
    /// <returns>A bounded display projection.</returns>
    public static LocalModelFolderReviewDisplayProjection Create(LocalModelFolderIntakeReviewResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        var selectedArtifact = FormatDisplayToken(result.SelectedModelArtifactName);
        // A negative source count is clamped to zero so the status text never shows a negative
        // number.
        var sourceFileCount = Math.Max(0, result.SourceFileCount);
        // A null artifact list counts as zero rather than throwing.
        var modelArtifactCount = result.ModelArtifactNames?.Count ?? 0;
        // Status text is built in a fixed culture-independent order, e.g. Ready, artifact
        // "m.gguf", 3 source files and 1 artifact give "Ready: selected artifact m.gguf; 3
        // file(s), 1 model artifact(s).".
        var statusText = $"{(result.ReadyForStage ? "Ready" : "Blocked")}: selected artifact {selectedArtifact}; {sourceFileCount.ToString(CultureInfo.InvariantCulture)} file(s), {modelArtifactCount.ToString(CultureInfo.InvariantCulture)} model artifact(s).";

        var findingsText = CreateFindingsText(result.Findings);
        // Findings are appended after one space only when at least one survives filtering, so no
        // trailing space is added.
        if (findingsText.Length > 0)
        {
            statusText = $"{statusText} {findingsText}";
        }

        return new LocalModelFolderReviewDisplayProjection
        {
            SourceFileCount = sourceFileCount,
            ModelArtifactCount = modelArtifactCount,
            SelectedModelArtifactName = selectedArtifact,
            StatusText = statusText
        };
    }

    internal static string FormatDisplayToken(string value)
    {
        // Trim throws on a null value; callers must pass a non-null name.
        var trimmed = value.Trim();

        // Blank names and anything containing "://" (compared ignoring case) collapse to the
        // shared placeholder, so a link-like value never reaches the display.
        if (trimmed.Length == 0 ||
            trimmed.Contains("://", StringComparison.OrdinalIgnoreCase))
        {
            return NoSelectedArtifactName;
        }

        return trimmed;
    }

    internal static string CreateFindingsText(IReadOnlyList<string> findings)
    {
        // A null list yields an empty string; each finding is trimmed, and blank or
        // "://"-containing entries are dropped before joining with single spaces.
        return string.Join(" ",
            (findings ?? Array.Empty<string>())
                .Select(finding => finding.Trim())
                .Where(finding => finding.Length > 0)
                .Where(finding => !finding.Contains("://", StringComparison.OrdinalIgnoreCase)));
    }
}
