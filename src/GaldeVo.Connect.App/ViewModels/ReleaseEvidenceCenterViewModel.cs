/*
 * Holds a release-evidence snapshot and a Windows build remediation snapshot, refreshed or written
 * through three async commands. Each method takes one clock reading and passes it to both
 * services, so the two snapshots share a timestamp. The two write actions mirror each other: one
 * writes release evidence and re-creates the remediation snapshot, and the other writes the
 * remediation log and re-creates the release snapshot. The status message then reports the path of
 * whatever was written.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class ReleaseEvidenceCenterViewModel : ViewModelBase
{
    private readonly IReleaseEvidenceService releaseEvidenceService;
    private readonly IWindowsBuildRemediationService windowsBuildRemediationService;
    private readonly IUtcClock clock;
    private ReleaseEvidenceSnapshot snapshot = new();
    private WindowsBuildRemediationSnapshot remediationSnapshot = new();
    private string statusMessage = "Release Evidence Center is local-only. It does not execute validation commands, install packages, or contact a network endpoint.";

    public ReleaseEvidenceCenterViewModel(
        IReleaseEvidenceService releaseEvidenceService,
        IWindowsBuildRemediationService windowsBuildRemediationService,
        IUtcClock clock)
    {
        this.releaseEvidenceService = releaseEvidenceService;
        this.windowsBuildRemediationService = windowsBuildRemediationService;
        this.clock = clock;
        // Each command wraps a public method. With default options the toolkit stops the same
        // command from running again while its task is pending.
        LoadCommand = new AsyncRelayCommand(LoadAsync);
        GenerateLocalEvidenceCommand = new AsyncRelayCommand(GenerateLocalEvidenceAsync);
        WritePhase29ValidationLogCommand = new AsyncRelayCommand(WritePhase29ValidationLogAsync);
    }

    [Display(Name = "Load Command")]
    public IAsyncRelayCommand LoadCommand { get; }

    [Display(Name = "Generate Local Evidence Command")]
    public IAsyncRelayCommand GenerateLocalEvidenceCommand { get; }

    [Display(Name = "Write Phase 29 Validation Log Command")]
    public IAsyncRelayCommand WritePhase29ValidationLogCommand { get; }

    [Display(Name = "Snapshot")]
    public ReleaseEvidenceSnapshot Snapshot
    {
        get => snapshot;
        private set => SetProperty(ref snapshot, value);
    }

    [Display(Name = "Remediation Snapshot")]
    public WindowsBuildRemediationSnapshot RemediationSnapshot
    {
        get => remediationSnapshot;
        private set => SetProperty(ref remediationSnapshot, value);
    }

    [Display(Name = "Status Message")]
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    public async Task LoadAsync()
    {
        var now = clock.UtcNow();
        // Plain await captures the context just as the explicit ConfigureAwait(true) below does.
        // The calls run one after another: release evidence first, then remediation.
        Snapshot = await releaseEvidenceService.CreateSnapshotAsync(now);
        RemediationSnapshot = await windowsBuildRemediationService.CreateSnapshotAsync(now);
        StatusMessage = "Snapshot refreshed locally. Windows build, tests, packaging, signing, clean-machine validation, and WinUI manual smoke remain pending unless separately recorded.";
    }

    public async Task GenerateLocalEvidenceAsync()
    {
        var now = clock.UtcNow();
        // The returned snapshot supplies the LocalEvidencePath shown in the status message.
        Snapshot = await releaseEvidenceService.WriteLocalEvidenceAsync(now);
        // The remediation snapshot is only re-created, not written, so both properties reflect the
        // same clock reading.
        RemediationSnapshot = await windowsBuildRemediationService.CreateSnapshotAsync(now);
        StatusMessage = $"Local evidence written: {Snapshot.LocalEvidencePath}";
    }

    public async Task WritePhase29ValidationLogAsync()
    {
        var now = clock.UtcNow();
        // Here the order is reversed: the remediation log is written first, then the release
        // snapshot is re-created with the same timestamp.
        RemediationSnapshot = await windowsBuildRemediationService.WriteLocalSnapshotAsync(now).ConfigureAwait(true);
        Snapshot = await releaseEvidenceService.CreateSnapshotAsync(now).ConfigureAwait(true);
        // The path comes from the remediation snapshot, not from Snapshot, because only the
        // remediation service wrote a file in this method.
        StatusMessage = $"Local Phase 2.9 remediation log written: {RemediationSnapshot.LocalEvidencePath}";
    }
}
