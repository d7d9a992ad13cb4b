using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Supplies the fixed guide to the browser validator workbench and its example library. Validation
/// runs in the browser only; the guide dispatches nothing.
/// </summary>
public sealed class BrowserValidatorWorkbenchGuideService : IBrowserValidatorWorkbenchGuideService
{
    /// <summary>
    /// The timestamp is the only input and is stored unchanged on the release summary; the
    /// headline keeps its default.
    /// </summary>
    public BrowserValidatorWorkbenchGuide GetGuide(DateTimeOffset generatedUtc)
    {
        return new BrowserValidatorWorkbenchGuide
        {
            ReleaseSummary = new BrowserValidatorWorkbenchReleaseSummary { GeneratedUtc = generatedUtc },
            PlainLanguagePurpose = "Paste a GaldeVo manifest or receipt into the browser workbench and see what is valid, what is missing, and what is refused, without uploading it.",
            Features =
            [
                new() { FeatureName = "Manifest check", HumanBenefit = "Find schema errors in an endpoint manifest.", LocalBoundary = "Runs in the browser; nothing is uploaded." },
                new() { FeatureName = "Redaction check", HumanBenefit = "Spot secrets and private paths before sharing.", LocalBoundary = "Flags content; never sends it." }
            ],
            ExampleGroups =
            [
                new() { GroupName = "Valid manifests", ExampleCount = 3, Description = "Manifests that pass every check." },
                new() { GroupName = "Refused manifests", ExampleCount = 3, Description = "Manifests refused for public binding, shell text, or secrets." }
            ],
            BoundaryRules =
            [
                "Validation runs in the browser only.",
                "The workbench never dispatches local desktop commands.",
                "Pasted content is not uploaded or stored."
            ]
        };
    }
}
