using System.Globalization;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Describes how the desktop app stands toward the SOLVELIA Talisman hub: it reads local evidence
/// only, never syncs with the hub, touches its database or credentials, or changes protected
/// anchors. The only file it writes is its own local snapshot.
/// </summary>
public sealed class SolveliaTalismanClientBoundaryService : ISolveliaTalismanClientBoundaryService
{
    public const string LocalSnapshotFileName = "solvelia-talisman-client-boundary.local.json";

    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;
    private readonly IAuditLog auditLog;

    public SolveliaTalismanClientBoundaryService(IAppDataPathProvider pathProvider, IFileSystem fileSystem, IAuditLog auditLog)
    {
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
        this.auditLog = auditLog;
    }

    public Task<SolveliaTalismanDesktopAlignmentSnapshot> CreateSnapshotAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        // SnapshotId is formatted from the clock fields this value carries. A non-zero offset
        // would give an id that does not match the UTC instant, so only UTC values are accepted.
        if (generatedUtc.Offset != TimeSpan.Zero)
        {
            throw new ArgumentException("Talisman snapshot timestamps must use UTC offsets.", nameof(generatedUtc));
        }

        // Anchors are rebuilt from a fresh boundary on every call. The snapshot therefore always
        // lists the boundary's current protected paths, in the boundary's order.
        var boundary = new SolveliaMemoryPackageBoundary();
        // Every anchor reports runtime and desktop writes as not allowed. IsPackaged holds only
        // when the path is in the required package file list. HandlingNote is empty when no
        // requirement names the path.
        var anchors = boundary.ProtectedAnchorPaths.Select(path => new SolveliaTalismanProtectedAnchorSnapshot
        {
            AnchorType = Path.GetFileNameWithoutExtension(path),
            ArtifactPath = path,
            IsPackaged = boundary.RequiredForAllGaldeVoDesktopPackageFiles.Contains(path),
            SourceLane = "SOLVELIA memory package",
            RuntimeWriteAllowed = false,
            DesktopDirectMutationAllowed = false,
            HandlingNote = boundary.PackageFileRequirements.FirstOrDefault(requirement => requirement.Path == path)?.ManagementNotes ?? string.Empty
        }).ToList();
        // The work is synchronous and the token is not observed. The id has second precision, so
        // two snapshots generated within the same second share an id, for example
        // talisman-YYYYMMDD093015 for 09:30:15.
        return Task.FromResult(new SolveliaTalismanDesktopAlignmentSnapshot
        {
            SnapshotId = $"talisman-{generatedUtc.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)}",
            GeneratedUtc = generatedUtc,
            ProtectedAnchors = anchors,
            DoesNotClaim =
            [
                "Hub sync", "MySQL connection", "SOLVELIA token validation", "wp-admin access",
                "Protected-anchor mutation", "Command execution", "Runtime safety certification", "Inferred human approval"
            ],
            StatusSummary = $"Local boundary snapshot with {anchors.Count} protected anchor(s); the hub is not contacted.",
            RuntimeBoundarySummary = "Memory anchors are packaged evidence only; they grant no runtime, command, network or write authority.",
            NextSafeAction = "Review the snapshot, then run any hub sync from the connector outside the desktop app."
        });
    }

    public async Task<SolveliaTalismanDesktopAlignmentSnapshot> WriteLocalSnapshotAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        var path = pathProvider.GetFilePath(LocalSnapshotFileName);
        // The UTC check in CreateSnapshotAsync throws before any file is written or any audit
        // entry is appended. LocalEvidencePath is set on the copy that is both stored and
        // returned.
        var snapshot = await CreateSnapshotAsync(generatedUtc, cancellationToken).ConfigureAwait(false) with { LocalEvidencePath = path };
        // The write is awaited before the audit append, so a failed write propagates and leaves no
        // audit entry.
        await new AtomicJsonFileStore<SolveliaTalismanDesktopAlignmentSnapshot>(fileSystem, GaldeVoJsonContext.Default.SolveliaTalismanDesktopAlignmentSnapshot, () => new())
            .WriteAsync(path, snapshot, cancellationToken)
            .ConfigureAwait(false);
        // The details hold only the snapshot id and the bare file name, not the app-data path.
        await auditLog.AppendAsync(
                AuditEvent.Create(
                    AuditEventType.PreviewSolveliaTalismanClientBoundarySnapshotGenerated,
                    "GaldeVo Connect",
                    generatedUtc,
                    scopeSummary: "Wrote the local SOLVELIA Talisman client boundary snapshot.",
                    details: new Dictionary<string, string> { ["snapshotId"] = snapshot.SnapshotId, ["fileName"] = LocalSnapshotFileName }),
                cancellationToken)
            .ConfigureAwait(false);
        return snapshot;
    }
}
