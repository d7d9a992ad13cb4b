/*
 * Describes, as a fixed guide, the response inbox that takes AI advice a human pastes back after
 * sending a brief. It lists five review steps from paste to human decision, six recommendation
 * labels graded green, yellow or red, four redaction rules, seven runner routes and four
 * non-claims. The guide is rebuilt from literals on every call, with only the caller's timestamp
 * varying, and there is no shared state or call order to respect. The text describes checks and
 * refusals, but the class itself performs none of them.
 */
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Has no fields or constructor dependencies; the one method below is all the behaviour behind
/// IHumanAgentResponseInboxService.
/// </summary>
public sealed class HumanAgentResponseInboxService : IHumanAgentResponseInboxService
{
    /// <summary>
    /// generatedUtc goes straight into the release summary and nowhere else, so passing the same
    /// value twice yields two distinct guide objects with identical content.
    /// </summary>
    public HumanAgentResponseInboxGuide GetGuide(DateTimeOffset generatedUtc)
    {
        // The lists are written in workflow order. ReviewSteps run paste, validate-redaction,
        // extract, map, decide. The import, validate-redaction and extract-recommendations routes
        // line up with the first three steps, and build-decision-packet with the decide step,
        // while the map step has no route of its own. Of the six recommendation labels, two are
        // green, three yellow and one, unsafe-refused, red. The red label's list of refused advice
        // repeats the topics of the unsafe-advice redaction rule as a separate string, so editing
        // one does not update the other.
        return new HumanAgentResponseInboxGuide
        {
            ReleaseSummary = new HumanAgentResponseInboxReleaseSummary { GeneratedUtc = generatedUtc },
            PlainLanguagePurpose = "Import pasted AI advice after a redacted brief, validate redaction, extract review-only recommendations, refuse unsafe advice, and create a human decision packet without executing desktop actions.",
            ReviewSteps =
            [
                new() { StepKey = "paste", DisplayTitle = "Paste response", PlainLanguageExplanation = "Paste text or JSON from the AI chatbox. Do not point the inbox at a file path." },
                new() { StepKey = "validate-redaction", DisplayTitle = "Validate redaction", PlainLanguageExplanation = "Reject tokens, approval codes, credentials, raw screenshots, endpoint logs, telemetry, and private paths." },
                new() { StepKey = "extract", DisplayTitle = "Extract recommendations", PlainLanguageExplanation = "Convert advice into review-only recommendations." },
                new() { StepKey = "map", DisplayTitle = "Map safe labels", PlainLanguageExplanation = "Map safe advice to dry-run, receipt, foreground guard, emergency stop, redaction, hash verification, and checklist labels." },
                new() { StepKey = "decide", DisplayTitle = "Human decision", PlainLanguageExplanation = "Accept, defer, reject, or ask a follow-up. Nothing executes automatically." }
            ],
            RecommendationLabels =
            [
                new() { LabelKey = "rerun-dry-run", RiskLabel = "green", Explanation = "Rerun a local dry-run and review the receipt." },
                new() { LabelKey = "capture-redacted-receipt", RiskLabel = "green", Explanation = "Capture a redacted receipt and keep raw material local." },
                new() { LabelKey = "verify-foreground-guard", RiskLabel = "yellow", Explanation = "Verify the active foreground-window guard before approval." },
                new() { LabelKey = "review-emergency-stop", RiskLabel = "yellow", Explanation = "Confirm emergency-stop availability." },
                new() { LabelKey = "repeat-hash-verification", RiskLabel = "yellow", Explanation = "Repeat deterministic hash verification after changes." },
                new() { LabelKey = "unsafe-refused", RiskLabel = "red", Explanation = "UAC bypass, arbitrary shell, credentials, telemetry, cloud relay, public binding, hub sync, MySQL, wp-admin, protected-anchor mutation, and public dispatch advice is refused." }
            ],
            RedactionRules =
            [
                new() { RuleKey = "secrets", RefusedContent = "Tokens, approval codes, passwords, private keys, connection strings, and credentials", HandlingInstruction = "Refuse or redact before display/export." },
                new() { RuleKey = "private-paths", RefusedContent = "Private absolute filesystem paths", HandlingInstruction = "Do not expose; use hashes and package-relative context only." },
                new() { RuleKey = "raw-material", RefusedContent = "Raw screenshots, raw endpoint logs, and telemetry", HandlingInstruction = "Do not ingest or export raw material." },
                new() { RuleKey = "unsafe-advice", RefusedContent = "Bypass, shell, credential, telemetry, cloud relay, public binding, hub sync, MySQL, wp-admin, protected-anchor mutation, and public dispatch advice", HandlingInstruction = "Label as refused unsafe recommendation." }
            ],
            RunnerEndpoints =
            [
                new() { Method = "GET", Route = "/api/agent-response/status", Purpose = "Show inbox status." },
                new() { Method = "POST", Route = "/api/agent-response/import", Purpose = "Import pasted text or JSON." },
                new() { Method = "POST", Route = "/api/agent-response/validate-redaction", Purpose = "Validate response redaction." },
                new() { Method = "POST", Route = "/api/agent-response/extract-recommendations", Purpose = "Extract review-only recommendations." },
                new() { Method = "POST", Route = "/api/agent-response/build-decision-packet", Purpose = "Build a human decision packet." },
                new() { Method = "POST", Route = "/api/agent-response/export-decision-markdown", Purpose = "Export redacted decision Markdown." },
                new() { Method = "POST", Route = "/api/agent-response/verify-response-boundary", Purpose = "Verify response inbox boundaries." }
            ],
            NonClaims =
            [
                "A response decision packet is not runtime safety certification.",
                "A response decision packet is not Microsoft approval or credential validation.",
                "A response decision packet does not authorize desktop command execution.",
                "A response decision packet is not model training, AGI, consciousness, sentience, or biological equivalence."
            ]
        };
    }
}
