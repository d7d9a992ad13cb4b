namespace SOLVELIA.LmRuntime.Acceleration;

/// <summary>
/// The device requirement a native generation lane is exercised and recorded
/// against.
/// </summary>
/// <remarks>
/// <c>ComputeCapabilityMajor</c> and <c>ComputeCapabilityMinor</c> are null when
/// the requirement carries no capability. <c>DisplayNameContains</c> is a device
/// marketing-name filter and is empty when none was set.
/// </remarks>
public sealed class NativeGenerationRequiredDevice
{
    /// <summary>
    /// Gets or sets the device marketing-name filter the requirement matched
    /// against, or an empty string when none was set.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Display Name Contains")]
    public string DisplayNameContains { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the compute-capability major number the requirement was
    /// exercised on, or null when the requirement carries no capability.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Compute Capability Major")]
    public int? ComputeCapabilityMajor { get; set; }

    /// <summary>
    /// Gets or sets the compute-capability minor number the requirement was
    /// exercised on, or null when the requirement carries no capability.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Compute Capability Minor")]
    public int? ComputeCapabilityMinor { get; set; }

    /// <summary>
    /// Gets whether this requirement constrains the device a lane is loaded on.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Has Requirement")]
    public bool HasRequirement =>
        !string.IsNullOrWhiteSpace(DisplayNameContains) ||
        ComputeCapabilityMajor.HasValue ||
        ComputeCapabilityMinor.HasValue;
}
