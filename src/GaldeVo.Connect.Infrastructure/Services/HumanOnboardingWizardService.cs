using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Supplies the fixed first-run wizard: safe use cases, a first-run checklist, risk labels, the UI
/// states a new owner meets, and a prompt to hand an AI agent. Nothing here reads settings or runs
/// an action.
/// </summary>
public sealed class HumanOnboardingWizardService : IHumanOnboardingWizardService
{
    /// <summary>
    /// The timestamp is the only input and is stored unchanged on the release summary.
    /// </summary>
    public HumanOnboardingWizard GetWizard(DateTimeOffset generatedUtc)
    {
        // A new wizard is built on every call. The lists refer to each other by plain string. Each
        // UiStates RequiredFor names a UseCaseKey ("safe-preview", "local-action", "local-model"),
        // and each use case's RiskLabel names a Label in RiskLabels. Renaming a key on one side
        // without the other leaves an entry pointing at nothing. Checklist steps are numbered 1 to
        // 3 in list order and all start "open". "red" carries RequiresApproval true although it is
        // described as never run, so the approval flag alone does not mean an action may proceed.
        // Route names such as FirstRunDemo or ApprovalQueue are plain strings, and nothing here
        // checks them against real pages.
        return new HumanOnboardingWizard
        {
            ReleaseSummary = new HumanOnboardingReleaseSummary { GeneratedUtc = generatedUtc },
            PlainLanguagePromise = "GaldeVo lets you try local AI help safely: preview first, keep data on this PC, and approve every local desktop action yourself.",
            UseCases =
            [
                new() { UseCaseKey = "safe-preview", Title = "Try a safe preview", HumanQuestion = "Can I see what an AI request would do before anything runs?", PlainAnswer = "Yes. A preview shows the request and its risk label and runs nothing.", RequiredForRoute = "FirstRunDemo", RiskLabel = "green" },
                new() { UseCaseKey = "local-model", Title = "Chat with a local model", HumanQuestion = "Can I chat without sending prompts to a server?", PlainAnswer = "Yes. Pick a verified local model in Models, then chat in Chat.", RequiredForRoute = "Models", RiskLabel = "green" },
                new() { UseCaseKey = "local-action", Title = "Approve a local action", HumanQuestion = "What happens when an agent asks to act on my desktop?", PlainAnswer = "The request waits in Approvals until you allow it once or deny it.", RequiredForRoute = "ApprovalQueue", RiskLabel = "yellow" }
            ],
            FirstRunChecklist =
            [
                new() { Step = 1, Title = "Read the boundary", HumanCheck = "Confirm the public website cannot control this PC.", Route = "HumanExperienceGuide", Status = "open" },
                new() { Step = 2, Title = "Choose a local model", HumanCheck = "Confirm the model is verified and stays local.", Route = "Models", Status = "open" },
                new() { Step = 3, Title = "Review permissions", HumanCheck = "Confirm risky capabilities are still off.", Route = "Permissions", Status = "open" }
            ],
            RiskLabels =
            [
                new() { Label = "green", Name = "Read-only", Meaning = "Shows information and changes nothing.", RequiresApproval = false },
                new() { Label = "yellow", Name = "Local change", Meaning = "Would change something on this PC.", RequiresApproval = true },
                new() { Label = "red", Name = "Refused", Meaning = "Outside the GaldeVo boundary and never run.", RequiresApproval = true }
            ],
            UiStates =
            [
                new() { StateKey = "preview-ready", Title = "Preview ready", StateKind = "success", HumanMeaning = "The request was previewed and nothing ran.", TriggerSurface = "FirstRunDemo", RequiredFor = "safe-preview" },
                new() { StateKey = "approval-waiting", Title = "Waiting for approval", StateKind = "attention", HumanMeaning = "A local action waits for Allow once or Deny.", TriggerSurface = "ApprovalQueue", RequiredFor = "local-action" },
                new() { StateKey = "endpoint-binding-failed", Title = "Endpoint not available", StateKind = "error", HumanMeaning = "The local endpoint did not start; nothing was sent.", TriggerSurface = "HumanOnboardingWizard", RequiredFor = "local-model" }
            ],
            AgentPrompt = new HumanOnboardingAgentPrompt
            {
                Title = "Prompt for an AI agent",
                PromptText = "You may read GaldeVo's public docs and boundary routes. Ask for previews only; every local desktop action needs my approval in the app.",
                RequiredAcknowledgements =
                [
                    "The public website cannot dispatch local actions.",
                    "Secrets, tokens and private paths are never shared."
                ]
            },
            NonClaims =
            [
                "Onboarding is not runtime safety certification.",
                "Onboarding does not authorize desktop command execution.",
                "Onboarding is not model training, AGI, consciousness, sentience, or biological equivalence."
            ]
        };
    }
}
