using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// The local handoff archive to inspect and the SHA-256 it is expected to have.
/// </summary>
public sealed record SolveliaLmRuntimeHandoffArchiveRequest
{
    [Display(Name = "Archive Path")]
    public string ArchivePath { get; init; } = string.Empty;

    [Display(Name = "Expected SHA 256")]
    public string ExpectedSha256 { get; init; } = string.Empty;
}
