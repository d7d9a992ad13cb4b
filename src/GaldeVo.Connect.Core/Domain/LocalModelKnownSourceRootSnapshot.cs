/*
 * Immutable records hold the result of known local model library discovery: permission flags, the
 * roots found, and findings text. Collections default to empty arrays and strings to empty or a
 * fixed statement. A default-constructed snapshot therefore reports zero roots and every
 * permission flag false.
 */
namespace GaldeVo.Connect.Core.Domain;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

/// <summary>
/// Groups the permission flags for discovery; all three are false unless set explicitly.
/// </summary>
public sealed record LocalModelKnownSourceRootBoundary
{
    [Display(Name = "Directory Creation Allowed")]
    public bool DirectoryCreationAllowed { get; init; }

    [Display(Name = "Network Probe Allowed")]
    public bool NetworkProbeAllowed { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    /// <summary>
    /// Default statement that shows up wherever the boundary is displayed without an explicit
    /// value.
    /// </summary>
    [Display(Name = "Required For Statement")]
    public string RequiredForStatement { get; init; } =
        "Required For Known Local Model Library Discovery: existing ordinary local drive folders only.";
}

/// <summary>
/// One discovered library root. SortOrder is carried here for consumers to order by, and Findings
/// holds that root's own messages, separate from the snapshot-level findings.
/// </summary>
public sealed record LocalModelKnownSourceRoot
{
    [Display(Name = "Root ID")]
    public string RootId { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "Sort Order")]
    public int SortOrder { get; init; }

    [Display(Name = "Source Root Path")]
    public string SourceRootPath { get; init; } = string.Empty;

    [Display(Name = "Ready For Discovery")]
    public bool ReadyForDiscovery { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}

public sealed record LocalModelKnownSourceRootSnapshot
{
    [Display(Name = "Boundary")]
    public LocalModelKnownSourceRootBoundary Boundary { get; init; } = new();

    [Display(Name = "Roots")]
    public IReadOnlyList<LocalModelKnownSourceRoot> Roots { get; init; } =
        Array.Empty<LocalModelKnownSourceRoot>();

    /// <summary>
    /// Derived on each read rather than stored, so it always matches Roots; it throws if Roots was
    /// initialised to null.
    /// </summary>
    [Display(Name = "Root Count")]
    public int RootCount => Roots.Count;

    /// <summary>
    /// Set independently of the boundary's and roots' RuntimeExecutionAllowed flags; nothing here
    /// keeps them in agreement.
    /// </summary>
    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
