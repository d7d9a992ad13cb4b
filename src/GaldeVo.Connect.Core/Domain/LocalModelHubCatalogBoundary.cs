/*
 * Holds the default settings for browsing a model hub catalog as an immutable record. It sets the
 * hub base address, the search API path, and the filter and file extension for GGUF artifacts. It
 * turns on owner approval and the SHA-256 and byte count requirements, and leaves hosted
 * inference, provider, Spaces, prompt upload and telemetry options off.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelHubCatalogBoundary
{
    [Display(Name = "Hub Base URI")]
    public string HubBaseUri { get; init; } = "https://huggingface.co";

    [Display(Name = "Model Search API Path")]
    public string ModelSearchApiPath { get; init; } = "/api/models";

    [Display(Name = "Hub Model Filter")]
    public string HubModelFilter { get; init; } = "gguf";

    /// <summary>
    /// Carries the leading dot, unlike HubModelFilter.
    /// </summary>
    [Display(Name = "Accepted File Extension")]
    public string AcceptedFileExtension { get; init; } = ".gguf";

    [Display(Name = "Owner Approval Required")]
    public bool OwnerApprovalRequired { get; init; } = true;

    [Display(Name = "Hosted Inference Allowed")]
    public bool HostedInferenceAllowed { get; init; }

    [Display(Name = "Inference Provider API Allowed")]
    public bool InferenceProviderApiAllowed { get; init; }

    [Display(Name = "Spaces API Allowed")]
    public bool SpacesApiAllowed { get; init; }

    [Display(Name = "Prompt Upload Allowed")]
    public bool PromptUploadAllowed { get; init; }

    [Display(Name = "Telemetry Allowed")]
    public bool TelemetryAllowed { get; init; }

    [Display(Name = "SHA 256 Required")]
    public bool Sha256Required { get; init; } = true;

    [Display(Name = "Byte Count Required")]
    public bool ByteCountRequired { get; init; } = true;

    [Display(Name = "Required For Statement")]
    public string RequiredForStatement { get; init; } =
        "Required For Hugging Face Hub Local Model Catalog Browse: metadata discovery and verified artifact download only; prompts, hosted inference, provider APIs, Spaces APIs, credentials, telemetry, activation, and runtime execution remain outside this boundary.";
}
