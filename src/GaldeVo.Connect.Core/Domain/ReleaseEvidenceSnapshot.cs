/*
 * Collects one release-evidence report into a single immutable record: an id and generation time,
 * nested snapshots, several lists of route, validation, command and navigation items, and status
 * text. Every reference-typed member has a non-null default: new() for nested snapshots, empty
 * arrays for lists, and empty or fixed wording for strings. A bare instance can therefore be read
 * without null checks. Callers fill it through object initializers or with-expressions, and the
 * record computes nothing itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record ReleaseEvidenceSnapshot
{
    [Display(Name = "Release Evidence")]
    public string ReleaseEvidenceId { get; init; } = string.Empty;

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Identity")]
    public ReleaseEvidenceIdentity Identity { get; init; } = new();

    [Display(Name = "Install Boundary")]
    public ReleaseEvidenceInstallBoundary InstallBoundary { get; init; } = new();

    [Display(Name = "Allowed Demo URIs")]
    public IReadOnlyList<PublicSiteDemoUri> AllowedDemoUris { get; init; } = Array.Empty<PublicSiteDemoUri>();

    [Display(Name = "Latest Share Cards")]
    public IReadOnlyList<ReleaseEvidenceShareCardSummary> LatestShareCards { get; init; } = Array.Empty<ReleaseEvidenceShareCardSummary>();

    [Display(Name = "Handoff Readiness")]
    public HandoffReadinessSnapshot HandoffReadiness { get; init; } = new();

    [Display(Name = "Validation Categories")]
    public IReadOnlyList<ReleaseValidationCategoryStatus> ValidationCategories { get; init; } = Array.Empty<ReleaseValidationCategoryStatus>();

    [Display(Name = "Evidence Routes")]
    public IReadOnlyList<ReleaseEvidenceRouteStatus> EvidenceRoutes { get; init; } = Array.Empty<ReleaseEvidenceRouteStatus>();

    [Display(Name = "Windows Validation Commands")]
    public IReadOnlyList<WindowsValidationCommandPlanItem> WindowsValidationCommands { get; init; } = Array.Empty<WindowsValidationCommandPlanItem>();

    [Display(Name = "UI Navigation Validation Items")]
    public IReadOnlyList<UiNavigationValidationItem> UiNavigationValidationItems { get; init; } = Array.Empty<UiNavigationValidationItem>();

    [Display(Name = "Windows Build Remediation")]
    public WindowsBuildRemediationSnapshot WindowsBuildRemediation { get; init; } = new();

    [Display(Name = "SOLVELIA Talisman Client Boundary")]
    public SolveliaTalismanDesktopAlignmentSnapshot SolveliaTalismanClientBoundary { get; init; } = new();

    [Display(Name = "Windows Build Remediation Status")]
    public string WindowsBuildRemediationStatus { get; init; } =
        "Windows build/test remediation is prepared at source level; command execution still requires a Windows validation machine.";

    [Display(Name = "Local Evidence Path")]
    public string LocalEvidencePath { get; init; } = string.Empty;

    [Display(Name = "Status Summary")]
    public string StatusSummary { get; init; } =
        "Local release evidence generated from embedded constants and app-local state only.";

    [Display(Name = "Runtime Boundary Summary")]
    public string RuntimeBoundarySummary { get; init; } =
        "Runtime endpoint access remains disabled. No localhost fetch, filesystem read, command execution, MCP relay, tunnel, upload, cloud push, telemetry transmission, or arbitrary agent connection is active.";

    [Display(Name = "Next Safe Action")]
    public string NextSafeAction { get; init; } =
        "Run Windows build, tests, WinUI navigation smoke, packaging, signing, and clean-machine validation before public installer activation.";
}
