/*
 * Reads and changes whether the packaged app launches at sign-in through the Windows StartupTask
 * API, and answers every call with a preference snapshot stamped by the injected clock. Both
 * public methods fetch the task by a fixed id and map its state to a requested flag plus a state
 * name. They turn the three expected platform exceptions into an "Unavailable" snapshot instead of
 * failing.
 */
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using Windows.ApplicationModel;

namespace GaldeVo.Connect.App.Services;

public sealed class StartupTaskService : IStartupTaskService
{
    private const string StartupTaskId = "GaldeVoConnectPreviewStartup";

    private readonly IUtcClock clock;

    public StartupTaskService(IUtcClock clock)
    {
        this.clock = clock;
    }

    public async Task<StartupTaskPreferenceSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            var task = await StartupTask.GetAsync(StartupTaskId).AsTask(cancellationToken).ConfigureAwait(false);
            var requested = IsRequested(task.State);
            return CreateSnapshot(requested, task.State.ToString(), "Startup remains opt-in and user-controlled.");
        }
        catch (Exception ex) when (ex is InvalidOperationException or UnauthorizedAccessException or FileNotFoundException)
        {
            return CreateSnapshot(false, "Unavailable", "Packaged startup task is not available in this context or is disabled by policy.");
        }
    }

    public async Task<StartupTaskPreferenceSnapshot> SetRequestedAsync(bool isRequested, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            var task = await StartupTask.GetAsync(StartupTaskId).AsTask(cancellationToken).ConfigureAwait(false);
            if (isRequested)
            {
                // Enabling goes through the consent request, so the returned state decides the
                // snapshot rather than the caller's wish; a state such as DisabledByUser yields
                // IsRequested false.
                var state = await task.RequestEnableAsync().AsTask(cancellationToken).ConfigureAwait(false);
                return CreateSnapshot(IsRequested(state), state.ToString(), "Startup enablement was requested through the Windows opt-in consent path.");
            }

            task.Disable();
            return CreateSnapshot(false, task.State.ToString(), "Startup launch was disabled through the Windows packaged app API.");
        }
        catch (Exception ex) when (ex is InvalidOperationException or UnauthorizedAccessException or FileNotFoundException)
        {
            return CreateSnapshot(false, "Unavailable", "Startup request could not be applied in this context or is disabled by policy.");
        }
    }

    /// <summary>
    /// Counts both Enabled and EnabledByPolicy as requested; every other state, such as Disabled or
    /// DisabledByUser, maps to false.
    /// </summary>
    private static bool IsRequested(StartupTaskState state)
    {
        return state is StartupTaskState.Enabled or StartupTaskState.EnabledByPolicy;
    }

    private StartupTaskPreferenceSnapshot CreateSnapshot(bool isRequested, string state, string statusMessage)
    {
        return new StartupTaskPreferenceSnapshot
        {
            IsRequested = isRequested,
            State = state,
            StatusMessage = statusMessage,
            GeneratedUtc = clock.UtcNow()
        };
    }
}
