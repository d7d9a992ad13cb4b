/*
 * Builds a fixed description of the agent-brief composer. It covers which sections a brief has,
 * which memory sources it draws on, what content is refused, which runner routes exist, which
 * boundaries are off and what a brief does not claim. Everything is literal data except the
 * timestamp the caller hands in, so the class keeps no state, needs no setup and can be called any
 * number of times in any order. It only describes these rules; nothing here composes, redacts,
 * validates or serves a brief.
 */
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Has no fields or constructor dependencies, so any instance behaves like any other. The single
/// guide-building method below is the whole implementation of IHumanAgentBriefService.
/// </summary>
public sealed class HumanAgentBriefService : IHumanAgentBriefService
{
    /// <summary>
    /// The timestamp is copied into the release summary unchanged and is never read, compared or
    /// checked, so whatever offset or default value the caller passes shows up in the guide as is.
    /// Two calls with the same timestamp give two separate objects with the same content, and two
    /// calls with different timestamps differ only in that one field.
    /// </summary>
    public HumanAgentBriefGuide GetGuide(DateTimeOffset generatedUtc)
    {
        // Each call allocates a new guide and new lists through collection expressions and
        // target-typed new(), so a caller that edits a returned list cannot change what later
        // calls return. The lists hold 7 sections, 5 source families, 4 redaction rules, 5 routes,
        // 4 boundary items and 4 non-claims. The kebab-case key fields (SectionKey, RuleKey,
        // BoundaryKey and so on) sit apart from the display text. The four redaction rule keys
        // match by name those in the response inbox guide, but the handling wording for private
        // paths and raw material differs.
        return new HumanAgentBriefGuide
        {
            ReleaseSummary = new HumanAgentBriefReleaseSummary { GeneratedUtc = generatedUtc },
            PlainLanguagePurpose = "Compose a redacted brief that a human can paste into an AI chatbox. The brief includes current release context, selected glossary terms, read-next items, evidence summary, safe task state, unresolved questions, non-claims, and human follow-up steps without dispatching commands.",
            BriefSections =
            [
                new() { SectionKey = "purpose", DisplayTitle = "Purpose", PlainLanguageExplanation = "Say what the next AI agent should review or plan." },
                new() { SectionKey = "release-line", DisplayTitle = "Current release line", PlainLanguageExplanation = "State the current desktop, website, and runner baseline." },
                new() { SectionKey = "glossary", DisplayTitle = "Selected glossary terms", PlainLanguageExplanation = "Include only terms needed for the next task." },
                new() { SectionKey = "read-next", DisplayTitle = "Read-next queue", PlainLanguageExplanation = "Use package-relative paths only." },
                new() { SectionKey = "evidence", DisplayTitle = "Evidence summary", PlainLanguageExplanation = "Summarize redacted evidence, not raw logs or screenshots." },
                new() { SectionKey = "safe-task", DisplayTitle = "Safe task status", PlainLanguageExplanation = "Describe manual checklist state without executing tasks." },
                new() { SectionKey = "questions", DisplayTitle = "Unresolved questions", PlainLanguageExplanation = "List what still needs human follow-up." }
            ],
            SourceFamilies =
            [
                new() { SourceFamilyKey = "short-term", DisplayName = "Short-term memory", Description = "Current phase focus." },
                new() { SourceFamilyKey = "long-term", DisplayName = "Long-term memory", Description = "Durable direction and boundaries." },
                new() { SourceFamilyKey = "reports", DisplayName = "Reports", Description = "Redacted evidence and review reports." },
                new() { SourceFamilyKey = "exports", DisplayName = "Exports", Description = "Machine-readable .uai/export JSON." },
                new() { SourceFamilyKey = "file-handoff", DisplayName = "File handoff", Description = "Disposition and archive records." }
            ],
            RedactionRules =
            [
                new() { RuleKey = "secrets", RefusedContent = "Tokens, approval codes, passwords, private keys, connection strings, and credentials", HandlingInstruction = "Refuse or redact before display/export." },
                new() { RuleKey = "private-paths", RefusedContent = "Private absolute filesystem paths", HandlingInstruction = "Show package-relative citations only." },
                new() { RuleKey = "raw-material", RefusedContent = "Raw screenshots, raw endpoint logs, and telemetry", HandlingInstruction = "Do not read or export raw material." },
                new() { RuleKey = "commands", RefusedContent = "Arbitrary shell text, bypass language, bind 0.0.0.0, and public-network binding", HandlingInstruction = "Refuse as outside brief scope." }
            ],
            RunnerEndpoints =
            [
                new() { Method = "GET", Route = "/api/agent-brief/status", Purpose = "Show composer status and available sections." },
                new() { Method = "POST", Route = "/api/agent-brief/compose", Purpose = "Compose a redacted agent brief." },
                new() { Method = "POST", Route = "/api/agent-brief/validate", Purpose = "Validate a candidate brief." },
                new() { Method = "POST", Route = "/api/agent-brief/export-markdown", Purpose = "Export a redacted Markdown brief." },
                new() { Method = "POST", Route = "/api/agent-brief/verify-brief-boundary", Purpose = "Verify no secret, path, telemetry, or command boundary is broken." }
            ],
            BoundaryItems =
            [
                new() { BoundaryKey = "desktop-command-dispatch", Status = "disabled", Explanation = "Brief composition is advisory and review-only." },
                new() { BoundaryKey = "arbitrary-filesystem-read", Status = "disabled", Explanation = "Only approved app-local/package-relative memory and evidence roots may be cited." },
                new() { BoundaryKey = "secret-export", Status = "refused", Explanation = "Tokens, approval codes, credentials, private keys, and connection strings are refused." },
                new() { BoundaryKey = "public-site-execution", Status = "disabled", Explanation = "The public site explains and validates only; it cannot dispatch local actions." }
            ],
            NonClaims =
            [
                "An agent brief is not runtime safety certification.",
                "An agent brief is not Microsoft approval or credential validation.",
                "An agent brief does not authorize desktop command execution.",
                "An agent brief is not model training, AGI, consciousness, sentience, or biological equivalence."
            ]
        };
    }
}
