/*
 * Maps a folder intake stage result to two status lines: one for staging and one for the intake
 * processing that follows it. Only the Staged outcome gives the success pair, which tells the user
 * to run Process Intake next. Every other outcome reports that processing never started.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelFolderStageCompletionStatusProjection
{
    [System.ComponentModel.DataAnnotations.Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Display(Name = "Intake Process Status Text")]
    public string IntakeProcessStatusText { get; init; } = string.Empty;

    public static LocalModelFolderStageCompletionStatusProjection Create(
        LocalModelFolderIntakeStageResult result)
    {
        // A null result throws before its Outcome is read.
        ArgumentNullException.ThrowIfNull(result);

        if (result.Outcome == LocalModelFolderIntakeStageOutcome.Staged)
        {
            return new LocalModelFolderStageCompletionStatusProjection
            {
                StatusText =
                    "Staged local model package folder into intake. "
                    + "Run Process Intake to verify sidecars and commit immutable storage.",
                IntakeProcessStatusText =
                    "Selected local model package folder is staged. "
                    + "Intake processing has not run for this staged copy yet."
            };
        }

        // Reached for every outcome other than Staged, so any other enum value also reads as
        // blocked.
        return new LocalModelFolderStageCompletionStatusProjection
        {
            StatusText =
                "Local model package folder staging was blocked. "
                + "Review folder staging status and intake findings.",
            IntakeProcessStatusText =
                "Selected local model package folder intake processing did not start "
                + "because staging was blocked."
        };
    }
}
