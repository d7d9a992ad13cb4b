using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Repo-relative SOLVELIA memory load session row surfaced for one Connect app instance.
/// </summary>
public sealed record SolveliaMemoryLoadSession
{
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    public SolveliaMemoryLoadSession()
    {
    }

    /// <summary>
    /// Gets the stable load session identifier.
    /// </summary>
    [Display(Name = "Load Session ID")]
    public required string LoadSessionId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the Connect app instance identifier that owns the current load session.
    /// </summary>
    [Display(Name = "App Instance ID")]
    public required string AppInstanceId { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether the load session is the current session for the app instance.
    /// </summary>
    [Display(Name = "Current For App Instance")]
    public required bool IsCurrentForAppInstance { get; init; }

    /// <summary>
    /// Gets the imported UAI profile identifier carried into the load session.
    /// </summary>
    [Display(Name = "Profile ID")]
    public required string ProfileId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the bounded operator-facing UAI display name.
    /// </summary>
    [Display(Name = "Display Name")]
    public required string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the repo-safe UAI archive path.
    /// </summary>
    [Display(Name = "UAI Relative Path")]
    public required string UaiRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the repo-safe session document path inside the Connect data directory.
    /// </summary>
    [Display(Name = "Session Relative Path")]
    public required string SessionRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the local long-term memory root identifier attached at load-session time.
    /// </summary>
    [Display(Name = "Long Term Memory Root ID")]
    public required string LongTermMemoryRootId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the repo-safe long-term memory root path attached at load-session time.
    /// </summary>
    [Display(Name = "Long Term Memory Root Relative Path")]
    public required string LongTermMemoryRootRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the derived long-term memory mode for the loaded session.
    /// </summary>
    [Display(Name = "Long Term Memory Mode")]
    public required SolveliaLongTermMemoryMode LongTermMemoryMode { get; init; }

    /// <summary>
    /// Gets the UTC timestamp for when the load session was recorded.
    /// </summary>
    [Display(Name = "Loaded UTC")]
    public required DateTimeOffset LoadedUtc { get; init; }

    /// <summary>
    /// Gets a value indicating whether runtime execution is allowed from the recorded synthesis posture.
    /// </summary>
    [Display(Name = "Runtime Execution Allowed")]
    public required bool RuntimeExecutionAllowed { get; init; }
}
