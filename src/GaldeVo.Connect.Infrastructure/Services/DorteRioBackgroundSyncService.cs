using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Keeps the claimed DorteRio sessions of this process in step while the app runs: every pass
/// checks each session in with the current owner settings and refreshes its work items, which
/// runs queued instructions and publishes the agent activity. A session that fails is reported in
/// the findings and the others still run. Nothing runs when no session was claimed.
/// </summary>
public sealed class DorteRioBackgroundSyncService : IDorteRioBackgroundSyncService
{
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(30);

    private readonly IDorteRioActiveSessionService activeSessions;
    private readonly ISettingsStore settingsStore;
    private readonly IUtcClock clock;
    private readonly object stateGate = new();
    private CancellationTokenSource? loopCancellation;
    private Task loop = Task.CompletedTask;
    private DorteRioBackgroundSyncRunResult? lastRun;

    public DorteRioBackgroundSyncService(
        IDorteRioActiveSessionService activeSessions,
        ISettingsStore settingsStore,
        IUtcClock clock)
    {
        ArgumentNullException.ThrowIfNull(activeSessions);
        ArgumentNullException.ThrowIfNull(settingsStore);
        ArgumentNullException.ThrowIfNull(clock);
        this.activeSessions = activeSessions;
        this.settingsStore = settingsStore;
        this.clock = clock;
    }

    public DorteRioBackgroundSyncSnapshot Snapshot
    {
        get
        {
            lock (stateGate)
            {
                return new DorteRioBackgroundSyncSnapshot { IsRunning = loopCancellation is not null, LastRun = lastRun };
            }
        }
    }

    /// <summary>
    /// A second Start while the loop runs does nothing.
    /// </summary>
    public void Start()
    {
        lock (stateGate)
        {
            if (loopCancellation is not null)
            {
                return;
            }

            loopCancellation = new CancellationTokenSource();
            loop = RunLoopAsync(loopCancellation.Token);
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken = default)
    {
        CancellationTokenSource? cancellation;
        Task running;
        lock (stateGate)
        {
            cancellation = loopCancellation;
            running = loop;
            loopCancellation = null;
        }

        if (cancellation is null)
        {
            return;
        }

        await cancellation.CancelAsync().ConfigureAwait(false);
        await running.WaitAsync(cancellationToken).ConfigureAwait(false);
        cancellation.Dispose();
    }

    public async Task<DorteRioBackgroundSyncRunResult> RunOnceAsync(
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default)
    {
        var refreshes = new List<DorteRioActiveSessionRefreshResult>();
        var findings = new List<string>();
        var sessions = await activeSessions.ListSessionsAsync(cancellationToken).ConfigureAwait(false);
        if (sessions.Count > 0)
        {
            var settings = await settingsStore.LoadAsync(cancellationToken).ConfigureAwait(false);
            foreach (var session in sessions)
            {
                try
                {
                    await activeSessions.CheckInAsync(session.LocalRequestId, settings, observedUtc, cancellationToken).ConfigureAwait(false);
                    refreshes.Add(await activeSessions.RefreshSessionAsync(session.LocalRequestId, observedUtc, cancellationToken).ConfigureAwait(false));
                }
                catch (Exception exception) when (
                    exception is ArgumentException or HttpRequestException or InvalidOperationException
                    || (exception is TaskCanceledException && !cancellationToken.IsCancellationRequested))
                {
                    findings.Add($"DorteRio sync paused for {session.LocalRequestId}: {exception.Message}");
                }
            }
        }

        var result = new DorteRioBackgroundSyncRunResult
        {
            ObservedUtc = observedUtc,
            Refreshes = refreshes,
            Findings = findings
        };
        lock (stateGate)
        {
            lastRun = result;
        }

        return result;
    }

    public async ValueTask DisposeAsync() => await StopAsync().ConfigureAwait(false);

    private async Task RunLoopAsync(CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                await RunOnceAsync(clock.UtcNow(), cancellationToken).ConfigureAwait(false);
                await Task.Delay(Interval, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
        }
    }
}
