/*
 * Immutable snapshot of a startup task's request state; its defaults describe a task that is
 * unavailable and not yet requested.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

public sealed record StartupTaskPreferenceSnapshot
{
    [Display(Name = "Is Requested")]
    public bool IsRequested { get; init; }

    [Display(Name = "State")]
    public string State { get; init; } = "Unavailable";

    [Display(Name = "Status Message")]
    public string StatusMessage { get; init; } = "Startup task has not been requested.";

    /// <summary>
    /// Unless set by an initializer, this holds default(DateTimeOffset).
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }
}
