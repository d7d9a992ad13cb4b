namespace GaldeVo.Connect.Core.Services;

/// <summary>
/// What one memory store sync did with one record; VectorMemoryStoreSyncResult lists them.
/// </summary>
public sealed record VectorMemoryStoreSyncItemResult;
