/*
 * Two immutable records carry local model data, each property labelled with a Display name: one
 * describes a model file in the catalog and the hardware it requires, and the other holds the
 * outcome of checking that hardware against a profile. A default-constructed fit result reads as
 * blocked and not accepted.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Each string property starts as an empty string rather than null, so an entry built with no
/// initializers carries blanks and zero sizes.
/// </summary>
public sealed record LocalModelCatalogEntry
{
    [Display(Name = "Entry ID")]
    public string EntryId { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "Source URI")]
    public string SourceUri { get; init; } = string.Empty;

    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    [Display(Name = "Format")]
    public string Format { get; init; } = string.Empty;

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "Size Bytes")]
    public long SizeBytes { get; init; }

    [Display(Name = "License ID")]
    public string LicenseId { get; init; } = string.Empty;

    [Display(Name = "Revision")]
    public string Revision { get; init; } = string.Empty;

    [Display(Name = "Hardware Fit")]
    public string HardwareFit { get; init; } = string.Empty;

    [Display(Name = "Required CPU Threads")]
    public int RequiredCpuThreads { get; init; }

    [Display(Name = "Required Memory Bytes")]
    public long RequiredMemoryBytes { get; init; }

    /// <summary>
    /// The size and requirement fields are counts of bytes held as long, so values above 2 GB do
    /// not overflow.
    /// </summary>
    [Display(Name = "Required Disk Bytes")]
    public long RequiredDiskBytes { get; init; }

    [Display(Name = "Required GPU Memory Bytes")]
    public long RequiredGpuMemoryBytes { get; init; }

    [Display(Name = "Local Use Allowed")]
    public bool LocalUseAllowed { get; init; }

    [Display(Name = "Selection Summary")]
    public LocalModelHubCatalogCandidateSelectionSummary SelectionSummary { get; init; } = new();

    [Display(Name = "Notes")]
    public string Notes { get; init; } = string.Empty;
}

public sealed record LocalModelHardwareFitResult
{
    /// <summary>
    /// Starts at Blocked, so a result made without an outcome is never accepted.
    /// </summary>
    [Display(Name = "Outcome")]
    public LocalModelHardwareFitOutcome Outcome { get; init; } = LocalModelHardwareFitOutcome.Blocked;

    /// <summary>
    /// This text is set apart from Outcome, so both are set together to agree.
    /// </summary>
    [Display(Name = "Hardware Fit Status")]
    public string HardwareFitStatus { get; init; } = "blocked";

    /// <summary>
    /// Computed on each read with no setter: true only when Outcome is Compatible.
    /// </summary>
    [Display(Name = "Accepted")]
    public bool IsAccepted => Outcome == LocalModelHardwareFitOutcome.Compatible;

    [Display(Name = "Requirements")]
    public LocalModelHardwareRequirements Requirements { get; init; } = new();

    [Display(Name = "Profile")]
    public LocalModelHardwareProfile Profile { get; init; } = new();

    /// <summary>
    /// Starts as an empty list, so no findings means an empty list rather than null.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
