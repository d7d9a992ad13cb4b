/*
 * Describes one row of GGUF smoke-test evidence, with labels for display, its state, and whether
 * it blocks a smoke run.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalGgufSmokeTestEvidenceItem
{
    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// A new item starts in the Pending state unless set otherwise.
    /// </summary>
    [Display(Name = "State")]
    public LocalGgufSmokeTestEvidenceState State { get; init; }
        = LocalGgufSmokeTestEvidenceState.Pending;

    [Display(Name = "Evidence")]
    public string Evidence { get; init; } = string.Empty;

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = string.Empty;

    [Display(Name = "Blocks Smoke Run")]
    public bool BlocksSmokeRun { get; init; }
}
