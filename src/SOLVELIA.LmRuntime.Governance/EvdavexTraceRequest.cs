namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Request recorded by one entry of a deterministic evdavex control trace.
/// </summary>
public sealed record EvdavexTraceRequest;
