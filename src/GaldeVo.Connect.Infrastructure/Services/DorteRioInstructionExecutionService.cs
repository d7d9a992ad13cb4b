using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Runs one remote instruction: plan it into one action, validate the action, authorize it against
/// the local permission policy for this exact instruction, recheck the live target, then run it.
/// An instruction waiting for the owner comes back "pending" with its permission request id; a
/// run that dispatched comes back "completed"; everything else is "rejected" or "failed".
/// </summary>
public sealed class DorteRioInstructionExecutionService : IDorteRioInstructionExecutionService
{
    private readonly IDorteRioInstructionPlanner planner;
    private readonly IDorteRioDesktopActionService desktopActionService;
    private readonly IDorteRioActionAuthorizationService authorizationService;
    private readonly IAuditLog auditLog;
    // The permission requests already audited as waiting: each one is bound to one instruction,
    // which a refresh runs again while it waits.
    private readonly HashSet<string> auditedApprovalRequestIds = new(StringComparer.Ordinal);

    public DorteRioInstructionExecutionService(
        IDorteRioInstructionPlanner planner,
        IDorteRioDesktopActionService desktopActionService,
        IDorteRioActionAuthorizationService authorizationService,
        IAuditLog auditLog)
    {
        ArgumentNullException.ThrowIfNull(planner);
        ArgumentNullException.ThrowIfNull(desktopActionService);
        ArgumentNullException.ThrowIfNull(authorizationService);
        ArgumentNullException.ThrowIfNull(auditLog);
        this.planner = planner;
        this.desktopActionService = desktopActionService;
        this.authorizationService = authorizationService;
        this.auditLog = auditLog;
    }

    public async Task<DorteRioInstructionExecutionResult> ExecuteAsync(
        string remoteSessionId,
        DorteRioInstruction instruction,
        AppSettings settings,
        bool receivingRemoteMessages,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        ArgumentNullException.ThrowIfNull(settings);
        if (!receivingRemoteMessages)
        {
            return Rejected(string.Empty, "Protected remote receiving is off, so the instruction was not run.");
        }

        var plan = await planner.PlanAsync(instruction.InstructionText, observedUtc, cancellationToken).ConfigureAwait(false);
        if (!plan.PlanAccepted)
        {
            return Rejected(string.Empty, plan.DisplayMessage);
        }

        var action = new DorteRioDesktopAction
        {
            ActionType = plan.ActionType,
            Target = plan.Target,
            Text = plan.Text,
            Hotkey = plan.Hotkey,
            X = plan.X,
            Y = plan.Y,
            Seconds = plan.Seconds,
            ClickCount = plan.ClickCount
        };
        var validation = desktopActionService.Validate(action);
        if (!validation.IsValid)
        {
            return Rejected(validation.ActionType, "The planned action was refused: " + string.Join(" ", validation.Findings));
        }

        var authorization = await authorizationService
            .AuthorizeAsync(remoteSessionId, instruction, [action], observedUtc, cancellationToken)
            .ConfigureAwait(false);
        if (authorization.IsPending && !auditedApprovalRequestIds.Contains(authorization.PermissionRequestId))
        {
            await auditLog.AppendAsync(
                AuditEvent.Create(
                    AuditEventType.DorteRioApprovalRequested,
                    "GaldeVo Connect DorteRio Coordinator",
                    observedUtc,
                    authorization.PermissionRequestId,
                    ApprovalDecision.Required,
                    "A protected remote instruction waits for the owner's local approval.",
                    "Raw instruction text was not persisted.",
                    new Dictionary<string, string>
                    {
                        ["remoteSessionId"] = remoteSessionId,
                        ["instructionId"] = instruction.Id,
                        ["actionType"] = validation.ActionType,
                    }),
                cancellationToken).ConfigureAwait(false);
            auditedApprovalRequestIds.Add(authorization.PermissionRequestId);
        }

        if (authorization.IsPending)
        {
            return new DorteRioInstructionExecutionResult
            {
                AcknowledgementStatus = "pending",
                ActionType = validation.ActionType,
                DisplayMessage = authorization.DisplayMessage,
                ApprovalRequestId = authorization.PermissionRequestId
            };
        }

        // The live target is checked again right before the step runs, against the scope that
        // was approved.
        if (authorization.IsApproved)
        {
            authorization = await authorizationService
                .RevalidateAsync(authorization.Scope, action, observedUtc, cancellationToken)
                .ConfigureAwait(false);
        }

        if (!authorization.IsApproved)
        {
            return Rejected(validation.ActionType, authorization.DisplayMessage, authorization.PermissionRequestId);
        }

        var result = await desktopActionService.ExecuteAsync(action, cancellationToken).ConfigureAwait(false);
        return new DorteRioInstructionExecutionResult
        {
            AcknowledgementStatus = result.Executed ? "completed" : "failed",
            ActionType = result.ActionType,
            CommandDispatchExecuted = result.Executed,
            DisplayMessage = result.DisplayMessage,
            VisibleWindowCount = result.VisibleWindowCount,
            ApprovalRequestId = authorization.PermissionRequestId
        };
    }

    private static DorteRioInstructionExecutionResult Rejected(string actionType, string message, string approvalRequestId = "") =>
        new()
        {
            AcknowledgementStatus = "rejected",
            ActionType = actionType,
            DisplayMessage = message,
            ApprovalRequestId = approvalRequestId
        };
}
