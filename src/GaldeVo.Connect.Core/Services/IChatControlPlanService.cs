/*
 * Describes a chat control session and its allowed actions, and either validates a plan given as
 * JSON or builds an evidence packet from it, all timed by the caller.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IChatControlPlanService
{
    ChatControlSessionDescriptor GetSessionDescriptor(DateTimeOffset generatedUtc);

    IReadOnlyList<ChatControlAllowedAction> GetAllowedActions();

    ChatControlPlanValidationResult ValidatePlan(string planJson, DateTimeOffset generatedUtc);

    ChatControlEvidencePacket BuildEvidencePacket(string planJson, DateTimeOffset generatedUtc);
}
