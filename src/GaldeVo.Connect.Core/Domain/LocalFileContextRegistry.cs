/*
 * Immutable records describe a local file context registry, the result of scanning a workspace
 * inbox for candidate files, and the result of registering one candidate into the registry. Each
 * property carries a Display attribute that gives it a readable label. A registration result holds
 * a whole registry document alongside its optional candidate and entry, so one object carries both
 * the decision and the registry it relates to.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalFileContextRegistryDocument
{
    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = "galdevo.local-file-context-registry.v1";

    [Display(Name = "Updated UTC")]
    public DateTimeOffset UpdatedUtc { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    /// <summary>
    /// Defaults to an empty list, so a new document has no entries rather than a null list.
    /// </summary>
    [Display(Name = "Entries")]
    public IReadOnlyList<LocalFileContextEntry> Entries { get; init; } = [];
}

public sealed record LocalFileWorkspaceScanResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Inbox Directory")]
    public string InboxDirectory { get; init; } = string.Empty;

    [Display(Name = "Context Store Directory")]
    public string ContextStoreDirectory { get; init; } = string.Empty;

    [Display(Name = "Registry Path")]
    public string RegistryPath { get; init; } = string.Empty;

    [Display(Name = "Boundary")]
    public LocalFileWorkspaceBoundary Boundary { get; init; } = new();

    [Display(Name = "Candidates")]
    public IReadOnlyList<LocalFileWorkspaceCandidate> Candidates { get; init; } = [];

    [Display(Name = "Ready Count")]
    public int ReadyCount => Candidates.Count(candidate => candidate.Decision == LocalFileWorkspaceDecision.ReadyForContext);

    [Display(Name = "Blocked Count")]
    public int BlockedCount => Candidates.Count(candidate => candidate.Decision == LocalFileWorkspaceDecision.Blocked);
}

public sealed record LocalFileContextRegistrationResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Outcome")]
    public LocalFileContextRegistrationOutcome Outcome { get; init; } = LocalFileContextRegistrationOutcome.Blocked;

    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// Candidate and Entry are nullable and may be absent on a result.
    /// </summary>
    [Display(Name = "Candidate")]
    public LocalFileWorkspaceCandidate? Candidate { get; init; }

    [Display(Name = "Entry")]
    public LocalFileContextEntry? Entry { get; init; }

    [Display(Name = "Registry")]
    public LocalFileContextRegistryDocument Registry { get; init; } = new();

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
