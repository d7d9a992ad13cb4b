using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// One local command that should be executed in the real Windows feature review path.
/// </summary>
public sealed record RealDesktopFeatureReviewCommandPlanItem
{
    /// <summary>
    /// Gets command identifier.
    /// </summary>
    [Display(Name = "Command")]
    public string CommandId { get; init; } = string.Empty;

    /// <summary>
    /// Gets command line.
    /// </summary>
    [Display(Name = "Command Line")]
    public string CommandLine { get; init; } = string.Empty;

    /// <summary>
    /// Gets working directory.
    /// </summary>
    [Display(Name = "Working Directory")]
    public string WorkingDirectory { get; init; } = ".";

    /// <summary>
    /// Gets a value indicating whether command requires Windows.
    /// </summary>
    [Display(Name = "Requires Windows")]
    public bool RequiresWindows { get; init; } = true;

    /// <summary>
    /// Gets expected exit code.
    /// </summary>
    [Display(Name = "Expected Exit Code")]
    public int ExpectedExitCode { get; init; }

    /// <summary>
    /// Gets evidence target.
    /// </summary>
    [Display(Name = "Evidence Target")]
    public string EvidenceTarget { get; init; } = string.Empty;
}
