using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Supplies the fixed pre-flight checks and the reasons to return to a dry run before any local
/// action. The review recommends; it dispatches no command.
/// </summary>
public sealed class HumanPreFlightReviewService : IHumanPreFlightReviewService
{
    /// <summary>
    /// The timestamp is the only input and is stored unchanged on the release summary.
    /// </summary>
    public HumanPreFlightReviewGuide GetGuide(DateTimeOffset generatedUtc)
    {
        // Built fresh per call. All three checks are required before a local action and share one
        // recommended status, "return-to-dry-run", so a failing check sends the plan back rather
        // than forward. The return reasons pair with checks: "stale-receipt" with
        // "receipt-current", and "guard-mismatch" with "guard-matches". Redaction rules here are
        // plain sentences, unlike the keyed rule objects in the memory navigator and safe task
        // checklist, so no rule can be looked up by key.
        return new HumanPreFlightReviewGuide
        {
            ReleaseSummary = new HumanPreFlightReviewReleaseSummary { GeneratedUtc = generatedUtc },
            PlainLanguagePurpose = "Check a planned local action before it runs, and send it back to a dry run whenever evidence is missing or changed.",
            PreFlightChecks =
            [
                new() { CheckKey = "receipt-current", PlainLanguageCheck = "The dry-run receipt is current and matches the plan.", RecommendedStatus = "return-to-dry-run", RequiredBeforeLocalAction = true },
                new() { CheckKey = "guard-matches", PlainLanguageCheck = "The foreground guard matches the expected window.", RecommendedStatus = "return-to-dry-run", RequiredBeforeLocalAction = true },
                new() { CheckKey = "stop-visible", PlainLanguageCheck = "The emergency stop is visible.", RecommendedStatus = "return-to-dry-run", RequiredBeforeLocalAction = true }
            ],
            DryRunReturnReasons =
            [
                new() { ReasonKey = "stale-receipt", HumanExplanation = "The receipt is older than the plan.", RiskLabel = "yellow-return-to-dry-run" },
                new() { ReasonKey = "guard-mismatch", HumanExplanation = "A different window is in front.", RiskLabel = "yellow-return-to-dry-run" }
            ],
            RunnerEndpoints =
            [
                new() { Method = "GET", Route = "/api/preflight/status", Purpose = "Show pre-flight status.", RequiresSessionToken = true, DispatchesDesktopCommands = false },
                new() { Method = "POST", Route = "/api/preflight/review", Purpose = "Record a manual pre-flight review.", RequiresSessionToken = true, DispatchesDesktopCommands = false }
            ],
            RedactionRules =
            [
                "Refuse tokens, approval codes, passwords, private keys, and connection strings.",
                "Show package-relative paths only.",
                "Never export raw screenshots, raw logs, or telemetry."
            ],
            NonClaims =
            [
                "A pre-flight review is not runtime safety certification.",
                "A pre-flight review does not authorize desktop command execution.",
                "A pre-flight review is not model training, AGI, consciousness, sentience, or biological equivalence."
            ]
        };
    }
}
