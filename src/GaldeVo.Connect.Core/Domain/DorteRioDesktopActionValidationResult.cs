using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Result of checking one desktop action against DorteRioDesktopActionPolicy before it runs.
/// </summary>
public sealed record DorteRioDesktopActionValidationResult
{
    [Display(Name = "Is Valid")]
    public bool IsValid { get; init; }

    [Display(Name = "Action Type")]
    public string ActionType { get; init; } = string.Empty;

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
