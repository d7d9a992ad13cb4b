/*
 * Immutable record that gathers counts, status text, flags and lists describing how ready a
 * handoff is at one moment. Nothing here computes them, so whoever builds it sets each value
 * through init. The defaults describe a cautious state: runtime endpoint access is disabled,
 * runtime use is false, copy review is true and manual Windows validation is required. Lists
 * default to empty collection expressions rather than null, so readers can enumerate them without
 * null checks.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HandoffReadinessSnapshot
{
    [Display(Name = "Snapshot")]
    public string SnapshotId { get; init; } = string.Empty;

    [Display(Name = "App Version")]
    public string AppVersion { get; init; } = "0.2.12.0";

    /// <summary>
    /// With no initializer, an unset snapshot holds default(DateTimeOffset), which is the minimum
    /// value with zero offset.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Pending Mock Request Count")]
    public int PendingMockRequestCount { get; init; }

    [Display(Name = "Open Request Room Count")]
    public int OpenRequestRoomCount { get; init; }

    [Display(Name = "Snoozed Request Room Count")]
    public int SnoozedRequestRoomCount { get; init; }

    [Display(Name = "Decision Receipt Count")]
    public int DecisionReceiptCount { get; init; }

    [Display(Name = "Public Site Handoff Status")]
    public string PublicSiteHandoffStatus { get; init; } = "Ready for copy review only; not ready for runtime endpoint access.";

    [Display(Name = "Tray Status Summary")]
    public string TrayStatusSummary { get; init; } = string.Empty;

    [Display(Name = "Request Room Readiness Summary")]
    public string RequestRoomReadinessSummary { get; init; } = string.Empty;

    [Display(Name = "Review Export Readiness Summary")]
    public string ReviewExportReadinessSummary { get; init; } = "Local redacted review export available; public installer validation still pending.";

    [Display(Name = "Runtime Endpoint Access Status")]
    public string RuntimeEndpointAccessStatus { get; init; } = "Disabled";

    [Display(Name = "Windows Manual Validation Required")]
    public bool WindowsManualValidationRequired { get; init; } = true;

    [Display(Name = "Public Site Handoff Ready For Copy Review")]
    public bool PublicSiteHandoffReadyForCopyReview { get; init; } = true;

    /// <summary>
    /// Defaults to false while the copy-review flag defaults to true, which matches the
    /// PublicSiteHandoffStatus text.
    /// </summary>
    [Display(Name = "Public Site Handoff Ready For Runtime Use")]
    public bool PublicSiteHandoffReadyForRuntimeUse { get; init; }

    [Display(Name = "Demo URIs")]
    public IReadOnlyList<PublicSiteDemoUri> DemoUris { get; init; } = [];

    [Display(Name = "Disabled Runtime Capabilities")]
    public IReadOnlyList<DisabledRuntimeCapabilityStatus> DisabledRuntimeCapabilities { get; init; } = [];

    [Display(Name = "Release Readiness Categories")]
    public IReadOnlyList<ReleaseReadinessCategory> ReleaseReadinessCategories { get; init; } = [];

    /// <summary>
    /// Each entry is a HandoffCopyGuardrail that pairs wording to use with wording to avoid.
    /// </summary>
    [Display(Name = "Copy Guardrails")]
    public IReadOnlyList<HandoffCopyGuardrail> CopyGuardrails { get; init; } = [];

    [Display(Name = "Next Safe Action")]
    public string NextSafeAction { get; init; } =
        "Run Windows build, package signing, and clean-machine validation before public installer activation.";
}
