using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// One export of planner record smoke evidence: the written file, its SHA-256 and the packet it
/// holds. Blocked packets are written too; PacketAccepted tells them apart.
/// </summary>
public sealed record LocalCommandPlannerRecordSmokeExportResult
{
    [Display(Name = "Evidence Path")]
    public string EvidencePath { get; init; } = string.Empty;

    [Display(Name = "Evidence SHA 256")]
    public string EvidenceSha256 { get; init; } = string.Empty;

    [Display(Name = "Packet Accepted")]
    public bool PacketAccepted { get; init; }

    [Display(Name = "Export Target")]
    public LocalCommandPlannerRecordSmokeExportTarget ExportTarget { get; init; } = new();

    [Display(Name = "Packet")]
    public LocalCommandPlannerRecordSmokeEvidence Packet { get; init; } = new();
}
