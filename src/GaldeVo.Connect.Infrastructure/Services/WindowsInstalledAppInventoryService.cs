using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using Microsoft.Win32;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Lists installed desktop apps as trusted auto-approval candidates, read from the Windows
/// registry's Uninstall entries (machine and user): each entry's display name and the executable its
/// DisplayIcon names. Only entries whose executable is a safe app id are offered, once each. Off
/// Windows there is no registry, so the list is empty.
/// </summary>
public sealed class WindowsInstalledAppInventoryService : IInstalledAppInventoryService
{
    private const string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

    public Task<IReadOnlyList<LocalTrustedAutoApprovalInstalledAppCandidate>> ListApprovalCandidatesAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var candidates = new Dictionary<string, LocalTrustedAutoApprovalInstalledAppCandidate>(StringComparer.Ordinal);
        if (OperatingSystem.IsWindows())
        {
            foreach (var (hive, source) in new[] { (Registry.LocalMachine, "Windows registry (machine)"), (Registry.CurrentUser, "Windows registry (user)") })
            {
                using var uninstall = hive.OpenSubKey(UninstallKeyPath);
                foreach (var name in uninstall?.GetSubKeyNames() ?? [])
                {
                    using var entry = uninstall!.OpenSubKey(name);
                    // DisplayIcon reads like "C:\Program Files\App\app.exe",0: the quotes and icon
                    // index are dropped to leave the executable.
                    var icon = (entry?.GetValue("DisplayIcon") as string ?? string.Empty).Split(',')[0].Trim().Trim('"');
                    var candidate = LocalTrustedAutoApprovalInstalledAppCandidate.Create(entry?.GetValue("DisplayName") as string, icon, source);
                    if (LocalTrustedAutoApprovalPolicy.IsSafeAppId(candidate.AppId))
                    {
                        candidates.TryAdd(candidate.AppId, candidate);
                    }
                }
            }
        }

        return Task.FromResult<IReadOnlyList<LocalTrustedAutoApprovalInstalledAppCandidate>>(
            candidates.Values.OrderBy(candidate => candidate.Name, StringComparer.OrdinalIgnoreCase).ToList());
    }
}
