using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// What the local model provider may do; every authority defaults to closed.
/// </summary>
public sealed record LocalModelProviderBoundary
{
    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    [Display(Name = "Hosted Inference Allowed")]
    public bool HostedInferenceAllowed { get; init; }

    [Display(Name = "Local API Enabled By Default")]
    public bool LocalApiEnabledByDefault { get; init; }

    [Display(Name = "Prompt Text Audit Allowed")]
    public bool PromptTextAuditAllowed { get; init; }

    [Display(Name = "Telemetry Enabled By Default")]
    public bool TelemetryEnabledByDefault { get; init; }
}
