/*
 * Two immutable records describe documents: a memory load session document that wraps a session
 * with permission flags and findings, and a wiki docs backup manifest that lists files with hash
 * and size next to its own flags and findings. Each property has a Display name for labelling and
 * can only be set at initialization, so changed copies come from with-expressions.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record SolveliaMemoryLoadSessionDocument
{
    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = "galdevo.solvelia-memory-load-session.v1";

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Session")]
    public SolveliaMemoryLoadSession Session { get; init; } = new();

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Can Override Core Safety Policy")]
    public bool CanOverrideCoreSafetyPolicy { get; init; }

    [Display(Name = "Can Enable Tools Or Network")]
    public bool CanEnableToolsOrNetwork { get; init; }

    [Display(Name = "Can Enable Provider APIs")]
    public bool CanEnableProviderApis { get; init; }

    [Display(Name = "Auto Export Allowed")]
    public bool AutoExportAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}

/// <summary>
/// Describes one file entry in the manifest.
/// </summary>
public sealed record SolveliaWikiDocsBackupManifestFile
{
    [Display(Name = "Relative Path")]
    public string RelativePath { get; init; } = string.Empty;

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "Bytes")]
    public long Bytes { get; init; }
}

public sealed record SolveliaWikiDocsBackupManifest
{
    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = "galdevo.solvelia-wiki-docs-backup-manifest.v1";

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Memory Root ID")]
    public string MemoryRootId { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "Root Relative Path")]
    public string RootRelativePath { get; init; } = string.Empty;

    [Display(Name = "Long Term Wiki Profile")]
    public string LongTermWikiProfile { get; init; } = string.Empty;

    [Display(Name = "Copy Portable")]
    public bool CopyPortable { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Command Execution Allowed")]
    public bool CommandExecutionAllowed { get; init; }

    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    [Display(Name = "Auto Export Allowed")]
    public bool AutoExportAllowed { get; init; }

    [Display(Name = "Files")]
    public IReadOnlyList<SolveliaWikiDocsBackupManifestFile> Files { get; init; } = Array.Empty<SolveliaWikiDocsBackupManifestFile>();

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
