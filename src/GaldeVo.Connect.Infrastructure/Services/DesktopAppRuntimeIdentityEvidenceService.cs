using System.Diagnostics;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Reports the identity of the running process only; package identity needs the Windows package
/// API, which the WinUI app's own evidence service reads.
/// </summary>
public sealed class DesktopAppRuntimeIdentityEvidenceService : IDesktopAppRuntimeIdentityEvidenceService
{
    public LocalDesktopAppRuntimeIdentityEvidence GetIdentityEvidence(DateTimeOffset generatedUtc)
    {
        if (generatedUtc.Offset != TimeSpan.Zero)
        {
            throw new ArgumentException("Desktop app runtime identity timestamps must use UTC offsets.", nameof(generatedUtc));
        }

        using var process = Process.GetCurrentProcess();
        return LocalDesktopAppRuntimeIdentityEvidence.CreateProcessOnly(
            generatedUtc,
            "System.Diagnostics.Process",
            process.Id,
            process.ProcessName,
            Environment.ProcessPath ?? string.Empty,
            AppContext.BaseDirectory,
            [
                "Process identity collected by the infrastructure service.",
                "Windows package identity was not read; it is Required For Installed-App UI GGUF Smoke Evidence."
            ]);
    }
}
