/*
 * Carries the result of one local-model lifecycle action: the action, whether it went through, the
 * registry document that goes with it, and lists of affected entries and content paths. Each
 * property is labelled through a Display attribute for presentation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelLifecycleResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Action")]
    public LocalModelLifecycleAction Action { get; init; }

    /// <summary>
    /// Defaults to Blocked, so a result built without setting Outcome reads as blocked rather than
    /// successful.
    /// </summary>
    [Display(Name = "Outcome")]
    public LocalModelLifecycleOutcome Outcome { get; init; } = LocalModelLifecycleOutcome.Blocked;

    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    [Display(Name = "Registry")]
    public LocalModelRegistryDocument Registry { get; init; } = new();

    [Display(Name = "Entry")]
    public LocalModelRegistryEntry? Entry { get; init; }

    /// <summary>
    /// These lists start as empty arrays, so a list left unset reads as empty instead of null.
    /// </summary>
    [Display(Name = "Affected Entry IDs")]
    public IReadOnlyList<string> AffectedEntryIds { get; init; } = Array.Empty<string>();

    [Display(Name = "Garbage Collected Content Paths")]
    public IReadOnlyList<string> GarbageCollectedContentPaths { get; init; } = Array.Empty<string>();

    [Display(Name = "Garbage Collection Retained Content Paths")]
    public IReadOnlyList<string> GarbageCollectionRetainedContentPaths { get; init; } = Array.Empty<string>();

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
