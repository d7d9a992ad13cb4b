using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Reads the machine clock; every value carries a zero offset, as the UTC checks in the domain
/// types require.
/// </summary>
public sealed class SystemUtcClock : IUtcClock
{
    public DateTimeOffset UtcNow() => DateTimeOffset.UtcNow;
}
