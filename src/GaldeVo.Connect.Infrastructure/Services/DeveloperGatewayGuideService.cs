using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Supplies the fixed developer gateway guide: what the gateway offers, the order to use it in, and
/// the rules it keeps. The guide explains product use paths and dispatches nothing.
/// </summary>
public sealed class DeveloperGatewayGuideService : IDeveloperGatewayGuideService
{
    /// <summary>
    /// The timestamp is the only input and is stored unchanged on the release summary; the
    /// headline keeps its default.
    /// </summary>
    public DeveloperGatewayGuide GetGuide(DateTimeOffset generatedUtc)
    {
        return new DeveloperGatewayGuide
        {
            ReleaseSummary = new DeveloperGatewayGuideReleaseSummary { GeneratedUtc = generatedUtc },
            PlainLanguagePurpose = "Show developers how to describe a local endpoint, validate its manifest, and hand requests to the desktop app, which keeps every local action behind approval.",
            Capabilities =
            [
                new() { CapabilityName = "Manifest validation", HumanBenefit = "Catch a broken endpoint manifest before sharing it.", Boundary = "Validation reads the manifest only." },
                new() { CapabilityName = "Request preview", HumanBenefit = "See what an agent request would do.", Boundary = "Previews run nothing." },
                new() { CapabilityName = "Local handoff", HumanBenefit = "Pass a request to the desktop app on this PC.", Boundary = "The desktop app asks for approval before acting." }
            ],
            UsePath =
            [
                new() { StepLabel = "1. Describe", Description = "Write the endpoint manifest.", LocalArtifact = "endpoint manifest JSON" },
                new() { StepLabel = "2. Validate", Description = "Check the manifest in the browser validator.", LocalArtifact = "validation report" },
                new() { StepLabel = "3. Hand off", Description = "Open the request in GaldeVo Connect and review it.", LocalArtifact = "redacted receipt" }
            ],
            BoundaryRules =
            [
                "The public gateway never dispatches local desktop commands.",
                "Secrets, tokens and private paths never leave this PC.",
                "Local endpoints listen on loopback only."
            ]
        };
    }
}
