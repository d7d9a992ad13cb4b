/*
 * Three immutable records describe items shown on a first-use workspace: a demo protocol URI with
 * its expected result and safety boundary, a runtime capability reported as disabled, and a
 * release-readiness category. Each property carries a Display label, and any property left out of
 * an initializer holds empty or fixed text rather than null.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record PublicSiteDemoUri
{
    [Display(Name = "Scenario Key")]
    public string ScenarioKey { get; init; } = string.Empty;

    [Display(Name = "Label")]
    public string Label { get; init; } = string.Empty;

    [Display(Name = "Protocol URI")]
    public string ProtocolUri { get; init; } = string.Empty;

    [Display(Name = "Expected Result")]
    public string ExpectedResult { get; init; } = string.Empty;

    [Display(Name = "Safety Boundary")]
    public string SafetyBoundary { get; init; } = string.Empty;
}

public sealed record DisabledRuntimeCapabilityStatus
{
    [Display(Name = "Capability")]
    public string CapabilityId { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// Omitting Status, EvidenceSource, NoCertificationStatement or NextSafeAction yields the fixed
    /// disabled-capability wording in these defaults; a caller must set them explicitly to report
    /// anything else.
    /// </summary>
    [Display(Name = "Status")]
    public string Status { get; init; } = "Disabled";

    [Display(Name = "Evidence Source")]
    public string EvidenceSource { get; init; } = "install-boundary.json";

    [Display(Name = "Fail Condition")]
    public string FailCondition { get; init; } = string.Empty;

    [Display(Name = "No Certification Statement")]
    public string NoCertificationStatement { get; init; } = "Disabled status is a local scaffold assertion, not a runtime safety certification.";

    [Display(Name = "Next Safe Action")]
    public string NextSafeAction { get; init; } = "Keep disabled until future runtime review.";
}

public sealed record ReleaseReadinessCategory
{
    [Display(Name = "Category")]
    public string CategoryId { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// A category built without a Status reads as still needing Windows validation rather than as
    /// passing.
    /// </summary>
    [Display(Name = "Status")]
    public string Status { get; init; } = "Requires Windows validation";

    [Display(Name = "Evidence Summary")]
    public string EvidenceSummary { get; init; } = string.Empty;
}
