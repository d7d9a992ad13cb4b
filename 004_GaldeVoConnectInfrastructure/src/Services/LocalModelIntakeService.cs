using System.IO;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed partial class LocalModelIntakeService : ILocalModelIntakeService
{
    private sealed partial record ContentAddressedSnapshotCommit;

    private sealed record ContentAddressedSnapshotSourceEvidence(
        string Sha256,
        long SizeBytes);

    private sealed record LocalModelFileEvidenceSnapshot(
        bool Exists,
        long Length,
        DateTime LastWriteTimeUtc)
    {
        /// <summary>
        /// Length is read only for an existing file because FileInfo.Length throws for a missing
        /// one. A missing file records length 0.
        /// </summary>
        public static LocalModelFileEvidenceSnapshot From(FileInfo fileInfo) =>
            new(
                fileInfo.Exists,
                fileInfo.Exists ? fileInfo.Length : 0,
                fileInfo.LastWriteTimeUtc);

        /// <summary>
        /// Stable only when the file exists both times and neither length nor last write time moved
        /// between the two snapshots. A file missing on either side never counts as stable.
        /// </summary>
        public static bool IsStable(LocalModelFileEvidenceSnapshot before, LocalModelFileEvidenceSnapshot after) =>
            before.Exists &&
            after.Exists &&
            before.Length == after.Length &&
            before.LastWriteTimeUtc == after.LastWriteTimeUtc;
    }

    private sealed record ContentAddressedSnapshotCommitPlan(
        ContentAddressedSnapshotPaths Paths,
        ContentAddressedSnapshotCommitFile Artifact,
        ContentAddressedSnapshotCommitFile LicenseSidecar,
        ContentAddressedSnapshotCommitFile InventorySidecar,
        IReadOnlyList<ContentAddressedSnapshotCommitFile> AssociatedArtifacts)
    {
        /// <summary>
        /// Order is fixed: artifact, license sidecar, inventory sidecar, then associated artifacts
        /// in their given order.
        /// </summary>
        public IReadOnlyList<ContentAddressedSnapshotCommitFile> Files =>
            [Artifact, LicenseSidecar, InventorySidecar, .. AssociatedArtifacts];

        /// <summary>
        /// Stored paths become relative to rootDirectory. For example, root "/store" and stored
        /// path "/store/ab/model.bin" give "ab/model.bin".
        /// </summary>
        public ContentAddressedSnapshotCommit ToCommit(string rootDirectory)
        {
            var artifactRelativePath = Path.GetRelativePath(rootDirectory, Artifact.StoredPath);
            var licenseRelativePath = Path.GetRelativePath(rootDirectory, LicenseSidecar.StoredPath);
            var licenseSha256 = LicenseSidecar.Sha256;
            var inventoryRelativePath = Path.GetRelativePath(rootDirectory, InventorySidecar.StoredPath);
            var inventorySha256 = InventorySidecar.Sha256;
            var associatedArtifacts = new List<LocalModelAssociatedArtifact>();
            associatedArtifacts.AddRange(AssociatedArtifacts.Select(file => new LocalModelAssociatedArtifact
            {
                FileName = Path.GetFileName(file.StoredPath) ?? string.Empty,
                Role = file.Role,
                StoredRelativePath = Path.GetRelativePath(rootDirectory, file.StoredPath),
                Sha256 = file.Sha256,
                SizeBytes = file.SizeBytes
            }));

            return new ContentAddressedSnapshotCommit(
                artifactRelativePath,
                licenseRelativePath,
                licenseSha256,
                inventoryRelativePath,
                inventorySha256,
                associatedArtifacts);
        }
    }

    /// <summary>
    /// Role stays empty unless set, and it is only carried into associated artifact entries.
    /// </summary>
    private sealed record ContentAddressedSnapshotCommitFile(
        ContentAddressedSnapshotCommitFileKind Kind,
        string SourcePath,
        string StagedPath,
        string StoredPath,
        string Sha256,
        long SizeBytes,
        string Role = "")
    {
        public string EvidenceLabel => GetEvidenceLabel(Kind);

        /// <summary>
        /// Any kind outside the four known ones falls back to the generic "stored file" label.
        /// </summary>
        public static string GetEvidenceLabel(ContentAddressedSnapshotCommitFileKind kind) =>
            kind switch
            {
                ContentAddressedSnapshotCommitFileKind.Artifact => "stored artifact",
                ContentAddressedSnapshotCommitFileKind.LicenseSidecar => "stored license sidecar",
                ContentAddressedSnapshotCommitFileKind.InventorySidecar => "stored inventory sidecar",
                ContentAddressedSnapshotCommitFileKind.AssociatedArtifact => "stored associated artifact",
                _ => "stored file"
            };
    }

    private sealed class ContentAddressedSnapshotCommitException : InvalidOperationException
    {
        private ContentAddressedSnapshotCommitException(string message, IReadOnlyList<string> findings)
            : base(message)
        {
            Findings = findings;
        }

        public IReadOnlyList<string> Findings { get; }

        public static ContentAddressedSnapshotCommitException ExistingImmutableDestinationMismatch(ContentAddressedSnapshotCommitFile file) =>
            Create(
                $"existing {file.EvidenceLabel} hash mismatch",
                $"existing {file.EvidenceLabel} hash did not match the incoming verified SHA-256.");

        public static ContentAddressedSnapshotCommitException StagedHashMismatch(ContentAddressedSnapshotCommitFile file) =>
            Create(
                $"staged {file.EvidenceLabel} hash mismatch",
                $"staged {file.EvidenceLabel} hash did not match the incoming verified SHA-256.");

        public static ContentAddressedSnapshotCommitException SourceEvidenceChanged(string evidenceLabel) =>
            Create(
                $"source {evidenceLabel} evidence changed",
                $"source {evidenceLabel} changed while SHA-256 evidence was being created.");

        public static ContentAddressedSnapshotCommitException SourceHashMismatch(string evidenceLabel) =>
            Create(
                $"source {evidenceLabel} hash mismatch",
                $"source {evidenceLabel} hash did not match the verified intake candidate SHA-256.");

        public static ContentAddressedSnapshotCommitException SourceSizeMismatch(string evidenceLabel) =>
            Create(
                $"source {evidenceLabel} size mismatch",
                $"source {evidenceLabel} size did not match the verified intake candidate byte count.");

        /// <summary>
        /// Every failure carries the same three findings in this order: the blocked step with the
        /// short message, the detailed finding, then the note that registry activation state was
        /// preserved.
        /// </summary>
        private static ContentAddressedSnapshotCommitException Create(string message, string finding) =>
            new(
                message,
                [
                    $"Processing blocked: content-addressed storage commit failed ({message}).",
                    $"Content-addressed commit blocked: {finding}",
                    "Registry activation state was preserved; restaged intake candidate remains for review."
                ]);
    }

    /// <summary>
    /// Holds the final paths this commit created, so a failed commit can undo its own writes and
    /// leave the active registry state as it was.
    /// </summary>
    private sealed class ContentAddressedSnapshotRollbackTracker
    {
        private readonly List<string> createdFinalPaths = [];

        public IReadOnlyList<string> CreatedFinalPaths => createdFinalPaths;

        public void TrackCreatedFinalPath(string path)
        {
            createdFinalPaths.Add(path);
        }

        public void Rollback(IFileSystem fileSystem)
        {
            // Deletes newest first, the reverse of creation order. Only paths tracked as newly
            // created are removed, so destinations that already held the same content stay in
            // place.
            foreach (var path in createdFinalPaths.AsEnumerable().Reverse())
            {
                fileSystem.DeleteFile(path);
            }
        }
    }
}
