using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Supplies the fixed guide for reviewing a redacted receipt timeline after a session: what each
/// event means, which fields may appear, how to check the hash chain, and how to export it. The
/// guide reads no receipt and dispatches nothing.
/// </summary>
public sealed class ReceiptTimelineReviewService : IReceiptTimelineReviewService
{
    /// <summary>
    /// The timestamp is the only input and is stored unchanged on the release summary.
    /// </summary>
    public ReceiptTimelineReviewGuide GetGuide(DateTimeOffset generatedUtc)
    {
        // Each call builds a new guide with new lists, and only the timestamp varies between
        // calls. The timeline events pair Sequence 1 to 3 with HashReference h1 to h3, in order.
        // HashChainSteps are listed in the order a reviewer runs them: recompute every hash before
        // comparing the final one. The final comparison is meaningless until the earlier hashes
        // have been recomputed. Among the redaction rules, receiptHash is the only field allowed
        // in the timeline. The fields the rules remove should stay in line with what
        // MarkdownExportGuidance forbids publishing. Every listed runner endpoint requires the
        // session token and dispatches no desktop command, which matches the class summary.
        return new ReceiptTimelineReviewGuide
        {
            ReleaseSummary = new ReceiptTimelineReleaseSummary { GeneratedUtc = generatedUtc },
            PlainLanguagePurpose = "Review a session's redacted receipt timeline in plain English: what ran locally, what did not run, and whether the hash chain holds.",
            TimelineEvents =
            [
                new() { Sequence = 1, Event = "session-started", PlainExplanation = "The loopback session opened.", WhatRanLocally = "The runner started on 127.0.0.1.", WhatDidNotRun = "No desktop action.", RiskLabel = "green", HashReference = "h1" },
                new() { Sequence = 2, Event = "dry-run-recorded", PlainExplanation = "An action was rehearsed.", WhatRanLocally = "A dry-run receipt was written.", WhatDidNotRun = "The action itself.", RiskLabel = "green", HashReference = "h2" },
                new() { Sequence = 3, Event = "action-approved", PlainExplanation = "The operator approved one action.", WhatRanLocally = "The one approved action.", WhatDidNotRun = "Anything beyond it.", RiskLabel = "yellow", HashReference = "h3" }
            ],
            RedactionRules =
            [
                new() { Field = "receiptHash", AllowedInTimeline = true, Reason = "Lets a reviewer verify the chain.", Handling = "Shown as is." },
                new() { Field = "sessionToken", AllowedInTimeline = false, Reason = "It authenticates requests.", Handling = "Removed." },
                new() { Field = "approvalCode", AllowedInTimeline = false, Reason = "It approves actions.", Handling = "Removed." },
                new() { Field = "screenshot", AllowedInTimeline = false, Reason = "Raw screenshots can hold private data.", Handling = "Removed." }
            ],
            RunnerEndpoints =
            [
                new() { Method = "GET", Route = "/api/receipts/timeline", Purpose = "Show the redacted timeline.", RequiresSessionToken = true, DispatchesDesktopCommand = false },
                new() { Method = "POST", Route = "/api/receipts/verify-chain", Purpose = "Verify the hash chain.", RequiresSessionToken = true, DispatchesDesktopCommand = false },
                new() { Method = "POST", Route = "/api/receipts/export-markdown", Purpose = "Export a redacted Markdown timeline.", RequiresSessionToken = true, DispatchesDesktopCommand = false }
            ],
            HashChainSteps =
            [
                new() { Title = "Recompute each hash", VerificationRule = "Each event hash covers the event and the previous hash.", WhyItMatters = "A changed event breaks every later hash." },
                new() { Title = "Compare the final hash", VerificationRule = "The final hash matches the one recorded at session end.", WhyItMatters = "Proves the timeline is complete." }
            ],
            MarkdownExportGuidance =
            [
                "Export only the redacted timeline and its final hash.",
                "Never publish tokens, approval codes, raw screenshots, raw logs, or private paths."
            ],
            NonClaims =
            [
                "A receipt timeline is not runtime safety certification.",
                "A receipt timeline does not authorize desktop command execution.",
                "A receipt timeline is not model training, AGI, consciousness, sentience, or biological equivalence."
            ]
        };
    }
}
