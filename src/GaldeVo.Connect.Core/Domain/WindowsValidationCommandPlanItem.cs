/*
 * Describes one command in a validation plan: its identifier, display name, command line text,
 * purpose and expected evidence, plus two flags.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record WindowsValidationCommandPlanItem
{
    /// <summary>
    /// The label "Command" belongs to the identifier, not to the CommandLine text.
    /// </summary>
    [Display(Name = "Command")]
    public string CommandId { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "Command Line")]
    public string CommandLine { get; init; } = string.Empty;

    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    [Display(Name = "Expected Evidence")]
    public string ExpectedEvidence { get; init; } = string.Empty;

    [Display(Name = "Requires Windows")]
    public bool RequiresWindows { get; init; }

    /// <summary>
    /// Both flags default to false, so an item shows no Windows requirement and no execution by the
    /// app unless set.
    /// </summary>
    [Display(Name = "Is Executed By App")]
    public bool IsExecutedByApp { get; init; }
}
