using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Supplies the fixed learning path and evidence glossary: what to read, in which order, and what
/// each term means. The guide reads no file and dispatches nothing.
/// </summary>
public sealed class HumanLearningPathService : IHumanLearningPathService
{
    /// <summary>
    /// The timestamp is the only input and is stored unchanged on the release summary.
    /// </summary>
    public HumanLearningPathGuide GetGuide(DateTimeOffset generatedUtc)
    {
        return new HumanLearningPathGuide
        {
            ReleaseSummary = new HumanLearningPathReleaseSummary { GeneratedUtc = generatedUtc },
            PlainLanguagePurpose = "Learn GaldeVo's evidence vocabulary step by step from approved memory and evidence, citing package-relative paths only.",
            SourceFamilies =
            [
                new() { SourceFamilyKey = "long-term", DisplayName = "Long-term memory", Description = "Durable direction and boundaries." },
                new() { SourceFamilyKey = "reports", DisplayName = "Reports", Description = "Redacted evidence and review reports." }
            ],
            GlossaryTerms =
            [
                new() { TermKey = "receipt", DisplayTerm = "Receipt", Category = "evidence", PlainLanguageExplanation = "A redacted record of what a step did.", ReadNextPath = "reports/receipts" },
                new() { TermKey = "dry-run", DisplayTerm = "Dry run", Category = "safety", PlainLanguageExplanation = "A rehearsal that changes nothing.", ReadNextPath = "reports/rehearsals" },
                new() { TermKey = "foreground-guard", DisplayTerm = "Foreground guard", Category = "safety", PlainLanguageExplanation = "A check that the expected window is in front before acting.", ReadNextPath = "reports/guards" }
            ],
            LearningSteps =
            [
                new() { StepKey = "boundaries", Title = "Learn the boundaries", PlainLanguageGoal = "Know what GaldeVo will never do.", ReadNext = ["long-term/boundaries"], ExpectedOutcome = "You can name the refused actions." },
                new() { StepKey = "evidence", Title = "Read evidence", PlainLanguageGoal = "Read a receipt and a timeline.", ReadNext = ["reports/receipts", "reports/timelines"], ExpectedOutcome = "You can tell what ran and what did not." }
            ],
            RedactionRules =
            [
                new() { RuleKey = "secrets", RefusedContent = "Tokens, approval codes, passwords, private keys, and connection strings", HandlingInstruction = "Refuse or redact before display/export." },
                new() { RuleKey = "private-paths", RefusedContent = "Private absolute filesystem paths", HandlingInstruction = "Show package-relative citations only." }
            ],
            BoundaryItems =
            [
                new() { BoundaryKey = "arbitrary-filesystem-read", Status = "disabled", Explanation = "Only approved memory and evidence roots are read." },
                new() { BoundaryKey = "desktop-command-dispatch", Status = "disabled", Explanation = "The learning path is review-only." }
            ],
            RunnerEndpoints =
            [
                new() { Method = "GET", Route = "/api/learning-path/status", Purpose = "Show the learning path.", RequiresSessionToken = true, DispatchesDesktopCommands = false },
                new() { Method = "GET", Route = "/api/learning-path/glossary", Purpose = "List glossary terms.", RequiresSessionToken = true, DispatchesDesktopCommands = false }
            ],
            NonClaims =
            [
                "A learning path is not runtime safety certification.",
                "A learning path does not authorize desktop command execution.",
                "A learning path is not model training, AGI, consciousness, sentience, or biological equivalence."
            ]
        };
    }
}
