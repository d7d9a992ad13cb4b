/*
 * Holds a validation outcome: a valid flag plus the error messages that explain a failure.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Services;

public sealed record ValidationResult
{
    [Display(Name = "Is Valid")]
    public bool IsValid { get; init; }

    [Display(Name = "Errors")]
    public IReadOnlyList<string> Errors { get; init; } = [];

    public static ValidationResult Success() => new() { IsValid = true };

    public static ValidationResult Failure(params string[] errors) => new() { IsValid = false, Errors = errors };

    /// <summary>
    /// ToArray takes a snapshot, so later changes to the caller's list, such as the validator's
    /// error list, do not show up here.
    /// </summary>
    public static ValidationResult Failure(IEnumerable<string> errors) => new() { IsValid = false, Errors = errors.ToArray() };
}
