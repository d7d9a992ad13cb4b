/*
 * Holds the outcome of planning a dorterio instruction: an acceptance flag, then the same action
 * fields that DorteRioDesktopAction carries, and a message. An instance built with no values set
 * describes a plan that was not accepted.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Result of validating a dorterio-originated instruction and producing
/// an allowlisted local action plan without executing it.
/// </summary>
public sealed record DorteRioInstructionPlanResult
{
    /// <summary>
    /// False unless set, which matches the default DisplayMessage.
    /// </summary>
    [Display(Name = "Plan Accepted")]
    public bool PlanAccepted { get; init; }

    [Display(Name = "Action Type")]
    public string ActionType { get; init; } = string.Empty;

    [Display(Name = "In-Memory Target")]
    public string Target { get; init; } = string.Empty;

    [Display(Name = "In-Memory Text")]
    public string Text { get; init; } = string.Empty;

    [Display(Name = "Hotkey")]
    public string Hotkey { get; init; } = string.Empty;

    /// <summary>
    /// Nullable, so a missing coordinate stays distinct from a real zero position.
    /// </summary>
    [Display(Name = "X")]
    public int? X { get; init; }

    [Display(Name = "Y")]
    public int? Y { get; init; }

    [Display(Name = "Seconds")]
    public double? Seconds { get; init; }

    /// <summary>
    /// Stays 1 unless set, even when PlanAccepted is false.
    /// </summary>
    [Display(Name = "Click Count")]
    public int ClickCount { get; init; } = 1;

    [Display(Name = "Display Message")]
    public string DisplayMessage { get; init; } =
        "No allowlisted local action plan was produced.";
}
