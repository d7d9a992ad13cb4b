using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Repo-relative copy-prep readback for exposing one current SOLVELIA memory load session's local files portably.
/// </summary>
public sealed record SolveliaMemoryLoadSessionPortableCopyPlan
{
    /// <summary>
    /// Gets the stable load session identifier.
    /// </summary>
    [Display(Name = "Load Session ID")]
    public required string LoadSessionId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the Connect app instance identifier that owns the load session.
    /// </summary>
    [Display(Name = "App Instance ID")]
    public required string AppInstanceId { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether the load session is the current session for the app instance.
    /// </summary>
    [Display(Name = "Current For App Instance")]
    public required bool IsCurrentForAppInstance { get; init; }

    /// <summary>
    /// Gets the imported UAI profile identifier.
    /// </summary>
    [Display(Name = "Profile ID")]
    public required string ProfileId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the bounded operator-facing UAI display name.
    /// </summary>
    [Display(Name = "Display Name")]
    public required string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the repo-safe imported UAI archive path.
    /// </summary>
    [Display(Name = "Package Archive Relative Path")]
    public required string PackageArchiveRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the raw absolute imported UAI archive path used by the local-only portability route.
    /// </summary>
    [Display(Name = "Package Archive Path")]
    public required string PackageArchivePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the repo-safe expanded UAI profile path.
    /// </summary>
    [Display(Name = "Expanded Profile Relative Path")]
    public required string ExpandedProfileRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the raw absolute expanded UAI profile path used by the local-only portability route.
    /// </summary>
    [Display(Name = "Expanded Profile Path")]
    public required string ExpandedProfilePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the repo-safe load session document path.
    /// </summary>
    [Display(Name = "Load Session Document Relative Path")]
    public required string LoadSessionDocumentRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the raw absolute load session document path used by the local-only portability route.
    /// </summary>
    [Display(Name = "Load Session Document Path")]
    public required string LoadSessionDocumentPath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the local long-term memory root identifier for the load session.
    /// </summary>
    [Display(Name = "Long Term Memory Root ID")]
    public required string LongTermMemoryRootId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the repo-safe long-term wiki root path for the load session.
    /// </summary>
    [Display(Name = "Long Term Wiki Root Relative Path")]
    public required string LongTermWikiRootRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the raw absolute long-term wiki root path used by the local-only portability route.
    /// </summary>
    [Display(Name = "Long Term Wiki Root Path")]
    public required string LongTermWikiRootPath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the current portable bundle folder name derived from display name and short load session id.
    /// </summary>
    [Display(Name = "Portable Folder Name")]
    public required string PortableFolderName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the derived memory mode for the exposed session.
    /// </summary>
    [Display(Name = "Long Term Memory Mode")]
    public required SolveliaLongTermMemoryMode LongTermMemoryMode { get; init; }

    /// <summary>
    /// Gets a value indicating that the imported archive, expanded profile, load session document, and long-term root are present.
    /// </summary>
    [Display(Name = "Ready For Local Copy")]
    public required bool ReadyForLocalCopy { get; init; }

    /// <summary>
    /// Gets a value indicating that the current local route is explicitly serving a textual bundle, not copying files automatically.
    /// </summary>
    [Display(Name = "Copy Portable")]
    public required bool CopyPortable { get; init; }

    /// <summary>
    /// Gets a value indicating that this route does not auto-export into peer UAI folders.
    /// </summary>
    [Display(Name = "Auto Export Allowed")]
    public required bool AutoExportAllowed { get; init; }

    /// <summary>
    /// Gets a value indicating that runtime execution remains out of scope for this copy-prep step.
    /// </summary>
    [Display(Name = "Runtime Execution Allowed")]
    public required bool RuntimeExecutionAllowed { get; init; }

    /// <summary>
    /// Gets bounded findings describing what is still missing before the session is fully portable-ready.
    /// </summary>
    [Display(Name = "Findings")]
    public required IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
