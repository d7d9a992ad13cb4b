/*
 * Declares one call that runs an instruction within a remote session. It takes the settings, a
 * receivingRemoteMessages flag and a caller-supplied observation time.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IDorteRioInstructionExecutionService
{
    Task<DorteRioInstructionExecutionResult> ExecuteAsync(
        string remoteSessionId,
        DorteRioInstruction instruction,
        AppSettings settings,
        bool receivingRemoteMessages,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default);
}
