using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Security;

/// <summary>
/// Checks a command execution grant before dispatch; the rules live in the evidence record.
/// </summary>
public sealed class CommandExecutionGrantConsumptionService : ICommandExecutionGrantConsumptionService
{
    public CommandExecutionGrantConsumptionEvidence Validate(
        AppSettings settings,
        LocalPermissionGrant grant,
        string requestedActionId,
        DateTimeOffset observedUtc) =>
        CommandExecutionGrantConsumptionEvidence.Create(settings, grant, requestedActionId, observedUtc);
}
