namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Names of the local worker engines.
/// </summary>
public static class LocalWorkerEngineBoundary
{
    /// <summary>
    /// The engine that runs local GGUF models, as a worker engine manifest names it.
    /// </summary>
    public const string LocalModelEngineKind = "GGUF";
}
