/*
 * Records describing a first-local-session wizard: a release summary, numbered steps,
 * prerequisites, runner endpoints and ledger fields. Each property is init-only and carries a
 * DataAnnotations Display name usable as a label. String properties start as empty text rather
 * than null.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record FirstLocalSessionReleaseSummary
{
    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = "Phase 2.30";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.26.0";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "1.5.49";

    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } = "First Local Session Wizard";

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }
}

public sealed record FirstLocalSessionStep
{
    [Display(Name = "Step")]
    public int Step { get; init; }

    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    [Display(Name = "Plain Explanation")]
    public string PlainExplanation { get; init; } = string.Empty;

    [Display(Name = "Operator Verifies")]
    public string OperatorVerifies { get; init; } = string.Empty;

    [Display(Name = "May Run Locally")]
    public string MayRunLocally { get; init; } = string.Empty;

    [Display(Name = "Must Not Run")]
    public string MustNotRun { get; init; } = string.Empty;

    [Display(Name = "Risk Label")]
    public string RiskLabel { get; init; } = string.Empty;
}

public sealed record FirstLocalSessionPrerequisite
{
    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    [Display(Name = "Why It Matters")]
    public string WhyItMatters { get; init; } = string.Empty;

    [Display(Name = "How To Check")]
    public string HowToCheck { get; init; } = string.Empty;

    [Display(Name = "Required Before Action")]
    public bool RequiredBeforeAction { get; init; }
}

public sealed record FirstLocalSessionRunnerEndpoint
{
    [Display(Name = "Method")]
    public string Method { get; init; } = string.Empty;

    [Display(Name = "Route")]
    public string Route { get; init; } = string.Empty;

    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    [Display(Name = "Requires Session Token")]
    public bool RequiresSessionToken { get; init; }

    [Display(Name = "Mutates Desktop")]
    public bool MutatesDesktop { get; init; }
}

public sealed record FirstLocalSessionLedgerField
{
    [Display(Name = "Field Name")]
    public string FieldName { get; init; } = string.Empty;

    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    [Display(Name = "Allowed In Ledger")]
    public bool AllowedInLedger { get; init; }

    [Display(Name = "Redaction Notes")]
    public string RedactionNotes { get; init; } = string.Empty;
}
