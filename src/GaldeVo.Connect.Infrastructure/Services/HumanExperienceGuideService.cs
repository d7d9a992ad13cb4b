/*
 * Builds a fixed, plain-English onboarding guide: the jobs a newcomer may want done, a numbered
 * five-step journey, the trust zones that separate the public site from the desktop app, and two
 * lists. One list says what the public site does not do, the other what a local runner must obey.
 * GetGuide copies generatedUtc into the release summary and returns literals for everything else,
 * so repeated calls differ only in that timestamp. Several routes and one time estimate appear in
 * more than one section and must be changed together.
 */
namespace GaldeVo.Connect.Infrastructure.Services;

using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

/// <summary>
/// Has no fields or dependencies; each GetGuide call builds a new guide, so results from separate
/// calls share no arrays.
/// </summary>
public sealed class HumanExperienceGuideService : IHumanExperienceGuideService
{
    public HumanExperienceGuide GetGuide(DateTimeOffset generatedUtc)
    {
        return new HumanExperienceGuide
        {
            ReleaseSummary = new HumanExperienceReleaseSummary { GeneratedUtc = generatedUtc },
            PlainLanguagePromise = "GaldeVo helps you describe, validate, and operate local AI/desktop workflows without giving the public website access to your computer or private data.",
            HumanJobs = new[]
            {
                new HumanExperienceJob
                {
                    // Three jobs. The Route values of the first two jobs are also the Route values
                    // of journey steps 1 and 2, so renaming a page means updating both places. The
                    // second job's call to action promises a 10-minute path, and that figure is
                    // the sum of the journey's estimated times.
                    Job = "Understand what this is",
                    PlainAnswer = "A local-first toolkit and desktop companion for declaring and validating local services and desktop actions.",
                    Route = "/what-is-galdevo/",
                    CallToAction = "Read the plain-English explanation"
                },
                new HumanExperienceJob
                {
                    Job = "Use something today",
                    PlainAnswer = "Load a .solvelia profile, validate the plan locally, and keep command execution behind owner approval.",
                    Route = "/use-it-now/",
                    CallToAction = "Follow the 10-minute path"
                },
                new HumanExperienceJob
                {
                    Job = "Let AI read safely",
                    PlainAnswer = "Give the AI public docs and boundary routes, not direct control of your desktop.",
                    Route = "/ai-agent-access-explained/",
                    CallToAction = "Show the AI-safe route map"
                }
            },
            JourneySteps = new[]
            {
                new HumanExperienceJourneyStep
                {
                    // Step is set explicitly rather than taken from array position, so inserting
                    // or reordering entries means renumbering by hand. EstimatedTime is free text:
                    // 60 seconds plus 2, 3, 2 and 2 minutes gives 1 + 2 + 3 + 2 + 2 = 10 minutes,
                    // the 10-minute path named above, so changing one estimate makes that label
                    // inaccurate. Steps 3 and 4 use "Local app" as Route instead of a path
                    // starting with a slash, so anything rendering Route as a link has to allow
                    // for non-path values.
                    Step = 1,
                    Title = "Read the one-screen explanation",
                    EstimatedTime = "60 seconds",
                    Outcome = "Know that the public website is a map, not a remote controller.",
                    Route = "/what-is-galdevo/"
                },
                new HumanExperienceJourneyStep
                {
                    Step = 2,
                    Title = "Choose the local path",
                    EstimatedTime = "2 minutes",
                    Outcome = "Pick desktop app, .solvelia profile, docs-backed wiki memory, or offline toolkit.",
                    Route = "/use-it-now/"
                },
                new HumanExperienceJourneyStep
                {
                    Step = 3,
                    Title = "Load the local profile",
                    EstimatedTime = "3 minutes",
                    Outcome = "Open the desktop app, load a .solvelia profile, and select its wiki memory root.",
                    Route = "Local app"
                },
                new HumanExperienceJourneyStep
                {
                    Step = 4,
                    Title = "Approve intentionally",
                    EstimatedTime = "2 minutes",
                    Outcome = "Review objective, actions, foreground guard, and local receipt behavior before execution.",
                    Route = "Local app"
                },
                new HumanExperienceJourneyStep
                {
                    Step = 5,
                    Title = "Export redacted evidence",
                    EstimatedTime = "2 minutes",
                    Outcome = "Keep raw traces private and export only redacted proof when needed.",
                    Route = "/bridge-validator/"
                }
            },
            TrustZones = new[]
            {
                new HumanExperienceTrustZone
                {
                    // Four zones, each filling the same four fields, so a new zone should fill all
                    // of them too. Only the desktop app and command gate zones name a place where
                    // private data lives. The public website and AI-readable docs entries instead
                    // state that no private or runtime data belongs there.
                    Name = "Public website",
                    Purpose = "Explain, validate, and publish public-safe artifacts.",
                    WhatRuns = "Static pages and metadata routes.",
                    PrivateDataLocation = "No private data should enter the public site."
                },
                new HumanExperienceTrustZone
                {
                    Name = "Desktop app",
                    Purpose = "Guide local permissions, approvals, diagnostics, and exports.",
                    WhatRuns = "Windows app-local validation and review UI.",
                    PrivateDataLocation = "Your Windows user profile."
                },
                new HumanExperienceTrustZone
                {
                    Name = "Command gate",
                    Purpose = "Future local desktop action capability controlled by owner policy.",
                    WhatRuns = "C# desktop app validation, approval state, and app-local evidence.",
                    PrivateDataLocation = "App-local storage and selected docs-backed wiki memory."
                },
                new HumanExperienceTrustZone
                {
                    Name = "AI-readable docs",
                    Purpose = "Let AI understand boundaries before it drafts plans.",
                    WhatRuns = "Read-only JSON, TXT, and Markdown artifacts.",
                    PrivateDataLocation = "No runtime data by itself."
                }
            },
            PublicSiteNonCapabilities = new[]
            {
                "No desktop command dispatch from public routes.",
                "No localhost fetch or private-network scan.",
                "No telemetry, credential collection, upload intake, or raw log intake.",
                "No UAC bypass, prompt suppression, or Tamper Protection bypass."
            },
            LocalRunnerRules = new[]
            {
                "Remain disabled by default.",
                "Require a named .solvelia load session.",
                "Require local owner approval before mutating actions.",
                "Write receipts under app-local storage.",
                "Treat every receipt as evidence, not certification."
            }
        };
    }
}
