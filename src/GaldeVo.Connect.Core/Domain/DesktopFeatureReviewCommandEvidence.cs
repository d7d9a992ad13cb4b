/*
 * Holds the recorded outcome of one command run as review evidence for a desktop feature, labelled
 * for display.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record DesktopFeatureReviewCommandEvidence
{
    [Display(Name = "Command")]
    public string CommandId { get; init; } = string.Empty;

    [Display(Name = "Command Line")]
    public string CommandLine { get; init; } = string.Empty;

    /// <summary>
    /// Starts as "not_run", with the exit code and the start and end times left null until a run
    /// supplies them.
    /// </summary>
    [Display(Name = "Status")]
    public string Status { get; init; } = "not_run";

    [Display(Name = "Exit Code")]
    public int? ExitCode { get; init; }

    [Display(Name = "Started UTC")]
    public DateTimeOffset? StartedUtc { get; init; }

    [Display(Name = "Ended UTC")]
    public DateTimeOffset? EndedUtc { get; init; }

    [Display(Name = "Stdout Summary")]
    public string StdoutSummary { get; init; } = string.Empty;

    [Display(Name = "Stderr Summary")]
    public string StderrSummary { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to true, so a command is marked required unless its creator sets this to false.
    /// </summary>
    [Display(Name = "Required To Close")]
    public bool RequiredToClose { get; init; } = true;
}
