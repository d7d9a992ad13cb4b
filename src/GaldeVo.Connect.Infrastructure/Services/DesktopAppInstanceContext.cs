using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Holds the app instance id that memory load sessions and chat sessions are tagged with for the
/// life of the process.
/// </summary>
public sealed class DesktopAppInstanceContext : IDesktopAppInstanceContext
{
    public const string DefaultAppInstanceId = "default";

    private string currentAppInstanceId = DefaultAppInstanceId;

    public string CurrentAppInstanceId => Volatile.Read(ref currentAppInstanceId);

    /// <summary>
    /// Trims the id; a null, empty or blank id becomes the default id. Case is kept, since callers
    /// compare ids ignoring case.
    /// </summary>
    public string NormalizeAppInstanceId(string appInstanceId)
    {
        var trimmed = appInstanceId?.Trim() ?? string.Empty;
        return trimmed.Length == 0 ? DefaultAppInstanceId : trimmed;
    }

    public void SetCurrentAppInstanceId(string appInstanceId)
    {
        Volatile.Write(ref currentAppInstanceId, NormalizeAppInstanceId(appInstanceId));
    }
}
