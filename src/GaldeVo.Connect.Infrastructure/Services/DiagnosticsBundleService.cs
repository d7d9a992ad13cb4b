/*
 * Collects the app's local diagnostic state from several services, redacts the audit log export,
 * and writes everything as one JSON document under the app data root's "diagnostics" folder, then
 * records an audit event for the export. CreateBundleAsync is the only entry point, and it runs as
 * a strict sequence: gather, serialize each section to hash it, build a manifest, write the file,
 * then append the audit entry. One timestamp read from the injected clock is shared by every
 * snapshot call, the file name, the manifest, the document and the audit event, so all parts of a
 * bundle agree on when it was made.
 */
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Text.Json;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Holds no mutable state of its own, so each call to CreateBundleAsync builds an independent
/// bundle from whatever the injected services return at that moment.
/// </summary>
public sealed class DiagnosticsBundleService : IDiagnosticsBundleService
{
    private readonly IDiagnosticsSnapshotService snapshotService;
    private readonly IAuditLog auditLog;
    private readonly IRedactionService redactionService;
    private readonly IAgentInboxService inboxService;
    private readonly IRequestRoomService requestRoomService;
    private readonly IShareCardService shareCardService;
    private readonly IHandoffReadinessService handoffReadinessService;
    private readonly IReleaseEvidenceService releaseEvidenceService;
    private readonly IWindowsBuildRemediationService windowsBuildRemediationService;
    private readonly ITrayStatusService trayStatusService;
    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;
    private readonly IUtcClock clock;

    /// <summary>
    /// Stores each dependency as given, with no null checks, so a missing service surfaces only
    /// when CreateBundleAsync first uses it.
    /// </summary>
    public DiagnosticsBundleService(
        IDiagnosticsSnapshotService snapshotService,
        IAuditLog auditLog,
        IRedactionService redactionService,
        IAgentInboxService inboxService,
        IRequestRoomService requestRoomService,
        IShareCardService shareCardService,
        IHandoffReadinessService handoffReadinessService,
        IReleaseEvidenceService releaseEvidenceService,
        IWindowsBuildRemediationService windowsBuildRemediationService,
        ITrayStatusService trayStatusService,
        IAppDataPathProvider pathProvider,
        IFileSystem fileSystem,
        IUtcClock clock)
    {
        this.snapshotService = snapshotService;
        this.auditLog = auditLog;
        this.redactionService = redactionService;
        this.inboxService = inboxService;
        this.requestRoomService = requestRoomService;
        this.shareCardService = shareCardService;
        this.handoffReadinessService = handoffReadinessService;
        this.releaseEvidenceService = releaseEvidenceService;
        this.windowsBuildRemediationService = windowsBuildRemediationService;
        this.trayStatusService = trayStatusService;
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
        this.clock = clock;
    }

    /// <summary>
    /// Sources are awaited one after another with the same token, and nothing is caught. If any
    /// source or the file write throws or is cancelled, the audit entry is not appended.
    /// </summary>
    public async Task<DiagnosticBundleResult> CreateBundleAsync(CancellationToken cancellationToken = default)
    {
        // Read once and passed to the snapshot services, so their snapshots carry the same time as
        // the bundle's file name and manifest.
        var createdUtc = clock.UtcNow();
        var snapshot = await snapshotService.CreateSnapshotAsync(cancellationToken).ConfigureAwait(false);
        // Materialized to List because the serializer metadata used below is for List types and
        // the export document stores these lists directly.
        var inboxRequests = (await inboxService.ListAllAsync(cancellationToken).ConfigureAwait(false)).ToList();
        var requestRooms = (await requestRoomService.ListAsync(cancellationToken).ConfigureAwait(false)).ToList();
        var trayStatus = await trayStatusService.GetSnapshotAsync(cancellationToken).ConfigureAwait(false);
        var shareableDemo = await shareCardService.GetFirstRunDemoSnapshotAsync(null, createdUtc, cancellationToken).ConfigureAwait(false);
        var handoffReadiness = await handoffReadinessService.CreateSnapshotAsync(createdUtc, cancellationToken).ConfigureAwait(false);
        var releaseEvidence = await releaseEvidenceService.CreateSnapshotAsync(createdUtc, cancellationToken).ConfigureAwait(false);
        var windowsBuildRemediation = await windowsBuildRemediationService.CreateSnapshotAsync(createdUtc, cancellationToken).ConfigureAwait(false);
        // Only the redacted string is hashed, embedded in the document and written out; the
        // unredacted export stays a temporary argument.
        var redactedAuditJson = redactionService.Redact(
            await auditLog.ExportJsonAsync(cancellationToken: cancellationToken).ConfigureAwait(false));

        // These per-section strings exist only to feed the manifest's Sha256 values; the bundle
        // file itself is written later by serializing the whole document object.
        var snapshotJson = JsonSerializer.Serialize(snapshot, GaldeVoJsonContext.Default.DiagnosticSnapshot);
        var inboxJson = JsonSerializer.Serialize(inboxRequests, GaldeVoJsonContext.Default.ListAgentInboxRequest);
        var requestRoomsJson = JsonSerializer.Serialize(requestRooms, GaldeVoJsonContext.Default.ListRequestRoomSnapshot);
        var shareableDemoJson = JsonSerializer.Serialize(shareableDemo, GaldeVoJsonContext.Default.FirstRunDemoSnapshot);
        var handoffReadinessJson = JsonSerializer.Serialize(handoffReadiness, GaldeVoJsonContext.Default.HandoffReadinessSnapshot);
        var releaseEvidenceJson = JsonSerializer.Serialize(releaseEvidence, GaldeVoJsonContext.Default.ReleaseEvidenceSnapshot);
        var windowsBuildRemediationJson = JsonSerializer.Serialize(windowsBuildRemediation, GaldeVoJsonContext.Default.WindowsBuildRemediationSnapshot);
        var trayStatusJson = JsonSerializer.Serialize(trayStatus, GaldeVoJsonContext.Default.TrayStatusSnapshot);
        // The "N" format gives 32 hex digits with no hyphens, so ids look like "bundle-" followed
        // by 32 characters; the id also becomes the audit event's requestId.
        var bundleId = $"bundle-{Guid.NewGuid():N}";
        // The timestamp has one-second resolution: a clock reading of 14:03:07 contributes
        // "140307" after the date. Two bundles created within the same second therefore resolve to
        // the same path.
        var fileName = $"galdevo-diagnostics-{createdUtc:yyyyMMddHHmmss}.json";
        var bundlePath = Path.Combine(pathProvider.GetRootDirectory(), "diagnostics", fileName);
        // IncludesSecrets is set to false here rather than derived from the content. The last two
        // file entries both hash windowsBuildRemediationJson, so they always carry the same
        // digest.
        var manifest = new DiagnosticBundleManifest
        {
            BundleId = bundleId,
            CreatedUtc = createdUtc,
            IncludesSecrets = false,
            SafetyBoundarySummary = "No live tunnel, no live MCP relay, no active OAuth polling, no private-network scan, no shell execution, no credential scraping, no real folder read, no real localhost fetch, no TCP IPC listener.",
            Files = [
                new DiagnosticBundleFile { RelativePath = "diagnostics-snapshot.json", Description = "Display-safe local readiness snapshot.", Sha256 = Sha256(snapshotJson) },
                new DiagnosticBundleFile { RelativePath = "audit-export.redacted.json", Description = "Redacted audit export payload.", Sha256 = Sha256(redactedAuditJson) },
                new DiagnosticBundleFile { RelativePath = "agent-inbox-history.redacted.json", Description = "Display-safe preview inbox history with mock decisions only.", Sha256 = Sha256(inboxJson) },
                new DiagnosticBundleFile { RelativePath = "request-rooms.redacted.json", Description = "Local-only request rooms with owner notes, clarification drafts, snoozes, and receipts.", Sha256 = Sha256(requestRoomsJson) },
                new DiagnosticBundleFile { RelativePath = "tray-status.json", Description = "Tray status projection showing runtime disabled state.", Sha256 = Sha256(trayStatusJson) },
                new DiagnosticBundleFile { RelativePath = "shareable-request-room-demo.json", Description = "Guided local demo readiness and share-card boundary evidence.", Sha256 = Sha256(shareableDemoJson) },
                new DiagnosticBundleFile { RelativePath = "handoff-readiness.json", Description = "Local-only public site handoff readiness snapshot.", Sha256 = Sha256(handoffReadinessJson) },
                new DiagnosticBundleFile { RelativePath = "release-evidence.local.json", Description = "Local Release Evidence Center snapshot with validation command plan and disabled-runtime boundary.", Sha256 = Sha256(releaseEvidenceJson) },
                new DiagnosticBundleFile { RelativePath = "windows-build-remediation.local.json", Description = "Local Phase 2.9 Windows build/test remediation and WinUI validation checklist snapshot.", Sha256 = Sha256(windowsBuildRemediationJson) },
                new DiagnosticBundleFile { RelativePath = "windows-build-remediation.json", Description = "Phase 2.9 Windows build/test remediation and critical WinUI route stabilization snapshot.", Sha256 = Sha256(windowsBuildRemediationJson) }
            ]
        };

        // The manifest and every gathered object are embedded together. RedactedAuditJson is a
        // string property, so it is written as an escaped JSON string rather than as nested
        // objects.
        var document = new DiagnosticBundleExportDocument
        {
            Manifest = manifest,
            Snapshot = snapshot,
            RedactedAuditJson = redactedAuditJson,
            AgentInboxRequests = inboxRequests,
            TrayStatus = trayStatus,
            RequestRooms = requestRooms,
            ShareableDemoReadiness = shareableDemo,
            HandoffReadiness = handoffReadiness,
            ReleaseEvidence = releaseEvidence,
            WindowsBuildRemediation = windowsBuildRemediation,
            GeneratedAtUtc = createdUtc
        };

        // The stream is disposed only when the method returns, which is after the audit append
        // below.
        await using var stream = fileSystem.OpenCreate(bundlePath);
        await JsonSerializer.SerializeAsync(stream, document, GaldeVoJsonContext.Default.DiagnosticBundleExportDocument, cancellationToken).ConfigureAwait(false);
        // The explicit flush pushes the serialized bytes to the file before the audit event claims
        // that the export happened.
        await stream.FlushAsync(cancellationToken).ConfigureAwait(false);

        // Reached only after the write and flush succeed. The detail flags are fixed strings and
        // mirror the sections added unconditionally above, not checks on their content.
        await auditLog.AppendAsync(AuditEvent.Create(
            AuditEventType.DiagnosticsExported,
            "GaldeVo Connect Diagnostics",
            createdUtc,
            requestId: bundleId,
            details: new Dictionary<string, string>
            {
                ["reason"] = "Redacted before diagnostics bundle export.",
                ["bundleId"] = bundleId,
                ["fileName"] = fileName,
                ["includesSecrets"] = "false",
                ["agentInboxIncluded"] = "true",
                ["trayStatusIncluded"] = "true",
                ["requestRoomsIncluded"] = "true",
                ["shareableDemoIncluded"] = "true",
                ["handoffReadinessIncluded"] = "true",
                ["releaseEvidenceIncluded"] = "true",
                ["windowsBuildRemediationIncluded"] = "true"
            }), cancellationToken).ConfigureAwait(false);

        // Gives callers the written path plus the manifest and snapshot; the other sections are
        // available only in the written file.
        return new DiagnosticBundleResult { BundlePath = bundlePath, Manifest = manifest, Snapshot = snapshot };
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of the text and renders the 32-byte digest as 64 lower-case hex
    /// characters, the form stored in each manifest entry.
    /// </summary>
    private static string Sha256(string text)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
}
