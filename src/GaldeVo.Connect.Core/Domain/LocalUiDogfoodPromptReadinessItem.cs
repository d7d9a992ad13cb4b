/*
 * Immutable record holding one named readiness check, whether it passed, and a detail message.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalUiDogfoodPromptReadinessItem
{
    [Display(Name = "Check Key")]
    public string CheckKey { get; init; } = string.Empty;

    [Display(Name = "Check Name")]
    public string CheckName { get; init; } = string.Empty;

    [Display(Name = "Passed")]
    public bool Passed { get; init; }

    [Display(Name = "Detail")]
    public string Detail { get; init; } = string.Empty;

    /// <summary>
    /// Passed picks the prefix, so a failed check named "Auth" with detail "missing" reads "Fix
    /// first: Auth - missing".
    /// </summary>
    [Display(Name = "Summary")]
    public string Summary => $"{(Passed ? "Ready: " : "Fix first: ")}{CheckName} - {Detail}";
}
