namespace SOLVELIA.LmRuntime.Acceleration;

/// <summary>
/// Reports whether a backend can contribute a runtime device.
/// </summary>
public sealed class RuntimeBackendProbeResult
{
    /// <summary>
    /// Gets or sets whether the backend is available.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Is Available")]
    public bool IsAvailable { get; set; }

    /// <summary>
    /// Gets or sets the backend identifier.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Backend ID")]
    public string BackendId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the backend kind.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Backend Kind")]
    public RuntimeBackendKind BackendKind { get; set; } = RuntimeBackendKind.Unknown;

    /// <summary>
    /// Gets or sets the backend capabilities.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Capabilities")]
    public RuntimeBackendCapabilities Capabilities { get; set; } = new();

    /// <summary>
    /// Gets discovered runtime devices.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Devices")]
    public List<RuntimeDeviceDescriptor> Devices { get; } = [];

    /// <summary>
    /// Gets probe diagnostics.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Diagnostics")]
    public List<string> Diagnostics { get; } = [];
}
