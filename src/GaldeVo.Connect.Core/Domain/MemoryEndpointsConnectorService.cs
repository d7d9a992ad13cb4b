/*
 * Holds fixed configuration and status shapes for an optional external memory connector. The
 * boundary record supplies the purpose statement, manifest fields and policy text. The auth class
 * carries connection settings, including a workspace key. Two result records report secret
 * availability and the outcome of secret changes, and both default to redacted values.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record MemoryEndpointsConnectorBoundary
{
    /// <summary>
    /// The statement begins with "Required For ", so LocalWorkerRequiredForEvidence.Create accepts
    /// it unchanged.
    /// </summary>
    public string RequiredForStatement { get; init; } =
        "Required For MemoryEndpoints.com Optional Connector: save and search public-safe summaries, coordinate agent messages, and keep GaldeVo Connect .uai memory active as the local source of truth; raw credentials, hidden prompts, model weights, full files, raw logs, private payloads, and proprietary training data stay outside this boundary.";

    /// <summary>
    /// Keys are matched case-insensitively, so "baseurl" finds "baseUrl". Every value is a string,
    /// including the boolean flags.
    /// </summary>
    public IReadOnlyDictionary<string, string> ManifestFields { get; init; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["id"] = "memoryendpoints.com",
        ["label"] = "MemoryEndpoints.com",
        ["kind"] = "optional-public-safe-memory-connector",
        ["baseUrl"] = "https://memoryendpoints.com",
        ["publicSafeOnly"] = "true",
        ["requiresUserWorkspaceKey"] = "true",
        ["secretStorage"] = "secure-local-secret-store",
        ["localUaiActive"] = "true"
    };

    public IReadOnlyList<string> Boundaries { get; init; } = new[]
    {
        "Only HTTPS MemoryEndpoints.com API URLs are accepted.",
        "Workspace keys are provided at runtime and must be stored outside app settings, packages, prompts, logs, and exported evidence.",
        "Outbound memory and coordination payloads are public-safe summaries only.",
        "Local .uai memory remains active; MemoryEndpoints.com receives scoped short-term status and long-term decisions, procedures, evidence, interfaces, and handoffs.",
        "The connector rejects raw credentials, hidden prompts, model weights, proprietary training data, raw file dumps, raw logs, and private prompt payloads before sending a request.",
        "Mutation responses must confirm persistence, redaction, visibility, canonical routing, and receipt identifiers when the route supplies those fields."
    };
}

/// <summary>
/// As a class it gets no record-generated ToString. The override below lists the other settings and
/// always prints [redacted] in place of WorkspaceKey.
/// </summary>
public sealed class MemoryEndpointsConnectorAuth
{
    public string BaseUrl { get; init; } = "https://memoryendpoints.com";

    public string WorkspaceId { get; init; } = string.Empty;

    public string AgentId { get; init; } = "galdevo-agent";

    /// <summary>
    /// Empty by default and not validated in this type.
    /// </summary>
    public string WorkspaceKey { get; init; } = string.Empty;

    public override string ToString() =>
        $"{nameof(MemoryEndpointsConnectorAuth)} {{ BaseUrl = {BaseUrl}, WorkspaceId = {WorkspaceId}, AgentId = {AgentId}, WorkspaceKey = [redacted] }}";
}

public sealed record MemoryEndpointsConnectorSecretStatus
{
    public bool IsAvailable { get; init; }

    /// <summary>
    /// The defaults describe the not-yet-checked state: IsAvailable is false, and a reference name
    /// stands where the secret would be.
    /// </summary>
    public string SecretReference { get; init; } = "secure-local-secret-provider";

    public string StatusMessage { get; init; } = "MemoryEndpoints workspace key has not been checked.";

    public bool ValuesRedacted { get; init; } = true;
}

public sealed record MemoryEndpointsConnectorSecretMutationResult
{
    public bool Succeeded { get; init; }

    public bool SecretAvailable { get; init; }

    /// <summary>
    /// Succeeded and SecretAvailable default to false, so a result left uninitialized reads as a
    /// failed operation.
    /// </summary>
    public string StatusMessage { get; init; } = "MemoryEndpoints credential operation has not run.";

    public bool ValuesRedacted { get; init; } = true;
}
