/*
 * Immutable record holding the outcome of a desktop update check. It pairs the running version
 * with a published version, phase and release name, and adds the installer path and SHA-256 hash,
 * an availability flag, a state and findings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record DesktopUpdateCheckResult
{
    public string Schema { get; init; } = "galdevo.desktop.launch-update-check.v1";
    public DateTimeOffset CheckedUtc { get; init; }
    public string SourceUri { get; init; } = string.Empty;
    public string CurrentVersion { get; init; } = string.Empty;
    public string PublicVersion { get; init; } = string.Empty;
    public string PublicPhase { get; init; } = string.Empty;
    public string PublicReleaseName { get; init; } = string.Empty;
    public string InstallerArtifactPath { get; init; } = string.Empty;
    public string InstallerSha256 { get; init; } = string.Empty;
    public bool UpdateAvailable { get; init; }
    /// <summary>
    /// State is kept as a string. An unset result carries the name of the NotChecked enum member.
    /// </summary>
    public string State { get; init; } = ClientReadinessCompatibilityState.NotChecked.ToString();
    /// <summary>
    /// Findings defaults to an empty array, so an unset result reads as no findings, not null.
    /// </summary>
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
