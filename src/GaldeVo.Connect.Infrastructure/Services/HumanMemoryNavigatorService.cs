using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Supplies the fixed guide for review-only memory search over approved .uai, report, doc and
/// file-handoff paths. The guide reads no file and dispatches nothing.
/// </summary>
public sealed class HumanMemoryNavigatorService : IHumanMemoryNavigatorService
{
    /// <summary>
    /// The timestamp is the only input and is stored unchanged on the release summary.
    /// </summary>
    public HumanMemoryNavigatorGuide GetGuide(DateTimeOffset generatedUtc)
    {
        // Each call builds a new guide, so callers get their own lists and nothing is shared
        // between calls. Every source family is marked AppLocalOrPackageSafe, and every runner
        // endpoint requires a session token with DispatchesDesktopCommands false. These flags
        // restate the "arbitrary-filesystem-read" and "desktop-command-dispatch" boundaries marked
        // disabled in the same guide, so a family or endpoint added with the opposite flag would
        // contradict them. Workflow steps are listed in the order a user meets them: search yields
        // paths, review yields an excerpt of one match, and export yields the citation list.
        return new HumanMemoryNavigatorGuide
        {
            ReleaseSummary = new HumanMemoryNavigatorReleaseSummary { GeneratedUtc = generatedUtc },
            PlainLanguagePurpose = "Search approved memory and evidence in plain English and cite package-relative paths, without reading arbitrary files or executing commands.",
            SourceFamilies =
            [
                new() { SourceFamilyKey = "short-term", DisplayName = "Short-term memory", Description = "Current phase focus.", AppLocalOrPackageSafe = true },
                new() { SourceFamilyKey = "long-term", DisplayName = "Long-term memory", Description = "Durable direction and boundaries.", AppLocalOrPackageSafe = true },
                new() { SourceFamilyKey = "reports", DisplayName = "Reports", Description = "Redacted evidence and review reports.", AppLocalOrPackageSafe = true },
                new() { SourceFamilyKey = "file-handoff", DisplayName = "File handoff", Description = "Disposition and archive records.", AppLocalOrPackageSafe = true }
            ],
            WorkflowSteps =
            [
                new() { StepKey = "search", Title = "Search", Instruction = "Enter plain words; only approved roots are searched.", EvidenceProduced = "A list of matching package-relative paths." },
                new() { StepKey = "review", Title = "Review", Instruction = "Open a match to read its redacted excerpt.", EvidenceProduced = "A cited excerpt." },
                new() { StepKey = "export", Title = "Export", Instruction = "Export the cited results for a brief.", EvidenceProduced = "A redacted Markdown citation list." }
            ],
            RedactionRules =
            [
                new() { RuleKey = "secrets", RefusedContent = "Tokens, approval codes, passwords, private keys, and connection strings", HandlingInstruction = "Refuse or redact before display/export." },
                new() { RuleKey = "private-paths", RefusedContent = "Private absolute filesystem paths", HandlingInstruction = "Show package-relative citations only." },
                new() { RuleKey = "raw-material", RefusedContent = "Raw screenshots, raw endpoint logs, and telemetry", HandlingInstruction = "Do not read or export raw material." }
            ],
            BoundaryItems =
            [
                new() { BoundaryKey = "arbitrary-filesystem-read", Status = "disabled", Explanation = "Only approved app-local and package-relative roots are searched." },
                new() { BoundaryKey = "desktop-command-dispatch", Status = "disabled", Explanation = "Memory search is review-only." },
                new() { BoundaryKey = "secret-export", Status = "refused", Explanation = "Secrets are refused before display or export." }
            ],
            RunnerEndpoints =
            [
                new() { Method = "GET", Route = "/api/memory-navigator/status", Purpose = "Show navigator status and approved roots.", RequiresSessionToken = true, DispatchesDesktopCommands = false },
                new() { Method = "POST", Route = "/api/memory-navigator/search", Purpose = "Search approved memory and evidence.", RequiresSessionToken = true, DispatchesDesktopCommands = false },
                new() { Method = "POST", Route = "/api/memory-navigator/export-markdown", Purpose = "Export redacted citations.", RequiresSessionToken = true, DispatchesDesktopCommands = false }
            ],
            NonClaims =
            [
                "Memory search is not runtime safety certification.",
                "Memory search does not authorize desktop command execution.",
                "Memory search is not model training, AGI, consciousness, sentience, or biological equivalence."
            ]
        };
    }
}
