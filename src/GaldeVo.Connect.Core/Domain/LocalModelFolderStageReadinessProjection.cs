/*
 * Gates copying a selected folder into app-local intake on two checks, in order: a usable path,
 * then user approval. Each failed check returns its own message with CanStageFolder left false.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelFolderStageReadinessProjection
{
    [System.ComponentModel.DataAnnotations.Display(Name = "Can Stage Folder")]
    public bool CanStageFolder { get; init; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    public static LocalModelFolderStageReadinessProjection Create(
        string selectedFolderStagePath,
        bool userApprovedStage)
    {
        // Uses the same path rule as the review readiness check: a null, empty or whitespace path,
        // or any path containing "://", counts as no selection.
        if (string.IsNullOrWhiteSpace(selectedFolderStagePath)
            || selectedFolderStagePath.Contains(
                "://",
                StringComparison.OrdinalIgnoreCase))
        {
            return new LocalModelFolderStageReadinessProjection
            {
                StatusText =
                    "Select a local model package folder before staging."
            };
        }

        // Approval is checked only after the path passes, so ("", true) still gives the
        // select-folder message rather than the approval message.
        if (!userApprovedStage)
        {
            return new LocalModelFolderStageReadinessProjection
            {
                StatusText =
                    "Check local model folder staging approval before copying files into app-local intake."
            };
        }

        // Only a usable path together with approval sets CanStageFolder to true.
        return new LocalModelFolderStageReadinessProjection
        {
            CanStageFolder = true,
            StatusText =
                "Local model folder staging readiness passed. "
                + "Copy remains app-local and owner-approved."
        };
    }
}
