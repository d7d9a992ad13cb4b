/*
 * Result of a vector memory store sync: per-item results, whether the store was written, and the
 * resulting store status.
 */
using GaldeVo.Connect.Core.Domain;
using System.Collections.Generic;

namespace GaldeVo.Connect.Core.Services;

public sealed record VectorMemoryStoreSyncResult(
    IReadOnlyList<VectorMemoryStoreSyncItemResult> Items,
    bool StoreWritten,
    DiagnosticMemoryStoreStatus Status)
{
#pragma warning disable CS0618
#pragma warning restore CS0618
}
