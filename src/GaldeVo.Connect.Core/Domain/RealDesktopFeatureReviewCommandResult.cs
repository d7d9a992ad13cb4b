using System;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Result of an operator-declared automated command run before human review.
/// </summary>
public sealed record RealDesktopFeatureReviewCommandResult
{
    /// <summary>
    /// Initializes a command result.
    /// </summary>
    public RealDesktopFeatureReviewCommandResult()
    {
        // Strings start empty rather than null. A result built with only some init properties set
        // still gives empty text for the command and both output summaries. UtcStart, UtcEnd,
        // StartedUtc and CompletedUtc keep default(DateTimeOffset), and ExitCode stays null.
        CommandId = string.Empty;
        CommandLine = string.Empty;
        // The summaries start empty, so empty text cannot tell apart a command that wrote no
        // output from a result whose output was never captured. Passed defaults to false, so an
        // unset result never counts as passing.
        StdoutSummary = string.Empty;
        StderrSummary = string.Empty;
    }

    /// <summary>
    /// Command identifier shown in readiness reports.
    /// </summary>
    [Display(Name = "Command")]
    public string CommandId { get; init; }

    /// <summary>
    /// Command line that was run before human review.
    /// </summary>
    [Display(Name = "Command Line")]
    public string CommandLine { get; init; }

    /// <summary>
    /// UTC time captured before command execution.
    /// </summary>
    [Display(Name = "UTC Start")]
    public DateTimeOffset UtcStart { get; init; }

    /// <summary>
    /// UTC time captured after command execution.
    /// </summary>
    [Display(Name = "UTC End")]
    public DateTimeOffset UtcEnd { get; init; }

    /// <summary>
    /// UTC time when execution started.
    /// </summary>
    [Display(Name = "Started UTC")]
    public DateTimeOffset StartedUtc { get; init; }

    /// <summary>
    /// UTC time when execution completed.
    /// </summary>
    [Display(Name = "Completed UTC")]
    public DateTimeOffset CompletedUtc { get; init; }

    /// <summary>
    /// Process exit code, or null when none is available.
    /// </summary>
    [Display(Name = "Exit Code")]
    public int? ExitCode { get; init; }

    /// <summary>
    /// Stdout summary.
    /// </summary>
    [Display(Name = "Stdout Summary")]
    public string StdoutSummary { get; init; }

    /// <summary>
    /// Stderr summary.
    /// </summary>
    [Display(Name = "Stderr Summary")]
    public string StderrSummary { get; init; }

    /// <summary>
    /// Whether the command passed.
    /// </summary>
    [Display(Name = "Passed")]
    public bool Passed { get; init; }
}
