/*
 * Builds runtime identity evidence for the running app: process facts first, then Windows package
 * identity when the process has one. A process-only baseline is made first in every call. If the
 * package lookup fails with one of the listed exception types, that baseline is returned with one
 * extra finding instead of throwing.
 */
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using System.Diagnostics;
using System.Globalization;

namespace GaldeVo.Connect.App.Services;

public sealed class WinUiDesktopAppRuntimeIdentityEvidenceService : IDesktopAppRuntimeIdentityEvidenceService
{
    public LocalDesktopAppRuntimeIdentityEvidence GetIdentityEvidence(DateTimeOffset generatedUtc)
    {
        // Rejects any non-UTC timestamp before collecting anything; a value with a +02:00 offset
        // throws ArgumentException.
        EnsureUtc(generatedUtc, nameof(generatedUtc));

        // The Process object is disposed at method exit; its id and name are read into the
        // baseline before that.
        using var process = Process.GetCurrentProcess();
        var baseline = LocalDesktopAppRuntimeIdentityEvidence.CreateProcessOnly(
            generatedUtc,
            "System.Diagnostics.Process",
            process.Id,
            process.ProcessName,
            Environment.ProcessPath ?? string.Empty,
            AppContext.BaseDirectory,
            new[]
            {
                "Process identity collected by the WinUI app.",
                "Windows package identity is Required For Installed-App UI GGUF Smoke Evidence."
            });

        try
        {
            // Package.Current throws for a process without package identity, which lands in the
            // catch below.
            var package = global::Windows.ApplicationModel.Package.Current;
            var packageId = package.Id;
            var packageFamilyName = packageId.FamilyName ?? string.Empty;
            var packageVersion = packageId.Version;
            var packageVersionText = string.Create(
                CultureInfo.InvariantCulture,
                $"{packageVersion.Major}.{packageVersion.Minor}.{packageVersion.Build}.{packageVersion.Revision}");

            return baseline.WithPackageIdentity(
                packageId.Name ?? string.Empty,
                packageId.FullName ?? string.Empty,
                packageFamilyName,
                packageId.Publisher ?? string.Empty,
                packageVersionText,
                package.InstalledLocation?.Path ?? string.Empty,
                [
                    "Windows package identity collected from Package.Current.",
                    string.IsNullOrWhiteSpace(packageFamilyName)
                        ? "Windows package family name was empty."
                        : "Windows package family name is present."
                ]);
        }
        catch (Exception exception) when (exception is InvalidOperationException or UnauthorizedAccessException or FileNotFoundException or NotSupportedException or System.Runtime.InteropServices.COMException)
        {
            // Copies the baseline and appends a finding that names only the exception type, such
            // as InvalidOperationException, not its message.
            return baseline with
            {
                Findings = [.. baseline.Findings, $"Windows package identity was unavailable: {exception.GetType().Name}."]
            };
        }
    }

    private static void EnsureUtc(DateTimeOffset timestamp, string parameterName)
    {
        if (timestamp.Offset != TimeSpan.Zero)
        {
            throw new ArgumentException("Desktop app runtime identity timestamps must use UTC offsets.", parameterName);
        }
    }
}
