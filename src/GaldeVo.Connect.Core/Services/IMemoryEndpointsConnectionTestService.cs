/*
 * Declares one connection test against the memory endpoints, driven by AppSettings and a
 * generatedUtc supplied by the caller.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IMemoryEndpointsConnectionTestService
{
    Task<MemoryEndpointsConnectionTestResult> TestConnectionAsync(
        AppSettings settings,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}
