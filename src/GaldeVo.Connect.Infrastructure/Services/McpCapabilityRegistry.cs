using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Describes the read-only control-plane views an MCP client could be offered. MCP tool execution
/// is off, so the descriptors are metadata and every execution gets the disabled answer.
/// </summary>
public sealed class McpCapabilityRegistry : IMcpCapabilityRegistry
{
    private static readonly IReadOnlyList<McpCapabilityDescriptor> Descriptors =
    [
        Describe("galdevo.agentStatus.read", "Reads the local agent status."),
        Describe("galdevo.permissionRequests.list", "Lists local permission requests."),
        Describe("galdevo.permissionGrants.list", "Lists approved local permission grants."),
        Describe("galdevo.auditEvents.list", "Lists redacted local audit events."),
        Describe("galdevo.featureFlags.list", "Lists the safety-sensitive feature flags.")
    ];

    public IReadOnlyList<McpCapabilityDescriptor> ListDescriptors() => Descriptors;

    public string ExecuteDisabled(string capabilityName) =>
        $"MCP capability '{capabilityName}' was not executed: MCP tool execution is disabled and descriptors are metadata-only.";

    private static McpCapabilityDescriptor Describe(string name, string description) =>
        new()
        {
            CapabilityName = name,
            Description = description
        };
}
