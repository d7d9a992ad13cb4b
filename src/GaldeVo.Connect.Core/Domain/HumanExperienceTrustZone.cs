namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// SOLUTION OVERVIEW: Defines a trust zone in words a normal reader can compare against the actual runtime. The
/// record prevents site, local runner, and cloud routing assumptions from blending together.
/// Defaults: Every text field starts as an empty string.
/// </summary>
public sealed record HumanExperienceTrustZone
{
    /// <summary>Zone name.</summary>
    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    /// <summary>Zone purpose.</summary>
    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    /// <summary>What runs in the zone.</summary>
    [Display(Name = "What Runs")]
    public string WhatRuns { get; init; } = string.Empty;

    /// <summary>Where private data stays.</summary>
    [Display(Name = "Private Data Location")]
    public string PrivateDataLocation { get; init; } = string.Empty;
}
