/*
 * Holds the hub run boundary as flags with Display names plus a statement text. Metadata browsing
 * is allowed and download and activation approvals are required by default, while every other flag
 * defaults to false.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

public sealed record LocalModelHubRunWorkflowBoundary
{
    [Display(Name = "Hub Metadata Browse Allowed")]
    public bool HubMetadataBrowseAllowed { get; init; } = true;

    [Display(Name = "Download Approval Required")]
    public bool DownloadApprovalRequired { get; init; } = true;

    [Display(Name = "Activation Approval Required")]
    public bool ActivationApprovalRequired { get; init; } = true;

    /// <summary>
    /// Unlike download and activation, runtime and worker approvals default to not required.
    /// </summary>
    [Display(Name = "Runtime Approval Required")]
    public bool RuntimeApprovalRequired { get; init; }

    [Display(Name = "Worker Approval Required")]
    public bool WorkerApprovalRequired { get; init; }

    /// <summary>
    /// Hosted inference, provider APIs, prompt upload and telemetry all default to disallowed.
    /// </summary>
    [Display(Name = "Hosted Inference Allowed")]
    public bool HostedInferenceAllowed { get; init; }

    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    [Display(Name = "Prompt Upload Allowed")]
    public bool PromptUploadAllowed { get; init; }

    [Display(Name = "Telemetry Allowed")]
    public bool TelemetryAllowed { get; init; }

    /// <summary>
    /// This is a fixed default string and is not computed from the flags, so changing a flag leaves
    /// its wording unchanged.
    /// </summary>
    [Display(Name = "Required For Statement")]
    public string RequiredForStatement { get; init; } =
        "Required For Hugging Face Browse Download Run: public metadata browse, SHA-256 verified artifact download, app-local intake, local activation, and local worker execution only; hosted inference, provider APIs, prompt upload, credentials, telemetry, and website execution remain outside this boundary.";
}
