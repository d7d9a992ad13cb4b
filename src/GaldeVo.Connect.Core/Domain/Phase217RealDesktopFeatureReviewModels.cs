/*
 * Plain immutable records describe a desktop feature review: a gate decision, an overall status
 * snapshot with page and command requirement lists, and one page-level review target. They hold
 * data only, with no logic. Each property carries a Display name for presentation, and init-only
 * setters mean values are fixed once an object initializer or a with-expression has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// The five flags start false, so any flag a producer does not set reads as not met. The three
/// lists start as empty arrays, so a default instance can be enumerated without a null check.
/// </summary>
public sealed record RealDesktopFeatureReviewGateDecision
{
    [Display(Name = "Real Desktop Feature Review Closed")]
    public bool RealDesktopFeatureReviewClosed { get; init; }

    [Display(Name = "Real Screenshots Accepted")]
    public bool RealScreenshotsAccepted { get; init; }

    [Display(Name = "Windows Commands Accepted")]
    public bool WindowsCommandsAccepted { get; init; }

    [Display(Name = "Public Download May Be Live")]
    public bool PublicDownloadMayBeLive { get; init; }

    [Display(Name = "No Overclaim Gate Passed")]
    public bool NoOverclaimGatePassed { get; init; }

    [Display(Name = "Reasons")]
    public IReadOnlyList<string> Reasons { get; init; } = Array.Empty<string>();

    [Display(Name = "Missing Commands")]
    public IReadOnlyList<string> MissingCommands { get; init; } = Array.Empty<string>();

    [Display(Name = "Missing Screenshot Pages")]
    public IReadOnlyList<string> MissingScreenshotPages { get; init; } = Array.Empty<string>();
}

public sealed record RealDesktopFeatureReviewGateStatus
{
    [Display(Name = "Phase")]
    public string Phase { get; init; } = "Phase 2.17";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.13.0";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "1.5.36";

    /// <summary>
    /// This property has no initializer, so an unset value is default(DateTimeOffset) rather than
    /// the current time.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Page Requirements")]
    public IReadOnlyList<RealDesktopFeatureReviewPageRequirement> PageRequirements { get; init; } =
        Array.Empty<RealDesktopFeatureReviewPageRequirement>();

    [Display(Name = "Command Requirements")]
    public IReadOnlyList<RealDesktopFeatureReviewCommandRequirement> CommandRequirements { get; init; } =
        Array.Empty<RealDesktopFeatureReviewCommandRequirement>();

    [Display(Name = "All Commands Passed")]
    public bool AllCommandsPassed { get; init; }

    [Display(Name = "All Real Screenshots Captured")]
    public bool AllRealScreenshotsCaptured { get; init; }

    [Display(Name = "Windows Validation Closed")]
    public bool WindowsValidationClosed { get; init; }

    [Display(Name = "Public Download Live")]
    public bool PublicDownloadLive { get; init; }

    /// <summary>
    /// Unlike the other flags, this one starts true and stays true unless a producer sets it false.
    /// </summary>
    [Display(Name = "Placeholder Images Rejected")]
    public bool PlaceholderImagesRejected { get; init; } = true;

    [Display(Name = "Status Summary")]
    public string StatusSummary { get; init; } = string.Empty;

    [Display(Name = "No Overclaim Notes")]
    public string NoOverclaimNotes { get; init; } = string.Empty;
}

/// <summary>
/// Every string here defaults to empty, so a blank PageKey or ExpectedScreenshotFilename means the
/// value was never supplied.
/// </summary>
public sealed record RealDesktopFeatureSurfaceReviewTarget
{
    [Display(Name = "Page Key")]
    public string PageKey { get; init; } = string.Empty;

    [Display(Name = "Page Name")]
    public string PageName { get; init; } = string.Empty;

    [Display(Name = "Route Or Page")]
    public string RouteOrPage { get; init; } = string.Empty;

    [Display(Name = "Expected Screenshot File Name")]
    public string ExpectedScreenshotFilename { get; init; } = string.Empty;

    [Display(Name = "Review Goal")]
    public string ReviewGoal { get; init; } = string.Empty;

    [Display(Name = "Expected Local Only Behavior")]
    public string ExpectedLocalOnlyBehavior { get; init; } = string.Empty;
}
