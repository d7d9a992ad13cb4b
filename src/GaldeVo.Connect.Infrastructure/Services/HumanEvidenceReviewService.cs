/*
 * Builds a fixed, in-memory guide to reviewing local evidence exports: the artifacts that exist,
 * the questions a reviewer asks, the fields that must be redacted, the runner routes, and what the
 * evidence does not claim. GetGuide takes only a timestamp, which it copies unchanged into the
 * release summary; every other value is a literal, so two calls differ only in GeneratedUtc. Each
 * call allocates new arrays and objects, so a caller that edits one returned guide does not change
 * what later calls return. Nothing here checks redaction, hashes or tokens; the flags are
 * descriptive data for whatever renders or serves the guide.
 */
namespace GaldeVo.Connect.Infrastructure.Services;

using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

/// <summary>
/// Has no fields and no constructor dependencies, so concurrent or repeated GetGuide calls share
/// nothing.
/// </summary>
public sealed class HumanEvidenceReviewService : IHumanEvidenceReviewService
{
    /// <summary>
    /// generatedUtc is stored as given: the method neither converts it to UTC nor reads the clock.
    /// A caller passing a local offset gets that offset back, and tests can pass a fixed value to
    /// get repeatable output.
    /// </summary>
    public HumanEvidenceReviewGuide GetGuide(DateTimeOffset generatedUtc)
    {
        // The whole guide is filled in one object initializer. The order of entries inside each
        // array is the order consumers receive, so reordering an array changes how the guide
        // reads.
        return new HumanEvidenceReviewGuide
        {
            ReleaseSummary = new HumanEvidenceReviewReleaseSummary { GeneratedUtc = generatedUtc },
            PlainLanguagePurpose = "Review local receipts, timelines, rehearsal dry-runs, first-session ledgers, and memory-sweep manifests in plain English without exposing secrets, raw screenshots, raw logs, connection strings, private paths, tokens, or approval codes.",
            EvidenceArtifacts = new[]
            {
                new HumanEvidenceReviewArtifactDescriptor
                {
                    // Four artifact descriptors, in which PublicSafe and RiskLabel move together.
                    // The three entries marked public-safe carry blue or green. The first-session
                    // ledger is the only one marked not public-safe and the only yellow one, which
                    // matches its note that the source stays app-local. RiskLabel, RedactionStatus
                    // and ArtifactType are plain strings, so a misspelt colour or type is not
                    // caught at compile time and would silently differ from the labels other
                    // sections use.
                    ArtifactName = "Receipt timeline",
                    ArtifactType = "timeline-export",
                    PlainPurpose = "Shows the redacted sequence of first-session events and final hash-chain reference.",
                    PublicSafe = true,
                    RedactionStatus = "redacted-metadata-only",
                    RiskLabel = "blue",
                    HashReferencePolicy = "Use SHA-256 hash-chain values only; never export raw screenshots or logs."
                },
                new HumanEvidenceReviewArtifactDescriptor
                {
                    ArtifactName = "Rehearsal dry-run receipt",
                    ArtifactType = "dry-run-receipt",
                    PlainPurpose = "Shows what would have happened during a safe local plan without executing a mutating action.",
                    PublicSafe = true,
                    RedactionStatus = "redacted-metadata-only",
                    RiskLabel = "green",
                    HashReferencePolicy = "Hash the dry-run JSON receipt after redaction."
                },
                new HumanEvidenceReviewArtifactDescriptor
                {
                    ArtifactName = "First-session ledger",
                    ArtifactType = "app-local-ledger",
                    PlainPurpose = "Records prerequisite, dry-run, foreground-guard, operator-decision, and emergency-stop metadata.",
                    PublicSafe = false,
                    RedactionStatus = "source remains app-local; summary may be exported",
                    RiskLabel = "yellow",
                    HashReferencePolicy = "Export only artifact hashes and redacted summaries."
                },
                new HumanEvidenceReviewArtifactDescriptor
                {
                    ArtifactName = "UAI memory sweep manifest",
                    ArtifactType = "memory-sweep-manifest",
                    PlainPurpose = "Confirms active package memory and Markdown files were refreshed and stale material was archived.",
                    PublicSafe = true,
                    RedactionStatus = "public-safe package metadata",
                    RiskLabel = "green",
                    HashReferencePolicy = "Hash manifest JSON and current .uai export summaries."
                }
            },
            ReviewChecklist = new[]
            {
                new HumanEvidenceReviewChecklistItem
                {
                    // Seven questions, with ReviewStatus and RiskLabel paired the same way
                    // throughout. The three "pass" items are all green, and the four "review"
                    // items are blue or yellow. Yellow goes on the two that ask the reviewer to
                    // investigate failed hashes, missing guards or raised labels. Nothing in this
                    // method checks that pairing, so it holds only if new items follow it by hand.
                    Question = "What was requested?",
                    PlainAnswer = "Read the objective, requested local action lane, risk label, and review notes from redacted receipt metadata.",
                    HumanFollowUp = "Ask the operator to confirm the objective if the request is vague or mismatched.",
                    ReviewStatus = "review",
                    RiskLabel = "blue"
                },
                new HumanEvidenceReviewChecklistItem
                {
                    Question = "What was validated?",
                    PlainAnswer = "Check redaction, hash-chain status, foreground guard, dry-run status, operator decision, and emergency-stop availability.",
                    HumanFollowUp = "Investigate any failed hash, missing foreground guard, or red-label refusal.",
                    ReviewStatus = "review",
                    RiskLabel = "yellow"
                },
                new HumanEvidenceReviewChecklistItem
                {
                    Question = "What did not run?",
                    PlainAnswer = "Dry-run and preview receipts should make clear that no desktop mutation occurred.",
                    HumanFollowUp = "Do not treat preview-only receipts as proof that a local action ran.",
                    ReviewStatus = "pass",
                    RiskLabel = "green"
                },
                new HumanEvidenceReviewChecklistItem
                {
                    Question = "What ran locally?",
                    PlainAnswer = "Trust execution receipts only when they come from the desktop app command gate, owner approval flow, and app-local evidence ledger.",
                    HumanFollowUp = "Compare action receipts with timeline entries and foreground-guard metadata.",
                    ReviewStatus = "review",
                    RiskLabel = "blue"
                },
                new HumanEvidenceReviewChecklistItem
                {
                    Question = "What does evidence mean?",
                    PlainAnswer = "Evidence helps a human inspect sequence integrity, redaction, and local-only boundaries.",
                    HumanFollowUp = "Use evidence as a review aid, not as certification.",
                    ReviewStatus = "pass",
                    RiskLabel = "green"
                },
                new HumanEvidenceReviewChecklistItem
                {
                    Question = "What does evidence not prove?",
                    PlainAnswer = "It does not prove runtime safety, Microsoft approval, credential validation, AGI, consciousness, or unrestricted autonomy.",
                    HumanFollowUp = "Reject any public copy that overclaims.",
                    ReviewStatus = "pass",
                    RiskLabel = "green"
                },
                new HumanEvidenceReviewChecklistItem
                {
                    Question = "What needs human follow-up?",
                    PlainAnswer = "Yellow/red risk labels, missing artifacts, broken hashes, emergency-stop ambiguity, and foreground mismatches need operator review.",
                    HumanFollowUp = "Capture a new redacted receipt or repeat a dry-run before allowing more mutating actions.",
                    ReviewStatus = "review",
                    RiskLabel = "yellow"
                }
            },
            RedactionRules = new[]
            {
                new HumanEvidenceReviewRedactionRule
                {
                    // Five rules, and only the artifact SHA-256 hashes entry sets AllowedInExport
                    // to true. Each of the four refused categories gives a Handling string saying
                    // what to do instead, for example replacing private paths with app-local or
                    // source labels. The hash rule is what lets the artifact descriptors above
                    // export hash values while their raw content stays refused.
                    FieldCategory = "Session tokens and approval codes",
                    AllowedInExport = false,
                    Handling = "Refuse and redact",
                    Reason = "They grant local control authority."
                },
                new HumanEvidenceReviewRedactionRule
                {
                    FieldCategory = "Passwords, API keys, credentials, private keys",
                    AllowedInExport = false,
                    Handling = "Refuse and redact",
                    Reason = "They are secrets."
                },
                new HumanEvidenceReviewRedactionRule
                {
                    FieldCategory = "Raw screenshots and raw endpoint logs",
                    AllowedInExport = false,
                    Handling = "Refuse raw content; allow hashes and summaries",
                    Reason = "They can contain private data."
                },
                new HumanEvidenceReviewRedactionRule
                {
                    FieldCategory = "Private paths and machine identifiers",
                    AllowedInExport = false,
                    Handling = "Replace with app-local/source labels",
                    Reason = "Public evidence should not reveal local topology."
                },
                new HumanEvidenceReviewRedactionRule
                {
                    FieldCategory = "Artifact SHA-256 hashes",
                    AllowedInExport = true,
                    Handling = "Allow",
                    Reason = "Hashes support review without exposing raw content."
                }
            },
            RunnerEndpoints = new[]
            {
                new HumanEvidenceReviewEndpointDescriptor
                {
                    // Four route descriptors under /api/evidence-review/, one GET and three POST.
                    // Every one sets RequiresSessionToken to true and DispatchesDesktopCommands to
                    // false. The routes are only listed here, not registered. The fix-it planner
                    // guide lists further routes under the same prefix, so a new route here should
                    // not reuse one of its paths.
                    Method = "GET",
                    Route = "/api/evidence-review/summary",
                    Purpose = "Build a redacted local evidence review summary.",
                    RequiresSessionToken = true,
                    DispatchesDesktopCommands = false
                },
                new HumanEvidenceReviewEndpointDescriptor
                {
                    Method = "POST",
                    Route = "/api/evidence-review/verify-hashes",
                    Purpose = "Verify review and artifact hashes.",
                    RequiresSessionToken = true,
                    DispatchesDesktopCommands = false
                },
                new HumanEvidenceReviewEndpointDescriptor
                {
                    Method = "POST",
                    Route = "/api/evidence-review/verify-redaction",
                    Purpose = "Refuse raw/sensitive fields before export.",
                    RequiresSessionToken = true,
                    DispatchesDesktopCommands = false
                },
                new HumanEvidenceReviewEndpointDescriptor
                {
                    Method = "POST",
                    Route = "/api/evidence-review/export-markdown",
                    Purpose = "Export a local-only redacted Markdown report.",
                    RequiresSessionToken = true,
                    DispatchesDesktopCommands = false
                }
            },
            NonClaims = new[]
            {
                "Not runtime safety certification.",
                "Not Microsoft approval.",
                "Not credential validation.",
                "Not third-party human approval.",
                "Not model training, AGI, consciousness, sentience, or biological equivalence."
            }
        };
    }
}
