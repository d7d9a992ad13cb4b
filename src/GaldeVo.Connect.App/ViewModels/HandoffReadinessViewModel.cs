/*
 * Produces a local handoff readiness snapshot on demand and records in the audit log that it did
 * so. LoadAsync takes one timestamp from the injected clock and passes it to the readiness
 * service. It then publishes the resulting snapshot and appends an audit event stamped with the
 * same time, carrying the snapshot's public-site handoff status.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class HandoffReadinessViewModel : ViewModelBase
{
    private readonly IHandoffReadinessService handoffReadinessService;
    private readonly IAuditLog auditLog;
    private readonly IUtcClock clock;
    /// <summary>
    /// Starts as an empty snapshot so bindings have a value before the first load.
    /// </summary>
    private HandoffReadinessSnapshot snapshot = new();
    private string statusMessage = "Handoff readiness is local-only and does not fetch GaldeVo.com or localhost.";

    public HandoffReadinessViewModel(
        IHandoffReadinessService handoffReadinessService,
        IAuditLog auditLog,
        IUtcClock clock)
    {
        this.handoffReadinessService = handoffReadinessService;
        this.auditLog = auditLog;
        this.clock = clock;
        LoadCommand = new AsyncRelayCommand(LoadAsync);
    }

    [Display(Name = "Load Command")]
    public IAsyncRelayCommand LoadCommand { get; }

    [Display(Name = "Snapshot")]
    public HandoffReadinessSnapshot Snapshot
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
        // The clock is read once so the snapshot and its audit event share the same timestamp.
        var now = clock.UtcNow();
        var snapshot = await handoffReadinessService.CreateSnapshotAsync(now);
        // The snapshot is published before the audit append, so if appending fails the view shows
        // the new snapshot but StatusMessage keeps its earlier text.
        Snapshot = snapshot;
        await auditLog.AppendAsync(AuditEvent.Create(
            AuditEventType.HandoffReadinessSnapshotProduced,
            "GaldeVo Connect Handoff Readiness",
            now,
            details: new Dictionary<string, string>
            {
                ["publicSiteHandoffStatus"] = snapshot.PublicSiteHandoffStatus,
                ["detail"] = "Local-only readiness snapshot; no network or runtime check executed.",
            }));
        StatusMessage = "Snapshot refreshed locally. It does not prove Windows validation, signing, or public installer readiness.";
    }
}
