using System.Globalization;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Compares what a model needs with what this machine offers: logical processors, memory the
/// runtime may use, free space on the drive of the target directory, and GPU memory (none is
/// probed here, so any GPU requirement blocks).
/// </summary>
public sealed class LocalModelHardwareFitService : ILocalModelHardwareFitService
{
    public const string CompatibleStatus = "compatible";
    public const string BlockedStatus = "blocked";

    /// <inheritdoc />
    public LocalModelHardwareProfile GetProfile(string targetDirectory) => new()
    {
        CpuThreads = Environment.ProcessorCount,
        AvailableMemoryBytes = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes,
        AvailableDiskBytes = GetAvailableDiskBytes(targetDirectory),
        GpuMemoryBytes = 0
    };

    /// <inheritdoc />
    public LocalModelHardwareFitResult EvaluateFit(LocalModelHardwareRequirements requirements, string targetDirectory)
    {
        ArgumentNullException.ThrowIfNull(requirements);
        var profile = GetProfile(targetDirectory);
        var findings = new List<string>();
        AddShortfall(findings, "CPU threads", requirements.RequiredCpuThreads, profile.CpuThreads);
        AddShortfall(findings, "memory bytes", requirements.RequiredMemoryBytes, profile.AvailableMemoryBytes);
        AddShortfall(findings, "disk bytes", requirements.EffectiveDiskBytes, profile.AvailableDiskBytes);
        AddShortfall(findings, "GPU memory bytes", requirements.RequiredGpuMemoryBytes, profile.GpuMemoryBytes);
        var compatible = findings.Count == 0;
        if (compatible)
        {
            findings.Add("Hardware fit compatible: local CPU, memory, disk and GPU memory meet the declared requirements.");
        }

        return new LocalModelHardwareFitResult
        {
            Outcome = compatible ? LocalModelHardwareFitOutcome.Compatible : LocalModelHardwareFitOutcome.Blocked,
            HardwareFitStatus = compatible ? CompatibleStatus : BlockedStatus,
            Requirements = requirements,
            Profile = profile,
            Findings = findings
        };
    }

    private static void AddShortfall(List<string> findings, string resource, long required, long available)
    {
        if (required > available)
        {
            findings.Add(string.Create(
                CultureInfo.InvariantCulture,
                $"Hardware fit blocked: {resource} required {required} exceeds local {available}."));
        }
    }

    /// <summary>
    /// The directory need not exist yet: its nearest existing ancestor's drive is measured. An
    /// unreadable drive reports zero free bytes.
    /// </summary>
    private static long GetAvailableDiskBytes(string targetDirectory)
    {
        try
        {
            var directory = new DirectoryInfo(Path.GetFullPath(targetDirectory));
            while (!directory.Exists && directory.Parent is not null)
            {
                directory = directory.Parent;
            }

            return new DriveInfo(directory.FullName).AvailableFreeSpace;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return 0;
        }
    }
}
