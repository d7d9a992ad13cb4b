using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Operator-declared automated command expected to pass before a real desktop/feature human review decision.
/// </summary>
public sealed record RealDesktopFeatureReviewCommandRequirement
{
    /// <summary>
    /// Initializes a command requirement.
    /// </summary>
    public RealDesktopFeatureReviewCommandRequirement()
    {
        // CommandId and CommandLine start empty rather than null, so a requirement built without
        // initializers still reads as empty text in readiness reports. ExpectedExitCode is left at
        // its default of 0.
        CommandId = string.Empty;
        CommandLine = string.Empty;
    }

    /// <summary>
    /// Command identifier shown in readiness reports.
    /// </summary>
    [Display(Name = "Command")]
    public string CommandId { get; init; }

    /// <summary>
    /// Command line that should be run before human review.
    /// </summary>
    [Display(Name = "Command Line")]
    public string CommandLine { get; init; }

    /// <summary>
    /// Expected process exit code when the automated command passes.
    /// </summary>
    [Display(Name = "Expected Exit Code")]
    public int ExpectedExitCode { get; init; }
}
