namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Loopback ports of this client's local listeners. No other file names the API port's number;
/// this value is the one the diagnostics compare against.
/// </summary>
public static class ClientPorts
{
    public const int Api = 47821;
}
