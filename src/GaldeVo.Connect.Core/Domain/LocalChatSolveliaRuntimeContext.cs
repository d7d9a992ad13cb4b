/*
 * Immutable record of a local chat's runtime state: the loaded profile and load session, the
 * long-term memory root, and a set of permission flags. Each property carries a Display name for
 * labelling, and values are set only at construction or through a with-expression.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Record value equality means two contexts are equal only when every property matches.
/// </summary>
public sealed record LocalChatSolveliaRuntimeContext
{
    /// <summary>
    /// Defaults to false, and each string below defaults to empty rather than null.
    /// </summary>
    [Display(Name = "Loaded SOLVELIA Profile Present")]
    public bool LoadedSolveliaProfilePresent { get; init; }

    [Display(Name = "Loaded SOLVELIA Profile ID")]
    public string LoadedSolveliaProfileId { get; init; } = string.Empty;

    [Display(Name = "Loaded SOLVELIA Profile Display Name")]
    public string LoadedSolveliaProfileDisplayName { get; init; } = string.Empty;

    [Display(Name = "Loaded SOLVELIA Load Session ID")]
    public string LoadedSolveliaLoadSessionId { get; init; } = string.Empty;

    [Display(Name = "Loaded SOLVELIA UAI Relative Path")]
    public string LoadedSolveliaUaiRelativePath { get; init; } = string.Empty;

    [Display(Name = "Loaded SOLVELIA Session Relative Path")]
    public string LoadedSolveliaSessionRelativePath { get; init; } = string.Empty;

    [Display(Name = "Long Term Memory Root ID")]
    public string LongTermMemoryRootId { get; init; } = string.Empty;

    [Display(Name = "Long Term Memory Root Relative Path")]
    public string LongTermMemoryRootRelativePath { get; init; } = string.Empty;

    [Display(Name = "Long Term Memory Mode")]
    public string LongTermMemoryMode { get; init; } = string.Empty;

    /// <summary>
    /// Every flag from here to the end defaults to false, so a context built without setting them
    /// allows none of these actions.
    /// </summary>
    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Memory Can Override Policy")]
    public bool MemoryCanOverridePolicy { get; init; }

    [Display(Name = "Command Execution Allowed")]
    public bool CommandExecutionAllowed { get; init; }

    [Display(Name = "Network Access Allowed")]
    public bool NetworkAccessAllowed { get; init; }

    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    [Display(Name = "Website Prompt Intake Allowed")]
    public bool WebsitePromptIntakeAllowed { get; init; }

    [Display(Name = "Telemetry Enabled")]
    public bool TelemetryEnabled { get; init; }

    [Display(Name = "Auto Export Allowed")]
    public bool AutoExportAllowed { get; init; }
}
