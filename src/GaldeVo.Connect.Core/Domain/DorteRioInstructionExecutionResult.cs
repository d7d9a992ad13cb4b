using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Metadata-only result of executing an already owner-approved DorteRio instruction.
/// This result must never include arbitrary commands, file contents, credentials,
/// secrets, or payload-private fields.
/// </summary>
public sealed record DorteRioInstructionExecutionResult
{
    /// <summary>
    /// Acknowledgement status for the requesting connector.
    /// </summary>
    [Display(Name = "Acknowledgement Status")]
    public string AcknowledgementStatus { get; init; } = "rejected";

    /// <summary>
    /// Allowlisted DorteRio action type that was executed.
    /// </summary>
    [Display(Name = "Action Type")]
    public string ActionType { get; init; } = string.Empty;

    /// <summary>
    /// Indicates whether the galdevo app dispatched the supported action.
    /// </summary>
    [Display(Name = "Command Dispatch Executed")]
    public bool CommandDispatchExecuted { get; init; }

    /// <summary>
    /// Human-readable galdevo result message. Must not include raw remote
    /// endpoints values.
    /// </summary>
    [Display(Name = "Display Message")]
    public string DisplayMessage { get; init; } =
        "GaldeVo Connect rejected this instruction before execution.";

    /// <summary>
    /// Optional visible window count.
    /// </summary>
    [Display(Name = "Visible Window Count")]
    public int? VisibleWindowCount { get; init; }

    /// <summary>
    /// Approval request identifier used or created for the instruction.
    /// </summary>
    [Display(Name = "Approval Request ID")]
    public string ApprovalRequestId { get; init; } = string.Empty;
}
