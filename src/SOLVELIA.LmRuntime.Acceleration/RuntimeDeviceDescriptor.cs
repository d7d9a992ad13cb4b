/*
 * Describes one device that a backend's probe lists. String fields default to empty and the kind
 * defaults to Unknown, so unset values are never null. The selector matches DeviceId ordinally
 * against a requested device, and treats the first listed device as the default.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Acceleration;

public sealed class RuntimeDeviceDescriptor
{
    [Display(Name = "Backend ID")]
    public string BackendId { get; set; } = string.Empty;

    [Display(Name = "Backend Kind")]
    public RuntimeBackendKind BackendKind { get; set; } = RuntimeBackendKind.Unknown;

    [Display(Name = "Device ID")]
    public string DeviceId { get; set; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; set; } = string.Empty;

    [Display(Name = "Vendor")]
    public string Vendor { get; set; } = string.Empty;

    /// <summary>
    /// IsCpu and IsGpu are independent flags; the selector does not read them and goes by backend
    /// capabilities instead.
    /// </summary>
    [Display(Name = "Is CPU")]
    public bool IsCpu { get; set; }

    [Display(Name = "Is GPU")]
    public bool IsGpu { get; set; }

    /// <summary>
    /// Null when no memory size was set, which is distinct from a reported zero.
    /// </summary>
    [Display(Name = "Memory Bytes")]
    public long? MemoryBytes { get; set; }

    [Display(Name = "Backend API")]
    public string BackendApiName { get; set; } = string.Empty;

    [Display(Name = "Runtime Identifier")]
    public string RuntimeIdentifier { get; set; } = string.Empty;

    [Display(Name = "Compute Capability")]
    public string ComputeCapability { get; set; } = string.Empty;

    /// <summary>
    /// Get-only and always created, so callers add entries rather than replace the list.
    /// </summary>
    [Display(Name = "Diagnostics")]
    public List<string> Diagnostics { get; } = new();
}
