/*
 * Declares a registry that lists capability descriptors and returns a string from ExecuteDisabled
 * for a named capability.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IMcpCapabilityRegistry
{
    IReadOnlyList<McpCapabilityDescriptor> ListDescriptors();

    string ExecuteDisabled(string capabilityName);
}
