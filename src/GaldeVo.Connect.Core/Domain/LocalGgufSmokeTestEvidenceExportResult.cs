using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Describes the local-only evidence file generated for Console installed-app GGUF smoke-test diagnostics.
/// </summary>
public sealed record LocalGgufSmokeTestEvidenceExportResult
{
    /// <summary>
    /// Gets the UTC timestamp when the evidence file was generated.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>
    /// Gets the local-only evidence export path.
    /// </summary>
    [Display(Name = "Evidence Path")]
    public string EvidencePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the generated evidence file name.
    /// </summary>
    [Display(Name = "Evidence File Name")]
    public string EvidenceFileName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the SHA-256 fingerprint for the generated evidence file.
    /// </summary>
    [Display(Name = "Evidence SHA 256")]
    public string EvidenceSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Gets the parsed packet state before export.
    /// </summary>
    [Display(Name = "Packet State")]
    public LocalGgufSmokeTestEvidenceState PacketState { get; init; } = LocalGgufSmokeTestEvidenceState.Pending;

    /// <summary>
    /// Gets the next UI export target for the evidence packet.
    /// </summary>
    [Display(Name = "Export Target")]
    public LocalGgufSmokeEvidenceExportTarget ExportTarget { get; init; } = new();

    /// <summary>
    /// Gets the UTC timestamp from the evidence packet.
    /// </summary>
    [Display(Name = "Packet Generated UTC")]
    public DateTimeOffset PacketGeneratedUtc { get; init; }

    /// <summary>
    /// Gets the packet represented by the generated file.
    /// </summary>
    [Display(Name = "Packet")]
    public LocalGgufSmokeTestEvidencePacket Packet { get; init; } = new();
}
