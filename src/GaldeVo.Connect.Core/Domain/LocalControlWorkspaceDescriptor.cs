using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Describes the Phase 2.23-2.24 local control workspace boundary.
/// </summary>
/// <remarks>
/// Assumes:
/// 1. A local operator explicitly starts the workspace.
/// 2. Machine mutation still requires a valid token and an approval code.
/// Non-claims:
/// This descriptor is not Microsoft endorsement, runtime safety certification, AGI, consciousness, sentience, or biological equivalence.
/// </remarks>
public sealed record LocalControlWorkspaceDescriptor
{
    /// <summary>Gets application version.</summary>
    [Display(Name = "Version")]
    public string Version { get; init; } = "0.2.20.0";

    /// <summary>Gets workspace phase marker.</summary>
    [Display(Name = "Phase")]
    public string Phase { get; init; } = "Phase 2.24";

    /// <summary>Gets local storage directory.</summary>
    [Display(Name = "Workspace Storage Directory")]
    public string WorkspaceStorageDirectory { get; init; } = @"%LOCALAPPDATA%\GaldeVo\Connect\chatbox-action-runner";

    /// <summary>Gets components included in this boundary.</summary>
    [Display(Name = "Components")]
    public IReadOnlyList<LocalControlWorkspaceComponent> Components { get; init; } =
    [
        new LocalControlWorkspaceComponent
        {
            // Each entry is a fixed description shown to the operator; listing a component here
            // does not enable or wire it up, so the runner, recipes, stop and audit parts must be
            // changed separately.
            Name = "Consented chatbox action runner",
            Purpose = "Execute bounded local actions after token and approval-code checks.",
            LocalOnly = true
        },
        new LocalControlWorkspaceComponent
        {
            Name = "Action recipes",
            Purpose = "Compile repeatable JSON recipes into inspectable action requests.",
            LocalOnly = true
        },
        new LocalControlWorkspaceComponent
        {
            Name = "Emergency stop",
            Purpose = "Write STOP.request to block further mutating actions until reviewed.",
            LocalOnly = true
        },
        new LocalControlWorkspaceComponent
        {
            Name = "Audit summary",
            Purpose = "Summarize app-local JSONL events without exposing raw secret-like content.",
            LocalOnly = true
        }
    ];

    /// <summary>Gets boundary statements.</summary>
    [Display(Name = "Boundary Statements")]
    public IReadOnlyList<string> BoundaryStatements { get; init; } =
    [
        "The workspace is started by the local operator and binds to loopback only.",
        "The workspace does not bypass UAC, suppress prompts, disable security controls, or run arbitrary shell commands.",
        "The public site distributes static files and metadata only; it does not dispatch desktop actions.",
        "Recipes, receipts, screenshots, and audit summaries are not Microsoft approval, runtime safety certification, AGI, consciousness, sentience, or biological equivalence."
    ];
}

/// <summary>
/// Plain data for one workspace part; with no initializer a new instance has empty Name and Purpose
/// and LocalOnly false, so every entry in the default list sets all three explicitly.
/// </summary>
public sealed record LocalControlWorkspaceComponent
{
    /// <summary>Gets component name.</summary>
    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    /// <summary>Gets component purpose.</summary>
    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    /// <summary>Gets whether the component is local-only.</summary>
    [Display(Name = "Local Only")]
    public bool LocalOnly { get; init; }
}
