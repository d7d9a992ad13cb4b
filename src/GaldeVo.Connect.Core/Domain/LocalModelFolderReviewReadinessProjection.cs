/*
 * Decides whether a selected folder path may be reviewed and builds the matching status text.
 * Create rejects a null, empty or whitespace path and any path containing "://", so input that
 * looks like a URL counts as no selection. Every other path passes with CanReviewFolder set to
 * true.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelFolderReviewReadinessProjection
{
    [System.ComponentModel.DataAnnotations.Display(Name = "Can Review Folder")]
    public bool CanReviewFolder { get; init; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    public static LocalModelFolderReviewReadinessProjection Create(
        string selectedFolderStagePath)
    {
        if (string.IsNullOrWhiteSpace(selectedFolderStagePath)
            || selectedFolderStagePath.Contains(
                "://",
                StringComparison.OrdinalIgnoreCase))
        {
            // CanReviewFolder keeps its default of false here, so callers see a blocked state.
            return new LocalModelFolderReviewReadinessProjection
            {
                StatusText =
                    "Select a local model package folder before review."
            };
        }

        return new LocalModelFolderReviewReadinessProjection
        {
            CanReviewFolder = true,
            StatusText =
                "Local model package folder review readiness passed. "
                + "Review remains read-only until staging approval."
        };
    }
}
