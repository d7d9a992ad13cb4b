namespace SOLVELIA.LmRuntime.Acceleration;

/// <summary>
/// Advertises the capabilities a runtime backend claims to support.
/// </summary>
public sealed class RuntimeBackendCapabilities
{
    /// <summary>
    /// Gets or sets whether graphics-processor acceleration is used.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Uses GPU Acceleration")]
    public bool UsesGpuAcceleration { get; set; }

    /// <summary>
    /// Gets or sets whether native inference code is used.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Uses Native Inference")]
    public bool UsesNativeInference { get; set; }

    /// <summary>
    /// Gets or sets whether the backend supports CPU-only execution.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Supports CPU-Only Execution")]
    public bool SupportsCpuOnlyExecution { get; set; }

    /// <summary>
    /// Gets or sets whether the backend supports graphics-processor execution.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Supports GPU Execution")]
    public bool SupportsGpuExecution { get; set; }

    /// <summary>
    /// Gets or sets whether GGUF model files are supported.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Supports GGUF")]
    public bool SupportsGguf { get; set; }

    /// <summary>
    /// Gets or sets whether LLaMA model files are supported.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Supports LLaMA")]
    public bool SupportsLlama { get; set; }

    /// <summary>
    /// Gets or sets whether streaming token output is supported.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Supports Streaming")]
    public bool SupportsStreaming { get; set; }

    /// <summary>
    /// Gets or sets whether explicit device selection is supported.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Supports Device Selection")]
    public bool SupportsDeviceSelection { get; set; }

    /// <summary>
    /// Gets or sets whether memory capacity can be queried.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Supports Memory Query")]
    public bool SupportsMemoryQuery { get; set; }

    /// <summary>
    /// Gets or sets the underlying backend API name.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Backend API")]
    public string BackendApiName { get; set; } = string.Empty;

    /// <summary>
    /// Gets the runtime identifiers that may contain native assets.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Runtime Identifiers")]
    public List<string> RuntimeIdentifiers { get; } = [];

    /// <summary>
    /// Gets or sets the packaged native asset state.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Native Asset State")]
    public string NativeAssetState { get; set; } = string.Empty;

    /// <summary>
    /// Gets diagnostics that explain missing native assets, libraries, hardware, or drivers.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Diagnostics")]
    public List<string> Diagnostics { get; } = [];

    /// <summary>
    /// Gets required evidence before native generation code may be invoked.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Native Generation Readiness Requirements")]
    public List<string> NativeGenerationReadinessRequirements { get; } = [];

    /// <summary>
    /// Gets package-lane contracts for native generation execution prototypes.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Native Generation Package Lanes")]
    public List<NativeGenerationPackageLaneContract> NativeGenerationPackageLanes { get; } = [];
}
