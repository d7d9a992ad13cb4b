/*
 * Immutable record for the outcome of one evidence export: the evidence path, file name and
 * SHA-256 text, whether the packet was accepted, the export target used and the packet itself,
 * with Display attributes giving each property a readable label.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalCommandDispatchExecutionExportResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Evidence Path")]
    public string EvidencePath { get; init; } = string.Empty;

    [Display(Name = "Evidence File Name")]
    public string EvidenceFileName { get; init; } = string.Empty;

    [Display(Name = "Evidence SHA 256")]
    public string EvidenceSha256 { get; init; } = string.Empty;

    [Display(Name = "Packet Accepted")]
    public bool PacketAccepted { get; init; }

    [Display(Name = "Export Target")]
    public LocalCommandDispatchExecutionExportTarget ExportTarget { get; init; } = new();

    [Display(Name = "Packet Generated UTC")]
    public DateTimeOffset PacketGeneratedUtc { get; init; }

    /// <summary>
    /// Defaults to a new instance, so a result built without setting Packet never holds null here.
    /// </summary>
    [Display(Name = "Packet")]
    public LocalCommandDispatchExecutionEvidence Packet { get; init; } = new();
}
