/*
 * Immutable records that hold release-validation evidence for the desktop app: a release manifest
 * with its channels, Windows build-command slots, UI route checks and log-capture hints. Values
 * are set through init accessors, so a caller makes a changed copy with a with-expression.
 * Defaults describe the not-yet-validated state, such as pending statuses and Windows-only flags,
 * until recorded results are supplied. Several get-only properties read another property, exposing
 * one value under a second display name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Desktop release manifest for version 0.2.14.
/// </summary>
public sealed record UsefulNowDesktopReleaseManifest
{
    /// <summary>
    /// Four-part version string, defaulted so a manifest built without one still carries it.
    /// </summary>
    [Display(Name = "Version")]
    public string Version { get; init; } = "0.2.14.0";

    [Display(Name = "Release Date UTC")]
    public DateTimeOffset ReleaseDateUtc { get; init; }

    /// <summary>
    /// Defaults to an empty array rather than null, so callers can enumerate Channels without a
    /// null check.
    /// </summary>
    [Display(Name = "Channels")]
    public IReadOnlyList<UsefulNowDesktopReleaseChannel> Channels { get; init; } = Array.Empty<UsefulNowDesktopReleaseChannel>();

    [Display(Name = "Public Download Live")]
    public bool PublicDownloadLive { get; init; }

    /// <summary>
    /// Defaults to false, so local use does not wait on store approval unless a caller sets it
    /// otherwise.
    /// </summary>
    [Display(Name = "Microsoft Store Approval Required For Local Use")]
    public bool MicrosoftStoreApprovalRequiredForLocalUse { get; init; } = false;
}

/// <summary>
/// Windows build command evidence slot.
/// </summary>
public sealed record WindowsBuildCommandAttemptRecord
{
    [Display(Name = "Command")]
    public string CommandId { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "Command Line")]
    public string CommandLine { get; init; } = string.Empty;

    [Display(Name = "Expected Evidence")]
    public string ExpectedEvidence { get; init; } = string.Empty;

    /// <summary>
    /// Status defaults to a pending text, and ResultStatus below mirrors it, so both always show
    /// the same value.
    /// </summary>
    [Display(Name = "Status")]
    public string Status { get; init; } = "Pending external execution";

    [Display(Name = "Result Status")]
    public string ResultStatus => Status;

    [Display(Name = "Exact Result Summary")]
    public string ExactResultSummary { get; init; } = "Pending external Windows validation. Do not mark passed until exact command output is recorded.";

    /// <summary>
    /// Falls back to ExpectedEvidence when ExactResultSummary is null, empty or whitespace. For
    /// example, an init of "" with ExpectedEvidence "exit code 0" yields "exit code 0". With the
    /// default summary, the pending text is shown instead.
    /// </summary>
    [Display(Name = "Result Summary")]
    public string ResultSummary => string.IsNullOrWhiteSpace(ExactResultSummary) ? ExpectedEvidence : ExactResultSummary;

    [Display(Name = "Recommended Log File Name")]
    public string RecommendedLogFileName { get; init; } = string.Empty;

    [Display(Name = "Remediation Note")]
    public string RemediationNote { get; init; } = "Run manually on a Windows validation machine and paste the exact result into the Phase 2.9 report.";

    [Display(Name = "Requires Windows")]
    public bool RequiresWindows { get; init; } = true;

    /// <summary>
    /// Defaults to false, and WasExecutedByApp reads this same flag.
    /// </summary>
    [Display(Name = "Is Executed By App")]
    public bool IsExecutedByApp { get; init; } = false;

    [Display(Name = "Was Executed By App")]
    public bool WasExecutedByApp => IsExecutedByApp;
}

/// <summary>
/// Desktop UI navigation validation slot.
/// </summary>
public sealed record UiNavigationValidationItem
{
    [Display(Name = "Route Key")]
    public string RouteKey { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "Expected Page Type Name")]
    public string ExpectedPageTypeName { get; init; } = string.Empty;

    /// <summary>
    /// PageTypeName returns the expected name itself, not a type looked up at run time.
    /// </summary>
    [Display(Name = "Page Type Name")]
    public string PageTypeName => ExpectedPageTypeName;

    [Display(Name = "Expected View Model Type Name")]
    public string ExpectedViewModelTypeName { get; init; } = string.Empty;

    [Display(Name = "View Model Type Name")]
    public string ViewModelTypeName => ExpectedViewModelTypeName;

    [Display(Name = "Is Critical Route")]
    public bool IsCriticalRoute { get; init; } = true;

    /// <summary>
    /// True for each route unless IsCriticalRoute is set to false on init.
    /// </summary>
    [Display(Name = "Is Required For Phase 2.9")]
    public bool IsRequiredForPhase29 => IsCriticalRoute;

    [Display(Name = "Expected Status")]
    public string ExpectedStatus { get; init; } = "source_registered_pending_manual_smoke";

    [Display(Name = "Manual Smoke Status")]
    public string ManualSmokeStatus { get; init; } = "pending_windows_ui_validation";

    /// <summary>
    /// ValidationStatus and Status both return ManualSmokeStatus, so setting that one value changes
    /// all three.
    /// </summary>
    [Display(Name = "Validation Status")]
    public string ValidationStatus => ManualSmokeStatus;

    [Display(Name = "Status")]
    public string Status => ManualSmokeStatus;

    [Display(Name = "Requires Interactive Windows Validation")]
    public bool RequiresInteractiveWindowsValidation { get; init; } = true;

    [Display(Name = "Remediation Notes")]
    public string RemediationNotes { get; init; } = string.Empty;

    /// <summary>
    /// ExpectedObservation, ValidationNote and StabilizationNote all return RemediationNotes, which
    /// defaults to empty.
    /// </summary>
    [Display(Name = "Expected Observation")]
    public string ExpectedObservation => RemediationNotes;

    [Display(Name = "Validation Note")]
    public string ValidationNote => RemediationNotes;

    [Display(Name = "Stabilization Note")]
    public string StabilizationNote => RemediationNotes;
}

/// <summary>
/// Log-capture guidance for release validation evidence.
/// </summary>
public sealed record ReleaseValidationLogCaptureItem
{
    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// Kept as a plain string; nothing here checks that it is relative or that it exists.
    /// </summary>
    [Display(Name = "Recommended Relative Path")]
    public string RecommendedRelativePath { get; init; } = string.Empty;

    [Display(Name = "Capture Guidance")]
    public string CaptureGuidance { get; init; } = string.Empty;
}
