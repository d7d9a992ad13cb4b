namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Fixed reason codes written into SOLVELIA JSON protocol evidence.
/// </summary>
public static class SolveliaJsonProtocol
{
    public const string LmRuntimeHandoffMissingReason = "SolveliaLmRuntimeHandoffMissing";
}
