/*
 * Contract for holding backends: registering one, listing them all, and looking one up by ID.
 */
using System.Collections.Generic;

namespace SOLVELIA.LmRuntime.Acceleration;

public interface IRuntimeBackendRegistry
{
    void Register(IRuntimeBackend backend);

    IReadOnlyList<IRuntimeBackend> GetBackends();

    IRuntimeBackend? FindById(string backendId);
}
