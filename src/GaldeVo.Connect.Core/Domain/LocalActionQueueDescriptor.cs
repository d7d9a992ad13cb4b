/*
 * A record of default settings for an app-local action queue: a version and phase label, a queue
 * root with inbox, outbox and archive folders, the supported handoff modes, and fixed boundary
 * statements. Any value can be replaced through init, and the Display attributes supply each
 * property's label.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalActionQueueDescriptor
{
    [Display(Name = "Version")]
    public string Version { get; init; } = "0.2.19.0";

    [Display(Name = "Phase")]
    public string Phase { get; init; } = "Phase 2.23";

    /// <summary>
    /// The paths keep an unexpanded %LOCALAPPDATA% token, and nothing here expands it, so a caller
    /// that uses them on the file system has to expand it first.
    /// </summary>
    [Display(Name = "Queue Root")]
    public string QueueRoot { get; init; } = @"%LOCALAPPDATA%\GaldeVo\Connect\action-queue";

    /// <summary>
    /// The three folder defaults repeat the root path literally instead of deriving it from
    /// QueueRoot, so overriding QueueRoot alone leaves them under the default root.
    /// </summary>
    [Display(Name = "Inbox Folder")]
    public string InboxFolder { get; init; } = @"%LOCALAPPDATA%\GaldeVo\Connect\action-queue\inbox";

    [Display(Name = "Outbox Folder")]
    public string OutboxFolder { get; init; } = @"%LOCALAPPDATA%\GaldeVo\Connect\action-queue\outbox";

    [Display(Name = "Archive Folder")]
    public string ArchiveFolder { get; init; } = @"%LOCALAPPDATA%\GaldeVo\Connect\action-queue\archive";

    [Display(Name = "Handoff Modes")]
    public IReadOnlyList<string> HandoffModes { get; init; } =
    [
        "paste-json-into-app",
        "save-json-to-inbox",
        "validate-queue-plan",
        "owner-approved-command-gate"
    ];

    /// <summary>
    /// These statements are descriptive text only, and nothing in this record enforces them.
    /// </summary>
    [Display(Name = "Boundary Statements")]
    public IReadOnlyList<string> BoundaryStatements { get; init; } =
    [
        "The queue is app-local and owner-started.",
        "Unprotected public websites do not send desktop commands or probe localhost; DorteRio protected authenticated requests require accepted plugin intake and enabled local capability settings.",
        "Plans require local validation and owner approval before mutating actions become eligible.",
        "The desktop command gate does not bypass UAC, suppress prompts, disable Tamper Protection, run arbitrary shell commands, read credentials, scan networks, or transmit telemetry."
    ];
}
