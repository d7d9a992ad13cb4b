using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// The allowlist of request patterns an agent inbox request or a protocol activation may name:
/// the safe local demo request and the plugin-gated DorteRio.com remote session. Keys are matched
/// ordinally, so only the exact lowercase key is known.
/// </summary>
public sealed class AgentInboxScenarioCatalog : IAgentInboxScenarioCatalog
{
    /// <summary>
    /// This one list instance is handed to every caller by ListScenarios. Each entry repeats its
    /// key in the "scenario" audit metadata entry, so renaming a key means changing both.
    /// </summary>
    private static readonly IReadOnlyList<AgentInboxScenario> Scenarios =
    [
        new AgentInboxScenario
        {
            ScenarioKey = "localhost-health-check",
            Title = "Demo agent asks to check a local health endpoint",
            Explanation = "A demo agent asks whether it may read the health status of a service on this computer. It is a practice request: nothing is fetched whatever you decide.",
            RequestType = "Localhost health check preview",
            ScopeSummary = "Read the status of one local health endpoint once.",
            RuntimeEffect = "None. Preview request only.",
            UiDestination = "ApprovalQueue",
            AuditMetadata = new Dictionary<string, string> { ["scenario"] = "localhost-health-check", ["requestKind"] = "preview" },
            ExpirationDuration = TimeSpan.FromMinutes(30),
            SafetyBoundarySummary = "Runtime endpoint access remains disabled; no localhost fetch runs."
        },
        new AgentInboxScenario
        {
            ScenarioKey = "dorterio-remote-session",
            Title = "DorteRio.com asks to connect a remote session",
            Explanation = "A DorteRio.com session you started asks to connect to this app. Each remote instruction still needs the local approval policy before anything runs.",
            RequestType = "DorteRio remote session",
            ScopeSummary = "Connect one plugin-gated DorteRio.com session to this desktop.",
            RuntimeEffect = "None until each exact instruction is approved locally.",
            UiDestination = "ApprovalQueue",
            AuditMetadata = new Dictionary<string, string> { ["scenario"] = "dorterio-remote-session", ["requestKind"] = "remote-session" },
            ExpirationDuration = TimeSpan.FromMinutes(15),
            SafetyBoundarySummary = "The separate DorteRio.com plugin install is the remote-access consent boundary; runtime endpoint access remains disabled."
        }
    ];

    public IReadOnlyList<AgentInboxScenario> ListScenarios() => Scenarios;

    public bool TryGetScenario(string scenarioKey, out AgentInboxScenario scenario)
    {
        // The match is ordinal, so a key that differs in case or has surrounding spaces is not
        // found. On a miss the out value is null despite its non-nullable type, so callers must
        // check the return value first.
        scenario = Scenarios.FirstOrDefault(candidate => string.Equals(candidate.ScenarioKey, scenarioKey, StringComparison.Ordinal))!;
        return scenario is not null;
    }
}
