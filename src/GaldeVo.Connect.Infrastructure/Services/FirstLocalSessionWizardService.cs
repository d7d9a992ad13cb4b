using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Supplies the fixed walkthrough for a first local session: rehearsal first, loopback only, and
/// approval-gated. The wizard explains; it starts no runner and sends no request.
/// </summary>
public sealed class FirstLocalSessionWizardService : IFirstLocalSessionWizardService
{
    /// <summary>
    /// The timestamp is the only input and is stored unchanged on the release summary.
    /// </summary>
    public FirstLocalSessionWizard GetWizard(DateTimeOffset generatedUtc)
    {
        return new FirstLocalSessionWizard
        {
            ReleaseSummary = new FirstLocalSessionReleaseSummary { GeneratedUtc = generatedUtc },
            PlainLanguagePurpose = "Walk through a first local session: start the loopback runner, observe, rehearse with dry-run receipts, and approve one action only after the foreground guard matches.",
            RunnerStartInstructions =
            [
                "Start the local runner from the desktop app; it listens on 127.0.0.1 only.",
                "Keep the runner window visible so the emergency stop stays in reach."
            ],
            SessionTokenExplanation =
            [
                "The session token proves a request came from this session; it is shown once and never exported."
            ],
            ApprovalCodeExplanation =
            [
                "An approval code allows one reviewed action; it expires after use and is never shared."
            ],
            Prerequisites =
            [
                new() { Title = "Loopback runner", WhyItMatters = "Nothing outside this PC can reach the session.", HowToCheck = "The runner status shows 127.0.0.1.", RequiredBeforeAction = true },
                new() { Title = "Emergency stop visible", WhyItMatters = "You can halt the session at once.", HowToCheck = "The stop control is on screen.", RequiredBeforeAction = true },
                new() { Title = "Target window known", WhyItMatters = "The foreground guard needs the expected window title.", HowToCheck = "Write down the window title before approving.", RequiredBeforeAction = true }
            ],
            Steps =
            [
                new() { Step = 1, Title = "Observe", PlainExplanation = "Read the current desktop state.", OperatorVerifies = "The observation matches the screen.", MayRunLocally = "Read-only observation.", MustNotRun = "Any input or command.", RiskLabel = "green" },
                new() { Step = 2, Title = "Dry run", PlainExplanation = "Rehearse the action and keep the receipt.", OperatorVerifies = "The dry-run receipt describes the intended action.", MayRunLocally = "Receipt generation only.", MustNotRun = "The action itself.", RiskLabel = "green" },
                new() { Step = 3, Title = "Approve once", PlainExplanation = "Approve a single action with the approval code.", OperatorVerifies = "The foreground guard matches the expected window.", MayRunLocally = "The one approved action.", MustNotRun = "Anything beyond the approved action.", RiskLabel = "yellow" }
            ],
            RunnerEndpoints =
            [
                new() { Method = "GET", Route = "/api/session/status", Purpose = "Show the session and runner status.", RequiresSessionToken = false, MutatesDesktop = false },
                new() { Method = "POST", Route = "/api/session/dry-run", Purpose = "Create a dry-run receipt.", RequiresSessionToken = true, MutatesDesktop = false },
                new() { Method = "POST", Route = "/api/session/approve", Purpose = "Run one approved action.", RequiresSessionToken = true, MutatesDesktop = true }
            ],
            LedgerFields =
            [
                new() { FieldName = "receiptHash", Purpose = "Links each step to its receipt.", AllowedInLedger = true, RedactionNotes = "Hash only." },
                new() { FieldName = "windowTitle", Purpose = "Records the foreground guard check.", AllowedInLedger = true, RedactionNotes = "Redact private names." },
                new() { FieldName = "sessionToken", Purpose = "Authenticates requests.", AllowedInLedger = false, RedactionNotes = "Never written to the ledger." },
                new() { FieldName = "approvalCode", Purpose = "Approves one action.", AllowedInLedger = false, RedactionNotes = "Never written to the ledger." }
            ],
            EmergencyStopGuidance =
            [
                "Use the emergency stop before anything unexpected continues; the session ends and no further action runs."
            ],
            NonClaims =
            [
                "A first local session is not runtime safety certification.",
                "The wizard does not authorize desktop command execution.",
                "The wizard is not model training, AGI, consciousness, sentience, or biological equivalence."
            ]
        };
    }
}
