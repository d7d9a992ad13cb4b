namespace SOLVELIA.LmRuntime.Acceleration;

/// <summary>
/// Supplies host preferences for runtime backend selection diagnostics.
/// </summary>
public sealed class RuntimeBackendOptions
{
    /// <summary>
    /// Gets or sets whether native assets are required for selection.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Require Native Assets")]
    public bool RequireNativeAssets { get; set; }

    /// <summary>
    /// Gets or sets the selection policy.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Selection Policy")]
    public RuntimeSelectionPolicy Policy { get; set; } = RuntimeSelectionPolicy.PreferCpu;

    /// <summary>
    /// Gets or sets the preferred backend identifier.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Preferred Backend ID")]
    public string PreferredBackendId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the preferred device identifier.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Preferred Device ID")]
    public string PreferredDeviceId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets whether CPU fallback is allowed.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Allow CPU Fallback")]
    public bool AllowCpuFallback { get; set; } = true;

    /// <summary>
    /// Gets or sets the requested runtime identifier.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Requested Runtime Identifier")]
    public string RequestedRuntimeIdentifier { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the directory used for packaged native assets.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Native Asset Directory")]
    public string NativeAssetDirectory { get; set; } = string.Empty;
}
