/*
 * Builds a fixed description of an advisory planner. The planner compares a baseline and a
 * candidate redacted evidence review summary, names the kinds of regression it can report, and
 * lists next steps a person may take. GetGuide stores generatedUtc in the release summary and
 * returns literals for every other value, so output changes only with that timestamp. Its inputs
 * are the summaries described by the evidence review guide, and its runner routes share that
 * guide's /api/evidence-review/ prefix. Every step and route is marked as not dispatching desktop
 * commands.
 */
namespace GaldeVo.Connect.Infrastructure.Services;

using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

/// <summary>
/// No fields or dependencies; each call returns newly allocated arrays.
/// </summary>
public sealed class HumanFixItPlannerService : IHumanFixItPlannerService
{
    public HumanFixItPlannerGuide GetGuide(DateTimeOffset generatedUtc)
    {
        return new HumanFixItPlannerGuide
        {
            ReleaseSummary = new HumanFixItPlannerReleaseSummary { GeneratedUtc = generatedUtc },
            PlainLanguagePurpose = "Compare two redacted evidence review summaries, detect regressions or missing artifacts, and produce a plain-English advisory next-step plan without executing desktop actions.",
            EvidenceInputs = new[]
            {
                new HumanFixItEvidenceInput
                {
                    // Exactly two inputs, baseline first and candidate second. The order carries
                    // the meaning of the diff: as the missing-artifact label shows, a regression
                    // is something present in the baseline and missing from the candidate. Both
                    // inputs set RawContentAllowed to false. Both require the same
                    // redacted-metadata-only state used for the timeline and dry-run artifacts in
                    // the evidence review guide.
                    InputLabel = "Baseline review summary",
                    SourceArtifact = "Earlier redacted Human Evidence Review summary",
                    RequiredRedactionState = "redacted-metadata-only",
                    RawContentAllowed = false,
                    HandlingRule = "Use only public-safe fields, review hashes, artifact hashes, risk labels, and checklist state."
                },
                new HumanFixItEvidenceInput
                {
                    InputLabel = "Candidate review summary",
                    SourceArtifact = "Newer redacted Human Evidence Review summary",
                    RequiredRedactionState = "redacted-metadata-only",
                    RawContentAllowed = false,
                    HandlingRule = "Reject tokens, approval codes, passwords, private keys, connection strings, raw screenshots, raw endpoint logs, private paths, telemetry, or arbitrary shell text."
                }
            },
            RegressionLabels = new[]
            {
                new HumanFixItRegressionLabel
                {
                    // Six labels keyed by LabelKey. redaction-failure is the only red one,
                    // matching its rule that the payload must not be exported at all, while the
                    // other five are yellow and call for rechecking. The keys are kebab-case
                    // strings with no enum behind them, so anything that emits or matches a label
                    // must use the exact spelling.
                    LabelKey = "missing-artifact",
                    Title = "Missing artifact",
                    Severity = "yellow",
                    Explanation = "A previously present redacted artifact is missing or unavailable in the candidate review."
                },
                new HumanFixItRegressionLabel
                {
                    LabelKey = "changed-hash-chain",
                    Title = "Changed hash chain",
                    Severity = "yellow",
                    Explanation = "The final timeline hash-chain changed and needs human comparison against expected session history."
                },
                new HumanFixItRegressionLabel
                {
                    LabelKey = "redaction-failure",
                    Title = "Redaction failure",
                    Severity = "red",
                    Explanation = "The payload contains secret-like, raw, private-path, telemetry, or shell-like text and must not be exported."
                },
                new HumanFixItRegressionLabel
                {
                    LabelKey = "failed-foreground-guard",
                    Title = "Failed foreground guard",
                    Severity = "yellow",
                    Explanation = "Foreground guard evidence is missing or failed and should be rechecked before any mutating action."
                },
                new HumanFixItRegressionLabel
                {
                    LabelKey = "risk-label-increase",
                    Title = "Risk label increase",
                    Severity = "yellow",
                    Explanation = "Candidate evidence includes yellow or red risk labels that require operator follow-up."
                },
                new HumanFixItRegressionLabel
                {
                    LabelKey = "missing-emergency-stop",
                    Title = "Missing emergency stop evidence",
                    Severity = "yellow",
                    Explanation = "The review does not document that emergency stop was available."
                }
            },
            FixItSteps = new[]
            {
                new HumanFixItPlanStep
                {
                    // Five steps, all with AdvisoryOnly true and DispatchesDesktopCommands false,
                    // which the non-claims below restate. A step carries no LabelKey, so its link
                    // to a regression label exists only in wording. For example, missing-artifact
                    // pairs with Capture a fresh redacted receipt, changed-hash-chain with Repeat
                    // hash verification, failed-foreground-guard with Verify foreground guard, and
                    // missing-emergency-stop with Confirm emergency stop. Renaming a label means
                    // checking these Reason texts by hand.
                    StepTitle = "Repeat the dry-run",
                    Reason = "Dry-run receipts are missing or changed.",
                    SafeNextAction = "Run a new dry-run receipt and compare the redacted hash only.",
                    AdvisoryOnly = true,
                    DispatchesDesktopCommands = false
                },
                new HumanFixItPlanStep
                {
                    StepTitle = "Capture a fresh redacted receipt",
                    Reason = "A required review artifact is missing.",
                    SafeNextAction = "Create a new redacted receipt from the desktop app evidence flow and review it before export.",
                    AdvisoryOnly = true,
                    DispatchesDesktopCommands = false
                },
                new HumanFixItPlanStep
                {
                    StepTitle = "Verify foreground guard",
                    Reason = "The candidate summary has a guard mismatch or missing guard evidence.",
                    SafeNextAction = "Review the foreground-window title requirement and repeat the guard check locally.",
                    AdvisoryOnly = true,
                    DispatchesDesktopCommands = false
                },
                new HumanFixItPlanStep
                {
                    StepTitle = "Confirm emergency stop",
                    Reason = "Emergency stop evidence is missing or ambiguous.",
                    SafeNextAction = "Confirm stop-file or stop-control availability before approving any further local actions.",
                    AdvisoryOnly = true,
                    DispatchesDesktopCommands = false
                },
                new HumanFixItPlanStep
                {
                    StepTitle = "Repeat hash verification",
                    Reason = "Hash-chain or artifact hashes changed.",
                    SafeNextAction = "Verify the redacted hash chain and compare expected artifact hashes.",
                    AdvisoryOnly = true,
                    DispatchesDesktopCommands = false
                }
            },
            RunnerEndpoints = new[]
            {
                new HumanFixItRunnerEndpoint
                {
                    // Four POST routes, all requiring a session token and none dispatching desktop
                    // commands. Their paths differ from the four in the evidence review guide, so
                    // both sets can sit under one prefix. The diff route produces labels and the
                    // fix-it-plan route is described as building steps from a diff, so a plan is
                    // meant to follow a diff.
                    Method = "POST",
                    Route = "/api/evidence-review/diff",
                    Purpose = "Compare two redacted evidence review summaries and label regressions.",
                    RequiresSessionToken = true,
                    DispatchesDesktopCommands = false
                },
                new HumanFixItRunnerEndpoint
                {
                    Method = "POST",
                    Route = "/api/evidence-review/fix-it-plan",
                    Purpose = "Build an advisory-only next-step plan from a diff.",
                    RequiresSessionToken = true,
                    DispatchesDesktopCommands = false
                },
                new HumanFixItRunnerEndpoint
                {
                    Method = "POST",
                    Route = "/api/evidence-review/export-fix-it-markdown",
                    Purpose = "Export a redacted Markdown plan for human review.",
                    RequiresSessionToken = true,
                    DispatchesDesktopCommands = false
                },
                new HumanFixItRunnerEndpoint
                {
                    Method = "POST",
                    Route = "/api/evidence-review/verify-fix-it-boundary",
                    Purpose = "Verify the plan contains no desktop dispatch, secrets, raw logs, or telemetry.",
                    RequiresSessionToken = true,
                    DispatchesDesktopCommands = false
                }
            },
            NonClaims = new[]
            {
                "A fix-it plan is advisory only and never dispatches desktop commands.",
                "A diff is not runtime safety certification.",
                "A diff is not Microsoft approval, credential validation, or third-party human approval.",
                "A diff is not model training, AGI, consciousness, sentience, or biological equivalence."
            }
        };
    }
}
