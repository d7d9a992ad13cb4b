/*
 * Holds the local model intake policy as one immutable settings record: where intake,
 * content-store, registry and ledger files sit, which capabilities are switched off, and which
 * file extensions, sidecars, markers and sidecar values are accepted or blocked. Each property is
 * init-only with a default, so callers change settings through object initializers or
 * with-expressions. Display attributes give each setting a human-readable name.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Record value equality compares the list properties by reference, so two boundaries built with
/// equal but separate list instances are not equal.
/// </summary>
public sealed record LocalModelIntakeBoundary
{
    /// <summary>
    /// The path defaults are relative, use backslash separators, and carry no drive or root, so a
    /// base directory has to be joined to them.
    /// </summary>
    [Display(Name = "Intake Relative Path")]
    public string IntakeRelativePath { get; init; } = "Models\\Intake";

    [Display(Name = "Content Store Relative Path")]
    public string ContentStoreRelativePath { get; init; } = "Models\\Store\\sha256";

    [Display(Name = "Registry Relative Path")]
    public string RegistryRelativePath { get; init; } = "Models\\Registry\\local-model-registry.json";

    [Display(Name = "Registry Database Relative Path")]
    public string RegistryDatabaseRelativePath { get; init; } = "Models\\Registry\\local-model-registry.db.json";

    [Display(Name = "Intake Ledger Relative Path")]
    public string IntakeLedgerRelativePath { get; init; } = "Models\\Registry\\local-model-intake-ledger.json";

    /// <summary>
    /// Capability flags without an initializer default to false, so a default boundary allows no
    /// cloud, paid, remote-provider, telemetry, unverified-activation or runtime use.
    /// </summary>
    [Display(Name = "Cloud API Services Allowed")]
    public bool CloudApiServicesAllowed { get; init; }

    [Display(Name = "Third Party Paid API Services Allowed")]
    public bool ThirdPartyPaidApiServicesAllowed { get; init; }

    [Display(Name = "Remote Provider API Allowed")]
    public bool RemoteProviderApiAllowed { get; init; }

    [Display(Name = "Telemetry Enabled By Default")]
    public bool TelemetryEnabledByDefault { get; init; }

    [Display(Name = "Unverified Artifact Activation Allowed")]
    public bool UnverifiedArtifactActivationAllowed { get; init; }

    [Display(Name = "Runtime Execution Enabled")]
    public bool RuntimeExecutionEnabled { get; init; }

    [Display(Name = "Supported Model Extensions")]
    public IReadOnlyList<string> SupportedModelExtensions { get; init; } =
    [
        ".gguf",
        ".onnx",
        ".safetensors"
    ];

    /// <summary>
    /// Same contents as RequiredProcessingSidecars by default, but kept as a separate list so
    /// either one can be changed through init without affecting the other.
    /// </summary>
    [Display(Name = "Required Safetensors Sidecars")]
    public IReadOnlyList<string> RequiredSafetensorsSidecars { get; init; } =
    [
        ".license.json",
        ".inventory.json"
    ];

    [Display(Name = "Required Processing Sidecars")]
    public IReadOnlyList<string> RequiredProcessingSidecars { get; init; } =
    [
        ".license.json",
        ".inventory.json"
    ];

    /// <summary>
    /// False by default, so package folders allow no extra files unless a caller turns this on.
    /// </summary>
    [Display(Name = "Package Folder Extra Files Allowed")]
    public bool PackageFolderExtraFilesAllowed { get; init; }

    /// <summary>
    /// The only capability flag here that defaults to true.
    /// </summary>
    [Display(Name = "Direct Intake Stable File Required")]
    public bool DirectIntakeStableFileRequired { get; init; } = true;

    /// <summary>
    /// Each entry is a filename suffix. ".download.part" and ".part" are listed separately even
    /// though the first ends with the second.
    /// </summary>
    [Display(Name = "Pending Write File Markers")]
    public IReadOnlyList<string> PendingWriteFileMarkers { get; init; } =
    [
        ".download.part",
        ".crdownload",
        ".partial",
        ".part",
        ".tmp"
    ];

    /// <summary>
    /// These are the supported model extensions without the leading dot, so a change to one list
    /// usually needs the same change in the other.
    /// </summary>
    [Display(Name = "Allowed Inventory Formats")]
    public IReadOnlyList<string> AllowedInventoryFormats { get; init; } =
    [
        "gguf",
        "onnx",
        "safetensors"
    ];

    /// <summary>
    /// Mixes provider names, service hosts and credential header or token spellings. Hyphen and
    /// underscore forms are listed separately.
    /// </summary>
    [Display(Name = "Blocked Provider Markers")]
    public IReadOnlyList<string> BlockedProviderMarkers { get; init; } =
    [
        "openai",
        "anthropic",
        "azure-openai",
        "gemini",
        "cohere",
        "huggingface-api",
        "api-inference.huggingface.co",
        "hf.space",
        "gradio_api",
        "bearer-token",
        "hf-token",
        "hf_token",
        "x-api-key",
        "service-account-token",
        "api-key",
        "api_key"
    ];

    /// <summary>
    /// Covers credential fields, remote endpoint fields and runtime-requirement flags. Several
    /// names appear in both camelCase and snake or kebab form.
    /// </summary>
    [Display(Name = "Blocked Sidecar Property Names")]
    public IReadOnlyList<string> BlockedSidecarPropertyNames { get; init; } =
    [
        "apiKey",
        "api_key",
        "accessToken",
        "bearerToken",
        "authorization",
        "hfToken",
        "hf_token",
        "xApiKey",
        "x-api-key",
        "providerApiUrl",
        "endpointUrl",
        "inferenceEndpoint",
        "inferenceEndpointName",
        "remoteInferenceEndpoint",
        "spaceEndpoint",
        "gradioApiEndpoint",
        "providerModel",
        "callbackUrl",
        "webhookUrl",
        "requiresRemoteApi",
        "requiresProviderApi",
        "requiresNetwork",
        "requiresTelemetry",
        "requiresCommandExecution",
        "requiresPython",
        "requiresPythonRuntime",
        "requiresTorchRuntime",
        "requiresTensorFlowRuntime",
        "sandboxedConversionRequired"
    ];

    [Display(Name = "Blocked Sidecar Source Types")]
    public IReadOnlyList<string> BlockedSidecarSourceTypes { get; init; } =
    [
        "api",
        "provider-api",
        "remote-inference",
        "seldezo",
        "huggingface-inference-endpoint",
        "huggingface-space",
        "gradio-space",
        "partner-provider",
        "python",
        "python-runtime",
        "python-repository",
        "source-repository",
        "torch",
        "pytorch",
        "pytorch-repository",
        "tensorflow",
        "tensorflow-repository",
        "keras",
        "arbitrary-python"
    ];

    /// <summary>
    /// Includes archive formats alongside scripts, binaries and checkpoint extensions. None of
    /// these overlap with SupportedModelExtensions.
    /// </summary>
    [Display(Name = "Blocked Artifact Extensions")]
    public IReadOnlyList<string> BlockedArtifactExtensions { get; init; } =
    [
        ".pt",
        ".pth",
        ".ckpt",
        ".pb",
        ".h5",
        ".py",
        ".ipynb",
        ".exe",
        ".dll",
        ".ps1",
        ".bat",
        ".cmd",
        ".sh",
        ".zip",
        ".tar",
        ".gz",
        ".7z"
    ];

    /// <summary>
    /// Fixed wording that says intake only records files, hashes and verification readiness, and
    /// never loads, runs, activates, uploads or calls provider APIs.
    /// </summary>
    [Display(Name = "No Activation Statement")]
    public string NoActivationStatement { get; init; } =
        "Local model intake records files, hashes, and verification readiness only; it does not execute, load, activate, upload, or call provider APIs.";

    [Display(Name = "Sidecar Policy Statement")]
    public string SidecarPolicyStatement { get; init; } =
        "Sidecars must prove SHA-256, license, revision, hardware fit, accepted format, and no provider API, network, Python runtime, telemetry, command execution, or conversion requirement.";
}
