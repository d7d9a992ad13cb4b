/*
 * Describes an exported diagnostic bundle with two records whose properties are init-only and
 * carry display labels. The result pairs the bundle's file path with its manifest and a snapshot,
 * and every reference-typed property starts with a non-null default.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record DiagnosticBundleManifest
{
    [Display(Name = "Bundle")]
    public string BundleId { get; init; } = string.Empty;

    [Display(Name = "Bundle Version")]
    public string BundleVersion { get; init; } = "1.0";

    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; }

    [Display(Name = "Files")]
    public IReadOnlyList<DiagnosticBundleFile> Files { get; init; } = Array.Empty<DiagnosticBundleFile>();

    [Display(Name = "Redaction Status")]
    public string RedactionStatus { get; init; } = "Redacted before bundle export.";

    [Display(Name = "Safety Boundary Summary")]
    public string SafetyBoundarySummary { get; init; } = "Runtime endpoint access disabled; IPC remains scaffold-only.";

    [Display(Name = "Includes Secrets")]
    public bool IncludesSecrets { get; init; }
}

public sealed record DiagnosticBundleResult
{
    [Display(Name = "Bundle Path")]
    public string BundlePath { get; init; } = string.Empty;

    [Display(Name = "Manifest")]
    public DiagnosticBundleManifest Manifest { get; init; } = new DiagnosticBundleManifest();

    [Display(Name = "Snapshot")]
    public DiagnosticSnapshot Snapshot { get; init; } = new DiagnosticSnapshot();
}
