/*
 * Describes, as fixed reference data, the decision journal where a human records accept, defer,
 * reject or missing-evidence outcomes after reading a decision packet. It lists seven decision
 * choices, six missing-evidence labels, seven runner routes and four non-claims. Every call builds
 * the same content from literals, stamped with the caller's timestamp, with no stored state and no
 * required call order. Nothing here writes journal entries, compares packets or builds readiness
 * packets; it only lists the choices, labels and routes.
 */
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Holds no state; the single method below is the whole implementation of
/// IHumanDecisionJournalService.
/// </summary>
public sealed class HumanDecisionJournalService : IHumanDecisionJournalService
{
    /// <summary>
    /// The timestamp is placed in the release summary untouched and is the only input, so nothing
    /// else in the guide can vary between calls.
    /// </summary>
    public HumanDecisionJournalGuide GetGuide(DateTimeOffset generatedUtc)
    {
        // The four choices starting with needs- pair by name with missing-evidence labels; for
        // example, needs-hash-verification goes with missing-hash-verification. Likewise
        // deferred-pending-redacted-receipt goes with missing-redacted-receipt.
        // missing-human-rationale has no matching choice, and the accepted and rejected choices
        // have no label. The pairing exists only in the strings, so renaming a key on one side
        // leaves the other unchanged. Two routes here are GET, status and list, whereas the brief
        // and inbox guides have one GET route each.
        return new HumanDecisionJournalGuide
        {
            ReleaseSummary = new HumanDecisionJournalReleaseSummary { GeneratedUtc = generatedUtc },
            PlainLanguagePurpose = "Record manual accept, defer, reject, and missing-evidence choices after reviewing a redacted decision packet. The journal builds approval-readiness evidence without executing desktop actions.",
            DecisionChoices =
            [
                new() { ChoiceKey = "accepted-for-manual-review", DisplayTitle = "Accepted for manual review", PlainLanguageExplanation = "The human thinks this recommendation is safe enough to keep reviewing, but it is still not an approval to execute." },
                new() { ChoiceKey = "deferred-pending-redacted-receipt", DisplayTitle = "Deferred pending receipt", PlainLanguageExplanation = "A redacted receipt is missing or stale." },
                new() { ChoiceKey = "rejected-unsafe-recommendation", DisplayTitle = "Rejected unsafe recommendation", PlainLanguageExplanation = "The advice asks for something outside the GaldeVo boundary." },
                new() { ChoiceKey = "needs-foreground-guard-verification", DisplayTitle = "Needs foreground guard", PlainLanguageExplanation = "The active-window guard must be checked before any later local approval flow." },
                new() { ChoiceKey = "needs-emergency-stop-review", DisplayTitle = "Needs emergency stop review", PlainLanguageExplanation = "The operator must confirm an emergency stop is visible and available." },
                new() { ChoiceKey = "needs-hash-verification", DisplayTitle = "Needs hash verification", PlainLanguageExplanation = "The evidence hash chain or packet hash must be checked again." },
                new() { ChoiceKey = "needs-redaction-review", DisplayTitle = "Needs redaction review", PlainLanguageExplanation = "The packet must be rechecked for secrets, private paths, and raw local material." }
            ],
            MissingEvidenceLabels =
            [
                new() { LabelKey = "missing-redacted-receipt", ReviewAction = "Capture or import a redacted receipt before readiness." },
                new() { LabelKey = "missing-foreground-guard-verification", ReviewAction = "Verify foreground guard status." },
                new() { LabelKey = "missing-emergency-stop-review", ReviewAction = "Review emergency stop availability." },
                new() { LabelKey = "missing-hash-verification", ReviewAction = "Repeat deterministic hash verification." },
                new() { LabelKey = "missing-redaction-review", ReviewAction = "Run redaction review before sharing." },
                new() { LabelKey = "missing-human-rationale", ReviewAction = "Add a plain-English human rationale." }
            ],
            RunnerEndpoints =
            [
                new() { Method = "GET", Route = "/api/decision-journal/status", Purpose = "Show decision journal status." },
                new() { Method = "POST", Route = "/api/decision-journal/add-entry", Purpose = "Add a manual journal entry." },
                new() { Method = "GET", Route = "/api/decision-journal/list", Purpose = "List redacted journal entries." },
                new() { Method = "POST", Route = "/api/decision-journal/compare", Purpose = "Compare two redacted entries or packets." },
                new() { Method = "POST", Route = "/api/decision-journal/build-approval-readiness-packet", Purpose = "Build an advisory approval-readiness packet." },
                new() { Method = "POST", Route = "/api/decision-journal/export-approval-readiness-markdown", Purpose = "Export redacted readiness Markdown." },
                new() { Method = "POST", Route = "/api/decision-journal/verify-decision-journal-boundary", Purpose = "Verify journal boundaries." }
            ],
            NonClaims =
            [
                "A decision journal entry is not runtime safety certification.",
                "An approval-readiness packet is not Microsoft approval or credential validation.",
                "An approval-readiness packet does not authorize desktop command execution.",
                "A decision journal is not model training, AGI, consciousness, sentience, or biological equivalence."
            ]
        };
    }
}
