/*
 * Gathers the inputs for a Windows validation run into one record: a generation time, lists of
 * commands, scripts, Windows-only tests and static search command strings, and two free-text
 * policy summaries.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record WindowsValidationPlan
{
    [Display(Name = "Generated Utc")]
    public DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>
    /// Every list defaults to an empty array rather than null, so a plan built with only some lists
    /// set can still be enumerated.
    /// </summary>
    [Display(Name = "Commands")]
    public IReadOnlyList<WindowsValidationCommand> Commands { get; init; } = Array.Empty<WindowsValidationCommand>();

    [Display(Name = "Scripts")]
    public IReadOnlyList<WindowsValidationScript> Scripts { get; init; } = Array.Empty<WindowsValidationScript>();

    [Display(Name = "Windows Only Tests")]
    public IReadOnlyList<WindowsOnlyTestDefinition> WindowsOnlyTests { get; init; } = Array.Empty<WindowsOnlyTestDefinition>();

    [Display(Name = "Static Search Commands")]
    public IReadOnlyList<string> StaticSearchCommands { get; init; } = Array.Empty<string>();

    [Display(Name = "Safety Boundary Summary")]
    public string SafetyBoundarySummary { get; init; } = string.Empty;

    [Display(Name = "External Blocker Policy")]
    public string ExternalBlockerPolicy { get; init; } = string.Empty;
}
