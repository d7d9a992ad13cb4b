using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Supplies the fixed operator runbook and manual approval binder: the sections to follow, the
/// binder items to review, and the evidence that must exist first. Every section is advisory.
/// </summary>
public sealed class HumanOperatorRunbookService : IHumanOperatorRunbookService
{
    /// <summary>
    /// The timestamp is the only input and is stored unchanged on the release summary.
    /// </summary>
    public HumanOperatorRunbookGuide GetGuide(DateTimeOffset generatedUtc)
    {
        // Built fresh per call. Every runbook section is AdvisoryOnly, and every evidence
        // prerequisite sets BlocksRunbookReadiness. As a result, a missing redacted receipt or a
        // hidden emergency stop each holds readiness back on its own. Binder items use the label
        // "yellow-review", a different string from the onboarding wizard's "yellow", so compare
        // the exact string. Both runner endpoints require a session token and dispatch nothing.
        // RedactedExportMetadata names what an export carries rather than holding values: the
        // binder hash, and reviewer decisions with secrets and private paths removed.
        return new HumanOperatorRunbookGuide
        {
            ReleaseSummary = new HumanOperatorRunbookReleaseSummary { GeneratedUtc = generatedUtc },
            PlainLanguagePurpose = "Follow a written runbook and keep a manual approval binder before any local action, without executing anything from this page.",
            RunbookSections =
            [
                new() { SectionKey = "prepare", DisplayTitle = "Prepare", PlainLanguagePurpose = "Gather receipts, guard checks and the stop control.", AdvisoryOnly = true },
                new() { SectionKey = "review", DisplayTitle = "Review", PlainLanguagePurpose = "Review each binder item and record a decision.", AdvisoryOnly = true },
                new() { SectionKey = "hand-off", DisplayTitle = "Hand off", PlainLanguagePurpose = "Export the redacted binder for the next reviewer.", AdvisoryOnly = true }
            ],
            ManualApprovalBinderItems =
            [
                new() { ItemKey = "dry-run-receipt", ManualReviewTask = "Read the dry-run receipt.", ReviewOwnerNote = "Note any mismatch.", RiskLabel = "yellow-review" },
                new() { ItemKey = "foreground-guard", ManualReviewTask = "Check the expected window title.", ReviewOwnerNote = "Note the title without private names.", RiskLabel = "yellow-review" }
            ],
            EvidencePrerequisites =
            [
                new() { PrerequisiteKey = "redacted-receipt", ReviewQuestion = "Is there a redacted receipt for this action?", BlocksRunbookReadiness = true },
                new() { PrerequisiteKey = "emergency-stop", ReviewQuestion = "Is the emergency stop visible?", BlocksRunbookReadiness = true }
            ],
            RunnerEndpoints =
            [
                new() { Method = "GET", Route = "/api/operator-runbook/status", Purpose = "Show runbook status.", RequiresSessionToken = true, DispatchesDesktopCommands = false },
                new() { Method = "POST", Route = "/api/operator-runbook/export-binder", Purpose = "Export the redacted binder.", RequiresSessionToken = true, DispatchesDesktopCommands = false }
            ],
            RedactedExportMetadata =
            [
                "Binder hash",
                "Reviewer decisions without secrets or private paths"
            ],
            NonClaims =
            [
                "A runbook is not runtime safety certification.",
                "A binder does not authorize desktop command execution.",
                "A runbook is not model training, AGI, consciousness, sentience, or biological equivalence."
            ]
        };
    }
}
