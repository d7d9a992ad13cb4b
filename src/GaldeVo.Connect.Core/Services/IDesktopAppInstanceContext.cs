/*
 * Holds the current app instance id, with methods to normalize and to set it.
 */
namespace GaldeVo.Connect.Core.Services;

public interface IDesktopAppInstanceContext
{
    string CurrentAppInstanceId { get; }

    string NormalizeAppInstanceId(string appInstanceId);

    void SetCurrentAppInstanceId(string appInstanceId);
}
