/*
 * Validates a command execution grant against a requested action under given settings and returns
 * evidence synchronously.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface ICommandExecutionGrantConsumptionService
{
    CommandExecutionGrantConsumptionEvidence Validate(
        AppSettings settings,
        LocalPermissionGrant grant,
        string requestedActionId,
        DateTimeOffset observedUtc);
}
