/*
 * Exposes Windows build-remediation snapshots to the UI through two async commands. Each command
 * takes the injected clock's current UTC time and asks the remediation service for a snapshot,
 * either a fresh one or one also written to local storage. It then replaces Snapshot and sets a
 * status message, and both raise change notifications.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class WindowsBuildRemediationViewModel : ViewModelBase
{
    private readonly IWindowsBuildRemediationService remediationService;
    private readonly IUtcClock clock;
    /// <summary>
    /// Starts as an empty snapshot so bindings have a non-null value before the first command runs.
    /// </summary>
    private WindowsBuildRemediationSnapshot snapshot = new();
    /// <summary>
    /// Text shown before either command completes; whichever command finishes last overwrites it.
    /// </summary>
    private string statusMessage = "Windows build/test remediation is local-only. The app never executes commands, packages, signs, installs, or contacts endpoints.";

    public WindowsBuildRemediationViewModel(
        IWindowsBuildRemediationService remediationService,
        IUtcClock clock)
    {
        this.remediationService = remediationService;
        this.clock = clock;
        LoadCommand = new AsyncRelayCommand(LoadAsync);
        WriteLocalSnapshotCommand = new AsyncRelayCommand(WriteLocalSnapshotAsync);
    }

    [Display(Name = "Load Command")]
    public IAsyncRelayCommand LoadCommand { get; }

    [Display(Name = "Write Local Snapshot Command")]
    public IAsyncRelayCommand WriteLocalSnapshotCommand { get; }

    [Display(Name = "Snapshot")]
    public WindowsBuildRemediationSnapshot Snapshot
    {
        get => snapshot;
        private set => SetProperty(ref snapshot, value);
    }

    [Display(Name = "Status Message")]
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    public async Task LoadAsync()
    {
        Snapshot = await remediationService.CreateSnapshotAsync(clock.UtcNow());
        StatusMessage = "Snapshot refreshed. Windows build, tests, WinUI manual smoke, MSIX packaging, signing, and clean-machine validation remain pending until externally run.";
    }

    public async Task WriteLocalSnapshotAsync()
    {
        Snapshot = await remediationService.WriteLocalSnapshotAsync(clock.UtcNow());
        // Reads LocalEvidencePath from the snapshot just assigned, so the message reflects what
        // the service returned.
        StatusMessage = $"Local remediation evidence written: {Snapshot.LocalEvidencePath}";
    }
}
