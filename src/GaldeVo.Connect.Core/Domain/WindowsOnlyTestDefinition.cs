/*
 * Names one test that needs Windows, with a category that defaults to "WindowsOnly", a
 * manual-fallback flag that is false unless set, and a free-text reason.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record WindowsOnlyTestDefinition
{
    [Display(Name = "Test Name")]
    public string TestName { get; init; } = string.Empty;

    [Display(Name = "Category")]
    public string Category { get; init; } = "WindowsOnly";

    [Display(Name = "Has Manual Fallback")]
    public bool HasManualFallback { get; init; }

    [Display(Name = "Reason")]
    public string Reason { get; init; } = string.Empty;
}
