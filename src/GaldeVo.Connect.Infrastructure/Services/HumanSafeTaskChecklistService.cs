using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Supplies the fixed manual checklist for tracking repair tasks, owner notes and redacted
/// completion receipts. Every task is advisory and none dispatches a desktop command.
/// </summary>
public sealed class HumanSafeTaskChecklistService : IHumanSafeTaskChecklistService
{
    /// <summary>
    /// The timestamp is the only input and is stored unchanged on the release summary.
    /// </summary>
    public HumanSafeTaskChecklistGuide GetGuide(DateTimeOffset generatedUtc)
    {
        // Built fresh per call. Each task's Status should be one of the StatusKey values below
        // ("open", "in-review", "done", "blocked"), and all three tasks start "open". Each task
        // carries its own copy of the owner-notes policy text, so changing the policy means
        // editing every task. The receipt task is labeled "blue" and is due before the next
        // review. The guard and stop tasks are labeled "yellow" and are due before any local
        // approval. The "commands" rule refuses shell text and bypass instructions as outside
        // checklist scope. Every task and endpoint sets DispatchesDesktopCommands false, and every
        // endpoint requires a session token.
        return new HumanSafeTaskChecklistGuide
        {
            ReleaseSummary = new HumanSafeTaskChecklistReleaseSummary { GeneratedUtc = generatedUtc },
            PlainLanguagePurpose = "Track repair tasks from evidence reviews and fix-it plans by hand, with owner notes, due-next guidance, and redacted completion receipts.",
            ChecklistTasks =
            [
                new() { TaskKey = "capture-receipt", Title = "Capture a fresh redacted receipt", Reason = "A review artifact is missing.", DueNextGuidance = "Before the next review.", Status = "open", RiskLabel = "blue", OwnerNotesPolicy = "Plain notes only; no secrets or private paths.", AdvisoryOnly = true, DispatchesDesktopCommands = false },
                new() { TaskKey = "verify-guard", Title = "Verify the foreground guard", Reason = "Guard evidence is missing or failed.", DueNextGuidance = "Before any local approval.", Status = "open", RiskLabel = "yellow", OwnerNotesPolicy = "Plain notes only; no secrets or private paths.", AdvisoryOnly = true, DispatchesDesktopCommands = false },
                new() { TaskKey = "confirm-stop", Title = "Confirm the emergency stop", Reason = "Stop evidence is missing.", DueNextGuidance = "Before any local approval.", Status = "open", RiskLabel = "yellow", OwnerNotesPolicy = "Plain notes only; no secrets or private paths.", AdvisoryOnly = true, DispatchesDesktopCommands = false }
            ],
            StatusLabels =
            [
                new() { StatusKey = "open", DisplayName = "Open", Meaning = "Not started." },
                new() { StatusKey = "in-review", DisplayName = "In review", Meaning = "Work done; the receipt awaits review." },
                new() { StatusKey = "done", DisplayName = "Done", Meaning = "A redacted completion receipt was reviewed." },
                new() { StatusKey = "blocked", DisplayName = "Blocked", Meaning = "Waiting on missing evidence." }
            ],
            RedactionRules =
            [
                new() { RuleKey = "secrets", RefusedContent = "Tokens, approval codes, passwords, private keys, and connection strings", HandlingInstruction = "Refuse or redact before saving a note." },
                new() { RuleKey = "private-paths", RefusedContent = "Private absolute filesystem paths", HandlingInstruction = "Use package-relative paths only." },
                new() { RuleKey = "commands", RefusedContent = "Shell text and bypass instructions", HandlingInstruction = "Refuse as outside checklist scope." }
            ],
            RunnerEndpoints =
            [
                new() { Method = "GET", Route = "/api/safe-tasks/status", Purpose = "Show checklist status.", RequiresSessionToken = true, DispatchesDesktopCommands = false },
                new() { Method = "POST", Route = "/api/safe-tasks/update", Purpose = "Record a manual status change and owner note.", RequiresSessionToken = true, DispatchesDesktopCommands = false },
                new() { Method = "POST", Route = "/api/safe-tasks/export-markdown", Purpose = "Export a redacted checklist.", RequiresSessionToken = true, DispatchesDesktopCommands = false }
            ],
            NonClaims =
            [
                "A safe task checklist is not runtime safety certification.",
                "A checklist does not authorize desktop command execution.",
                "A checklist is not model training, AGI, consciousness, sentience, or biological equivalence."
            ]
        };
    }
}
