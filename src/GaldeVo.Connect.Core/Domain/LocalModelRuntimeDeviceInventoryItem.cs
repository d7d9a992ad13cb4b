using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Reports one redacted runtime device candidate from read-only backend inventory evidence.
/// Device presence alone never creates generation availability.
/// </summary>
public sealed record LocalModelRuntimeDeviceInventoryItem
{
    /// <summary>
    /// Gets the candidate backend identifier.
    /// </summary>
    [Display(Name = "Backend ID")]
    public string BackendId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the runtime-reported device identifier.
    /// </summary>
    [Display(Name = "Device ID")]
    public string DeviceId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the display name reported by the runtime or local inventory evidence.
    /// </summary>
    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the candidate backend vendor.
    /// </summary>
    [Display(Name = "Vendor")]
    public string Vendor { get; init; } = string.Empty;

    /// <summary>
    /// Gets the bounded backend API identifier.
    /// </summary>
    [Display(Name = "Backend API")]
    public string BackendApiName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the selected bounded runtime identifier, when known.
    /// </summary>
    [Display(Name = "Runtime Identifier")]
    public string RuntimeIdentifier { get; init; } = string.Empty;

    /// <summary>
    /// Gets whether this device candidate is eligible for future generation availability after materialization gates pass.
    /// </summary>
    [Display(Name = "Selection Allowed")]
    public bool SelectionAllowed { get; init; }

    /// <summary>
    /// Gets deterministic operator-facing selection posture text.
    /// </summary>
    [Display(Name = "Selection Status")]
    public string SelectionStatusText => SelectionAllowed
        ? "Selectable for generation"
        : IsGpu ? "Diagnostic-only GPU evidence; blocked for generation" : "Visible; blocked for generation";

    /// <summary>
    /// Gets whether the candidate is a CPU device.
    /// </summary>
    [Display(Name = "Is CPU")]
    public bool IsCpu { get; init; }

    /// <summary>
    /// Gets whether the candidate is a GPU device.
    /// </summary>
    [Display(Name = "Is GPU")]
    public bool IsGpu { get; init; }

    /// <summary>
    /// Gets the display text for CPU or GPU role evidence.
    /// </summary>
    [Display(Name = "Hardware Role")]
    public string HardwareRoleText => IsGpu ? "GPU device" : IsCpu ? "CPU device" : "Device role not reported";

    /// <summary>
    /// Gets optional compute-capability phrase reported by the runtime backend.
    /// </summary>
    [Display(Name = "Compute Capability")]
    public string? ComputeCapability { get; init; }

    /// <summary>
    /// Gets device memory bytes, when reported.
    /// </summary>
    [Display(Name = "Memory Bytes")]
    public long? MemoryBytes { get; init; }

    /// <summary>
    /// Gets deterministic display text for device memory evidence.
    /// </summary>
    [Display(Name = "Memory")]
    public string MemoryBytesText => FormatMemoryBytes(MemoryBytes);

    /// <summary>
    /// Gets deterministic candidate findings.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Formats byte evidence without implying local file-size unit preferences or download state.
    /// </summary>
    private static string FormatMemoryBytes(long? memoryBytes)
    {
        // A missing value is reported as text instead of as zero, so "not reported" never reads as
        // a zero-memory device.
        if (!memoryBytes.HasValue)
        {
            return "Memory not reported";
        }

        // Negative values are shown as invalid instead of being formatted into a misleading
        // negative size.
        if (memoryBytes.Value < 0)
        {
            return "Invalid memory evidence";
        }

        // Binary units are used, dividing by 1024 twice; floating-point division keeps the
        // fractional mebibytes for the gibibyte branch.
        var mebibytes = memoryBytes.Value / 1024d / 1024d;
        // At 1024 MiB and above, the value is shown in GiB with the MiB figure in parentheses, so
        // a 1 GiB device shows "1.00 GiB (1,024 MiB)".
        if (mebibytes >= 1024d)
        {
            var gibibytes = mebibytes / 1024d;
            // The N2 and N0 formats with the invariant culture use commas for thousands and a
            // period for decimals, whatever the host culture; for example, 8589934592 bytes
            // becomes "8.00 GiB (8,192 MiB)".
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0:N2} GiB ({1:N0} MiB)",
                gibibytes,
                mebibytes);
        }

        // Sizes below 1 GiB are rounded to whole MiB; for example, 1572864 bytes becomes "2 MiB",
        // and any value under half a mebibyte shows as "0 MiB".
        return string.Format(CultureInfo.InvariantCulture, "{0:N0} MiB", mebibytes);
    }
}
