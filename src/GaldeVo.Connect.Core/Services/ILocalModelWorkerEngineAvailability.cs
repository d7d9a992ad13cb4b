/*
 * Declares a synchronous lookup of engine status for a given worker contract string.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface ILocalModelWorkerEngineAvailability
{
    LocalModelWorkerEngineStatus GetStatus(string workerContract);
}
