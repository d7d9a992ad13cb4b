/*
 * Lists inbox scenarios and looks one up by key, using the Try pattern with an out result.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IAgentInboxScenarioCatalog
{
    IReadOnlyList<AgentInboxScenario> ListScenarios();

    bool TryGetScenario(string scenarioKey, out AgentInboxScenario scenario);
}
