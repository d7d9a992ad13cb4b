/*
 * Turns a folder intake review result into one status line for the user. The passed or blocked
 * message is chosen only by the result's ReadyForStage flag, and the passed text sends the user to
 * staging approval next.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelFolderReviewCompletionStatusProjection
{
    [System.ComponentModel.DataAnnotations.Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    public static LocalModelFolderReviewCompletionStatusProjection Create(
        LocalModelFolderIntakeReviewResult result)
    {
        // A null result throws ArgumentNullException instead of producing a default status.
        ArgumentNullException.ThrowIfNull(result);

        return new LocalModelFolderReviewCompletionStatusProjection
        {
            StatusText = result.ReadyForStage
                ? "Local model package folder review passed. "
                    + "Check staging approval before copying files into app-local intake."
                : "Local model package folder review was blocked. "
                    + "Review folder status before staging."
        };
    }
}
