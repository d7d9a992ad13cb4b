using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Supplies the fixed site clarity guide: how a newcomer explores GaldeVo, what the website and
/// the desktop app can each do, and the review findings that were repaired. Review-only.
/// </summary>
public sealed class HumanSiteClarityGuideService : IHumanSiteClarityGuideService
{
    /// <summary>
    /// The timestamp is the only input and is stored unchanged on the release summary; the
    /// headline and safe handoff route keep their defaults.
    /// </summary>
    public HumanSiteClarityGuide GetGuide(DateTimeOffset generatedUtc)
    {
        // Built fresh per call. Exploration steps run 1 to 3 in list order. Each RepairedRoutes
        // path is site-relative and ends with a slash. Each CapabilityBoundaries row sets what the
        // website can do beside what the desktop app can do in the same area. BoundaryRules
        // restate the two website limits as sentences, so a change to a row's WebsiteCan text
        // should be matched there, and the reverse.
        return new HumanSiteClarityGuide
        {
            ReleaseSummary = new HumanSiteClarityReleaseSummary { GeneratedUtc = generatedUtc },
            PlainLanguagePurpose = "Understand what GaldeVo is, what the website can and cannot do, and how to try a safe first request before an AI agent uses it.",
            SafeHandoffCopy = "Try the safe demo request: it opens a preview in GaldeVo Connect and runs nothing until you approve.",
            ExplorationSteps =
            [
                new() { Step = 1, Title = "Read the overview", PlainAction = "Learn what GaldeVo does in one page." },
                new() { Step = 2, Title = "Check the boundary", PlainAction = "See what the website can and cannot do." },
                new() { Step = 3, Title = "Try the safe demo", PlainAction = "Open the demo request in the desktop app as a preview." }
            ],
            CapabilityBoundaries =
            [
                new() { Area = "Local actions", WebsiteCan = "Explain and validate requests.", DesktopAppCan = "Run one approved action on this PC." },
                new() { Area = "Private data", WebsiteCan = "Nothing; it never receives private data.", DesktopAppCan = "Keep data local and export only redacted evidence." }
            ],
            RepairedRoutes =
            [
                new() { RoutePath = "/connect/", Purpose = "Overview of GaldeVo Connect.", FindingAddressed = "Newcomers could not tell what the app is for." },
                new() { RoutePath = "/connect/demo-agent-request/", Purpose = "Safe first request.", FindingAddressed = "There was no safe way to try a request." }
            ],
            GlossaryTerms =
            [
                new() { Term = "Preview", PlainDefinition = "A look at what would happen, with nothing run.", TechnicalDefinition = "A request evaluated without dispatch." },
                new() { Term = "Approval", PlainDefinition = "Your yes for one action.", TechnicalDefinition = "A single-use grant for one reviewed local action." }
            ],
            ReviewRepairs =
            [
                new() { Finding = "Boundary copy was hard to find.", Repair = "The boundary is linked from every page.", AdvisoryOnly = true },
                new() { Finding = "The demo looked like it ran commands.", Repair = "The demo is labeled preview-only.", AdvisoryOnly = true }
            ],
            BoundaryRules =
            [
                "The website never dispatches local desktop commands.",
                "The website never receives secrets or private data."
            ]
        };
    }
}
