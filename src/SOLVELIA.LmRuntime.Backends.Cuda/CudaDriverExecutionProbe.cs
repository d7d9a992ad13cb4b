/*
 * Runs a self-test through the CUDA driver API. It initializes the driver, counts the devices and
 * scans them for the first one that passes a name-substring filter and a minimum compute
 * capability. On that device it creates a context, allocates a small buffer, fills it with a
 * pattern byte, synchronizes, copies the buffer back and checks every byte. Any nonzero status
 * ends the probe with a failure result carrying a message and the diagnostics gathered so far. One
 * diagnostics list is shared by Execute, SelectDevice and CreateDeviceDescriptor, and entries are
 * appended in call order.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace SOLVELIA.LmRuntime.Backends.Cuda;

/// <summary>
/// Executes CUDA driver-level proofs for a platform host package.
/// </summary>
public static class CudaDriverExecutionProbe
{
    /// <summary>
    /// Each driver call returns a status code, and zero means success; every check below compares
    /// against this value.
    /// </summary>
    private const int CudaSuccess = 0;

    /// <summary>
    /// Executes the CUDA self-test through the local CUDA driver API.
    /// </summary>
    /// <param name="options">Optional device selection and memory proof settings.</param>
    /// <returns>The CUDA driver proof result.</returns>
    public static CudaDriverExecutionProbeResult Execute(
        CudaDriverExecutionProbeOptions? options = null)
    {
        // Null options fall back to the defaults: no name filter, minimum capability 0.0, 16 bytes
        // and pattern 0x5A, so the first openable device is always accepted.
        options ??= new CudaDriverExecutionProbeOptions();
        // This list is passed down and appended to by the helpers. Every returned result carries
        // it, so its order records the path the probe took.
        var diagnostics = new List<string>
        {
            "Required For CUDA Device Execution Probe: this check uses only the local CUDA driver API and a bounded device-memory round trip."
        };

        try
        {
            // cuInit must succeed before any other driver call is made. The first call into the
            // native library is also where a missing library surfaces as DllNotFoundException.
            var init = NativeMethods.CuInit(0);
            if (init != CudaSuccess)
            {
                return Failure(true, diagnostics, $"cuInit failed with CUDA status {init}.");
            }

            var count = NativeMethods.CuDeviceGetCount(out var deviceCount);
            if (count != CudaSuccess)
            {
                return Failure(true, diagnostics, $"cuDeviceGetCount failed with CUDA status {count}.");
            }

            // With zero devices the SelectDevice loop would never run. Returning here gives a
            // specific message and still reports the count.
            if (deviceCount <= 0)
            {
                return Failure(true, diagnostics, "CUDA driver reported zero devices.") with
                {
                    DeviceCount = deviceCount
                };
            }

            var selected = SelectDevice(deviceCount, options, diagnostics);
            if (selected == null)
            {
                return Failure(true, diagnostics, "No CUDA device matched the requested probe filter.") with
                {
                    DeviceCount = deviceCount
                };
            }

            return ExecuteOnSelectedDevice(selected, deviceCount, options, diagnostics);
        }
        catch (DllNotFoundException exception)
        {
            // Thrown when the nvcuda library cannot be loaded at all, so this is the only path
            // that reports DriverLoaded as false.
            diagnostics.Add("CUDA driver library was not found on this system.");
            return Failure(false, diagnostics, exception.GetType().Name);
        }
        catch (EntryPointNotFoundException exception)
        {
            // The library loaded but lacks an exported name used below, for example one of the _v2
            // entry points, so DriverLoaded stays true.
            diagnostics.Add("CUDA driver library is present but a required driver API entry point was unavailable.");
            return Failure(true, diagnostics, exception.GetType().Name);
        }
    }

    /// <summary>
    /// Runs the memory round trip on the chosen device and always returns a result that includes
    /// the device's identity.
    /// </summary>
    private static CudaDriverExecutionProbeResult ExecuteOnSelectedDevice(
        CudaDeviceProbeDescriptor selected,
        int deviceCount,
        CudaDriverExecutionProbeOptions options,
        List<string> diagnostics)
    {
        // If context creation fails there is nothing to release, so this return sits outside the
        // try whose finally destroys the context.
        var contextCreation = NativeMethods.CuCtxCreate(out var context, 0, selected.DeviceHandle);
        if (contextCreation != CudaSuccess)
        {
            return Failure(true, diagnostics, $"cuCtxCreate failed with CUDA status {contextCreation}.") with
            {
                DeviceCount = deviceCount,
                SelectedDeviceOrdinal = selected.Ordinal,
                DeviceName = selected.Name,
                ComputeCapabilityMajor = selected.ComputeCapabilityMajor,
                ComputeCapabilityMinor = selected.ComputeCapabilityMinor,
                DeviceMemoryBytes = selected.TotalMemoryBytes
            };
        }

        // Zero is the sentinel that tells the finally block whether there is an allocation to
        // free.
        var devicePointer = 0UL;

        try
        {
            // The value is clamped to 1..4096, so the uint casts below cannot wrap and the host
            // buffer stays small. For example, 0 becomes 1 and 10000 becomes 4096.
            var allocationByteCount = options.NormalizedAllocationByteCount;
            var allocation = NativeMethods.CuMemAlloc(
                out devicePointer,
                new UIntPtr((uint)allocationByteCount));
            if (allocation != CudaSuccess)
            {
                return SelectedFailure(
                    selected,
                    deviceCount,
                    diagnostics,
                    $"cuMemAlloc failed with CUDA status {allocation}.");
            }

            var memset = NativeMethods.CuMemsetD8(
                devicePointer,
                options.PatternByte,
                new UIntPtr((uint)allocationByteCount));
            if (memset != CudaSuccess)
            {
                return SelectedFailure(
                    selected,
                    deviceCount,
                    diagnostics,
                    $"cuMemsetD8 failed with CUDA status {memset}.");
            }

            // Synchronizing after the fill makes an error from the queued memset appear under its
            // own message instead of being reported as a copy failure.
            var synchronize = NativeMethods.CuCtxSynchronize();
            if (synchronize != CudaSuccess)
            {
                return SelectedFailure(
                    selected,
                    deviceCount,
                    diagnostics,
                    $"cuCtxSynchronize failed with CUDA status {synchronize}.");
            }

            // The host buffer matches the device allocation in size, so the copy reads back
            // exactly what was filled.
            var destination = new byte[allocationByteCount];
            var copyBack = NativeMethods.CuMemcpyDtoH(
                destination,
                devicePointer,
                new UIntPtr((uint)destination.Length));
            if (copyBack != CudaSuccess)
            {
                return SelectedFailure(
                    selected,
                    deviceCount,
                    diagnostics,
                    $"cuMemcpyDtoH failed with CUDA status {copyBack}.");
            }

            // A single differing byte fails the proof. With the K80 options, all 32 bytes must
            // equal 0xA5.
            if (destination.Any(value => value != options.PatternByte))
            {
                return SelectedFailure(
                    selected,
                    deviceCount,
                    diagnostics,
                    "CUDA memory round trip did not preserve the probe pattern.");
            }

            diagnostics.Add("CUDA driver memory set, synchronize, and device-to-host copy completed with the expected probe pattern.");
            // Unlike Failure, the success result stores the live diagnostics list rather than an
            // array copy.
            return new CudaDriverExecutionProbeResult
            {
                Succeeded = true,
                DriverLoaded = true,
                DeviceCount = deviceCount,
                SelectedDeviceOrdinal = selected.Ordinal,
                DeviceName = selected.Name,
                ComputeCapabilityMajor = selected.ComputeCapabilityMajor,
                ComputeCapabilityMinor = selected.ComputeCapabilityMinor,
                DeviceMemoryBytes = selected.TotalMemoryBytes,
                AllocationByteCount = allocationByteCount,
                PatternByte = options.PatternByte,
                Proof = "CUDA driver memory-operation round trip matched the expected byte pattern on the selected device.",
                Diagnostics = diagnostics
            };
        }
        finally
        {
            // The allocation is freed only if cuMemAlloc produced a pointer.
            if (devicePointer != 0)
            {
                _ = NativeMethods.CuMemFree(devicePointer);
            }

            // The context is destroyed after the allocation it owns is freed. Cleanup statuses are
            // discarded so they cannot replace the result already being returned.
            _ = NativeMethods.CuCtxDestroy(context);
        }
    }

    /// <summary>
    /// Builds a failure result stamped with the selected device's details. AllocationByteCount and
    /// PatternByte keep their defaults on these results.
    /// </summary>
    private static CudaDriverExecutionProbeResult SelectedFailure(
        CudaDeviceProbeDescriptor selected,
        int deviceCount,
        IReadOnlyList<string> diagnostics,
        string failureReason)
    {
        return Failure(true, diagnostics, failureReason) with
        {
            DeviceCount = deviceCount,
            SelectedDeviceOrdinal = selected.Ordinal,
            DeviceName = selected.Name,
            ComputeCapabilityMajor = selected.ComputeCapabilityMajor,
            ComputeCapabilityMinor = selected.ComputeCapabilityMinor,
            DeviceMemoryBytes = selected.TotalMemoryBytes
        };
    }

    /// <summary>
    /// Scans ordinals in order and returns the first device that matches, or null. Ordinals that
    /// cannot be opened are logged and skipped rather than failing the scan.
    /// </summary>
    private static CudaDeviceProbeDescriptor? SelectDevice(
        int deviceCount,
        CudaDriverExecutionProbeOptions options,
        List<string> diagnostics)
    {
        for (var ordinal = 0; ordinal < deviceCount; ordinal++)
        {
            var get = NativeMethods.CuDeviceGet(out var device, ordinal);
            if (get != CudaSuccess)
            {
                diagnostics.Add($"CUDA device ordinal {ordinal} could not be opened; status {get}.");
                continue;
            }

            var descriptor = CreateDeviceDescriptor(device, ordinal, diagnostics);
            // An empty or whitespace filter matches every device. Otherwise the match is a
            // case-insensitive substring test, so "K80" matches "Tesla K80".
            var matchesName = string.IsNullOrWhiteSpace(options.RequiredDeviceNameContains)
                || descriptor.Name.Contains(
                    options.RequiredDeviceNameContains,
                    StringComparison.OrdinalIgnoreCase);
            // Compares (major, minor) as a pair. With a minimum of 3.7, a 3.5 device fails, 3.7
            // passes and 5.0 passes because its major is greater.
            var matchesComputeCapability =
                descriptor.ComputeCapabilityMajor > options.MinimumComputeCapabilityMajor
                || (descriptor.ComputeCapabilityMajor == options.MinimumComputeCapabilityMajor
                    && descriptor.ComputeCapabilityMinor >= options.MinimumComputeCapabilityMinor);

            if (matchesName && matchesComputeCapability)
            {
                diagnostics.Add($"Selected CUDA device ordinal {ordinal}: {descriptor.Name}.");
                return descriptor;
            }

            diagnostics.Add($"Skipped CUDA device ordinal {ordinal}: {descriptor.Name} did not match the requested probe filter.");
        }

        return null;
    }

    /// <summary>
    /// Failed queries do not abort: each falls back to a placeholder value and logs a diagnostic,
    /// so a descriptor is always returned.
    /// </summary>
    private static CudaDeviceProbeDescriptor CreateDeviceDescriptor(
        int device,
        int ordinal,
        List<string> diagnostics)
    {
        // A name longer than the 256-byte buffer is cut to fit it.
        var nameBytes = new byte[256];
        var nameResult = NativeMethods.CuDeviceGetName(nameBytes, nameBytes.Length, device);
        // On failure the name becomes, for example, "CUDA device 2", using invariant culture for
        // the number.
        var name = nameResult == CudaSuccess
            ? DecodeNullTerminatedUtf8(nameBytes)
            : "CUDA device " + ordinal.ToString(System.Globalization.CultureInfo.InvariantCulture);
        if (nameResult != CudaSuccess)
        {
            diagnostics.Add($"CUDA device ordinal {ordinal} name query failed with status {nameResult}.");
        }

        var capabilityResult = NativeMethods.CuDeviceComputeCapability(
            out var major,
            out var minor,
            device);
        if (capabilityResult != CudaSuccess)
        {
            diagnostics.Add($"CUDA device ordinal {ordinal} compute capability query failed with status {capabilityResult}.");
            // Resetting to 0.0 means this device passes only when the requested minimum is also
            // 0.0.
            major = 0;
            minor = 0;
        }

        // Null records that the total memory is unknown, as opposed to zero.
        long? totalMemoryBytes = null;
        var memoryResult = NativeMethods.CuDeviceTotalMem(out var totalMemory, device);
        if (memoryResult == CudaSuccess)
        {
            // The checked conversion throws OverflowException instead of producing a negative size
            // for values above long.MaxValue.
            totalMemoryBytes = checked((long)totalMemory.ToUInt64());
        }
        else
        {
            diagnostics.Add($"CUDA device ordinal {ordinal} memory query failed with status {memoryResult}.");
        }

        return new CudaDeviceProbeDescriptor(device, ordinal, name, major, minor, totalMemoryBytes);
    }

    private static string DecodeNullTerminatedUtf8(byte[] bytes)
    {
        // Decoding stops at the first zero byte; if there is none, the whole buffer is decoded.
        var terminator = Array.IndexOf(bytes, (byte)0);
        if (terminator < 0)
        {
            terminator = bytes.Length;
        }

        return Encoding.UTF8.GetString(bytes, 0, terminator);
    }

    /// <summary>
    /// An ordinal of -1 marks that no device was selected. ToArray snapshots the diagnostics, so
    /// later appends do not change a returned failure.
    /// </summary>
    private static CudaDriverExecutionProbeResult Failure(
        bool driverLoaded,
        IReadOnlyList<string> diagnostics,
        string failureReason)
    {
        return new CudaDriverExecutionProbeResult
        {
            Succeeded = false,
            DriverLoaded = driverLoaded,
            SelectedDeviceOrdinal = -1,
            FailureReason = failureReason,
            Diagnostics = diagnostics.ToArray()
        };
    }

    /// <summary>
    /// DeviceHandle is the value written by cuDeviceGet and is what the driver calls receive.
    /// Ordinal is used only for reporting.
    /// </summary>
    private sealed record CudaDeviceProbeDescriptor(
        int DeviceHandle,
        int Ordinal,
        string Name,
        int ComputeCapabilityMajor,
        int ComputeCapabilityMinor,
        long? TotalMemoryBytes);

    /// <summary>
    /// Binds to the nvcuda library. The _v2 entry points take 64-bit device pointers as ulong and
    /// byte counts as nuint.
    /// </summary>
    private static class NativeMethods
    {
        [DllImport("nvcuda", EntryPoint = "cuInit")]
        internal static extern int CuInit(uint flags);

        [DllImport("nvcuda", EntryPoint = "cuDeviceGetCount")]
        internal static extern int CuDeviceGetCount(out int count);

        [DllImport("nvcuda", EntryPoint = "cuDeviceGet")]
        internal static extern int CuDeviceGet(out int device, int ordinal);

        [DllImport("nvcuda", EntryPoint = "cuDeviceGetName")]
        internal static extern int CuDeviceGetName(byte[] name, int length, int device);

        [DllImport("nvcuda", EntryPoint = "cuDeviceComputeCapability")]
        internal static extern int CuDeviceComputeCapability(out int major, out int minor, int device);

        [DllImport("nvcuda", EntryPoint = "cuDeviceTotalMem_v2")]
        internal static extern int CuDeviceTotalMem(out nuint bytes, int device);

        [DllImport("nvcuda", EntryPoint = "cuCtxCreate_v2")]
        internal static extern int CuCtxCreate(out IntPtr context, uint flags, int device);

        [DllImport("nvcuda", EntryPoint = "cuCtxDestroy_v2")]
        internal static extern int CuCtxDestroy(IntPtr context);

        [DllImport("nvcuda", EntryPoint = "cuMemAlloc_v2")]
        internal static extern int CuMemAlloc(out ulong devicePointer, nuint byteCount);

        [DllImport("nvcuda", EntryPoint = "cuMemFree_v2")]
        internal static extern int CuMemFree(ulong devicePointer);

        [DllImport("nvcuda", EntryPoint = "cuMemsetD8_v2")]
        internal static extern int CuMemsetD8(
            ulong destinationDevicePointer,
            byte value,
            nuint byteCount);

        [DllImport("nvcuda", EntryPoint = "cuCtxSynchronize")]
        internal static extern int CuCtxSynchronize();

        /// <summary>
        /// The managed byte array is passed to native code as a pointer for the duration of the
        /// call, so the driver writes straight into it.
        /// </summary>
        [DllImport("nvcuda", EntryPoint = "cuMemcpyDtoH_v2")]
        internal static extern int CuMemcpyDtoH(
            byte[] destinationHost,
            ulong sourceDevicePointer,
            nuint byteCount);
    }
}
