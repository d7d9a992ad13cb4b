/*
 * Counts the running processes that have a main window handle and reports that count as a desktop
 * window observation. If enumerating the processes fails with one of the listed platform
 * exceptions, it returns a blocked observation with a reason instead. A failure to read one
 * process's handle counts as no window and does not stop the scan. The task is always already
 * complete, so cancellation surfaces as a thrown exception, not a faulted task.
 */
using System.ComponentModel;
using System.Diagnostics;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed class ProcessDesktopObservationProvider : ILocalDesktopObservationProvider
{
    public Task<LocalDesktopWindowObservation> ObserveVisibleWindowsAsync(CancellationToken cancellationToken = default)
    {
        // OperationCanceledException is outside the catch filter below, so cancellation always
        // reaches the caller.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var visibleWindowCount = 0;
            foreach (var process in Process.GetProcesses())
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Each Process from GetProcesses is disposed after its single check, whether or
                // not it has a window.
                using (process)
                {
                    if (HasVisibleMainWindow(process))
                    {
                        visibleWindowCount++;
                    }
                }
            }

            return Task.FromResult(LocalDesktopWindowObservation.Create(visibleWindowCount));
        }
        catch (Exception exception) when (
            exception is InvalidOperationException or Win32Exception or PlatformNotSupportedException)
        {
            return Task.FromResult(LocalDesktopWindowObservation.Blocked(
                "Owner-local desktop window observation blocked: visible window count is unavailable on this system."));
        }
    }

    private static bool HasVisibleMainWindow(Process process)
    {
        try
        {
            // A zero handle means the process has no main window, for example a background
            // service.
            return process.MainWindowHandle != IntPtr.Zero;
        }
        catch (Exception exception) when (exception is InvalidOperationException or Win32Exception)
        {
            // A process that exits mid-scan or denies access is treated as having no window rather
            // than blocking the whole observation.
            return false;
        }
    }
}
