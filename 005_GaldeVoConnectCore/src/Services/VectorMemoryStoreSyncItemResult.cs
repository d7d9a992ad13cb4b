namespace GaldeVo.Connect.Core.Services;

/// <summary>
/// What one sync did with one memory record: "inserted", "updated", "unchanged" or "skipped".
/// </summary>
public sealed record VectorMemoryStoreSyncItemResult(
    string MemoryType,
    string MemoryId,
    string Action,
    string Sha256,
    string Reason);
