using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Results of checking whether a staged converted output is the exact accepted intake target.
/// </summary>
public sealed record LocalModelConvertedOutputIntakeTargetAcceptance
{
    /// <summary>
    /// Gets a value indicating whether normal local model intake found an exact accepted target.
    /// </summary>
    [Display(Name = "Accepted")]
    public bool Accepted { get; init; }

    /// <summary>
    /// Gets the intake-relative artifact path that was evaluated.
    /// </summary>
    [Display(Name = "Intake Relative Path")]
    public string IntakeRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets accepted intake disposition.
    /// </summary>
    [Display(Name = "Disposition")]
    public LocalModelIntakeDispositionKind? Disposition { get; init; }

    /// <summary>
    /// Gets registry status for accepted intake.
    /// </summary>
    [Display(Name = "Registry Status")]
    public LocalModelRegistryStatus? RegistryStatus { get; init; }

    /// <summary>
    /// Gets registry entry identity for accepted intake when present.
    /// </summary>
    [Display(Name = "Entry ID")]
    public string EntryId { get; init; } = string.Empty;

    /// <summary>
    /// Gets accepted artifact SHA-256 when present.
    /// </summary>
    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    /// <summary>
    /// Gets display-safe acceptance findings.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// Creates a blocked target-acceptance result.
    /// </summary>
    public static LocalModelConvertedOutputIntakeTargetAcceptance Blocked(
        string intakeRelativePath,
        IEnumerable<string> findings) =>
        new()
        {
            IntakeRelativePath = intakeRelativePath,
            Findings = findings.Where(finding => !string.IsNullOrWhiteSpace(finding)).Distinct(StringComparer.Ordinal).ToList()
        };
}
