/*
 * Scans the app-local intake directory into a snapshot of classified candidates, and decides
 * whether an intake file can reuse a verified stored snapshot from the registry.
 * CreateSnapshotAsync ensures the directory exists, lists its subfolders and files, classifies
 * each one against a boundary path, and returns the candidates sorted by relative path. If listing
 * fails, the snapshot holds a single blocked candidate for the directory itself.
 * ProcessIntakeFileCandidateAsync returns null as soon as any reuse check fails.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Text.Json;
using SOLVELIA.LmRuntime.Gguf;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
namespace GaldeVo.Connect.Infrastructure.Services
{
    public sealed partial class LocalModelIntakeService : ILocalModelIntakeService
    {
        private enum ContentAddressedSnapshotCommitFileKind
        {
            Artifact,
            LicenseSidecar,
            InventorySidecar,
            AssociatedArtifact
        }

        private enum LocalModelActivationReadinessKind
        {
            Ready,
            PolicyBlocked,
            RepairRequired
        }

        private enum LocalModelFolderIntakeAction
        {
            Discovery,
            Stage,
            Review
        }

        private enum LocalModelIntakePackageFindingKind
        {
            ProviderFolder,
            ReparsePointFolder,
            SourceRepository,
            NestedFolders,
            EmptyFolder,
            UnreadableFolder,
            PendingWriteFiles,
            HardBlockedFiles,
            ReparsePointFiles,
            MissingModelArtifact,
            MissingRequiredSidecars,
            MultipleModelArtifacts,
            SelectedModelArtifactNotFound,
            SplitModelArtifacts,
            ProjectionCompanionArtifacts,
            UnsupportedPackageFiles,
            RejectedSidecarContent,
            RuntimeCompatibilityBlocked
        }

        public async Task<LocalModelIntakeSnapshot> CreateSnapshotAsync(CancellationToken cancellationToken, DateTimeOffset generatedUtc)
        {
            string intakeDirectory = this.GetIntakeDirectory();
            // Created before listing, so an intake directory that is absent on first use is listed
            // as empty.
            fileSystem.CreateDirectory(intakeDirectory);
            // The full intake path, with a trailing separator, is handed to every classifier call
            // as the containment boundary.
            string boundaryPath = EnsureTrailingSeparator(Path.GetFullPath(intakeDirectory));
            List<LocalModelIntakeCandidate> discoveredCandidates = new List<LocalModelIntakeCandidate>();
            IReadOnlyList<string> directories;
            IReadOnlyList<string> files;
            try
            {
                directories = fileSystem.ListDirectories(intakeDirectory);
                files = fileSystem.ListFiles(intakeDirectory, "*");
            }
            catch (Exception ex) when (IsFileSystemEnumerationException(ex))
            {
                // Only exceptions accepted by IsFileSystemEnumerationException reach this point;
                // any other exception propagates. The separators are trimmed so that a path ending
                // in a separator still yields its folder name, and "Intake" is used if the name
                // comes back null.
                discoveredCandidates.Add(new LocalModelIntakeCandidate
                {
                    Name = Path.GetFileName(intakeDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)) ?? "Intake",
                    RelativePath = ".",
                    IsDirectory = true,
                    Format = LocalModelArtifactFormat.Unknown,
                    Decision = LocalModelIntakeDecision.Blocked,
                    ActivationAllowed = false,
                    RuntimeExecutionAllowed = false,
                    Findings = new ReadOnlyCollection<string>(["Model intake scan blocked: app-local intake directory could not be enumerated."])
                });
                // This early snapshot returns the unsorted one-item list directly and skips the
                // ordering step below.
                return new LocalModelIntakeSnapshot
                {
                    GeneratedUtc = generatedUtc,
                    IntakeDirectory = intakeDirectory,
                    Boundary = Boundary,
                    Candidates = discoveredCandidates
                };
            }
            // Subfolders are classified first and can add several candidates each, while each file
            // adds exactly one. Cancellation is checked before every entry, so a cancelled scan
            // returns no partial snapshot.
            foreach (string path in directories)
            {
                cancellationToken.ThrowIfCancellationRequested();
                discoveredCandidates.AddRange(await this.ClassifyDirectoryAsync(boundaryPath, path, cancellationToken).ConfigureAwait(false));
            }
            foreach (string filePath in files)
            {
                cancellationToken.ThrowIfCancellationRequested();
                discoveredCandidates.Add(await this.ClassifyFileAsync(boundaryPath, filePath, cancellationToken).ConfigureAwait(false));
            }

            LocalModelIntakeSnapshot result = new LocalModelIntakeSnapshot
            {
                GeneratedUtc = generatedUtc,
                IntakeDirectory = intakeDirectory,
                Boundary = Boundary
            };
            // Sorting by relative path with an ordinal, case-insensitive comparer makes the order
            // independent of enumeration order and of letter case; for example, "a.gguf" sorts
            // before "B" regardless of which was listed first.
            result = result with { Candidates = new ReadOnlyCollection<LocalModelIntakeCandidate>(new List<LocalModelIntakeCandidate>(discoveredCandidates.OrderBy(candidate => candidate.RelativePath, StringComparer.OrdinalIgnoreCase))) };
            return result;
        }
        private async Task<LocalModelIntakeCandidateProcessingOutcome> ProcessIntakeFileCandidateAsync(LocalModelIntakeCandidate candidate, IReadOnlyDictionary<string, LocalModelRegistryEntry> entries, LocalModelIntakeCandidateSource source, CancellationToken cancellationToken, DateTimeOffset generatedUtc)
        {
            // Reuse needs four things: a non-blank candidate hash, a registry entry under the key
            // "sha256:" plus that hash, a status that counts as a verified stored snapshot, and
            // the entry's hash equal to the candidate's, ignoring case.
            if (string.IsNullOrWhiteSpace(candidate.Sha256) || !entries.TryGetValue("sha256:" + candidate.Sha256, out LocalModelRegistryEntry entry) || !LocalModelRegistryStatusRules.HasVerifiedStoredSnapshot(entry.Status) || !string.Equals(entry.Sha256, candidate.Sha256, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            // The counts must agree; for example, one associated path at the source against two
            // stored associated artifacts rules out reuse.
            if (source.AssociatedArtifactPaths.Count != entry.AssociatedArtifacts.Count)
            {
                return null;
            }
            LocalModelSourceSidecarEvidence localModelSourceSidecarEvidence = await this.TryReadSourceSidecarEvidenceAsync(source, cancellationToken).ConfigureAwait(false);
            if (localModelSourceSidecarEvidence is null)
            {
                return null;
            }
            // The comparison is told whether the entry has complete stored snapshot evidence, and
            // that evidence determines whether the stored snapshot can be resolved at all.
            LocalModelSourceSidecarMatchEvidence localModelSourceSidecarMatchEvidence = localModelSourceSidecarEvidence.CompareWith(entry, LocalModelIntakeService.HasCompleteStoredSnapshotEvidence(entry));
            if (!localModelSourceSidecarMatchEvidence.CanResolveStoredSnapshot)
            {
                return null;
            }
            // The stored snapshot is revalidated here, and an unhealthy result rules out reuse
            // even when the sidecars match.
            LocalModelStoredSnapshotEvidenceHealth localModelStoredSnapshotEvidenceHealth = await this.ValidateStoredSnapshotAsync(entry, cancellationToken).ConfigureAwait(false);
            if (!localModelStoredSnapshotEvidenceHealth.IsHealthy)
            {
                return null;
            }
            // On a full match, the existing entry is reused with the new source path, and runtime
            // execution is forced off. Its findings are kept in order: the entry's own findings,
            // then the health findings, then the reuse note, with exact duplicates dropped.
            if (localModelSourceSidecarMatchEvidence.MatchesStoredSnapshot)
            {
                LocalModelRegistryEntry localModelRegistryEntry = entry with
                {
                    SourceRelativePath = candidate.RelativePath,
                    RuntimeExecutionAllowed = false
                };
                List<string> findings = new List<string>();
                findings.AddRange(entry.Findings.Concat(localModelStoredSnapshotEvidenceHealth.Findings).Concat(new ReadOnlyCollection<string>(["Intake candidate already had a matching immutable stored snapshot; verifier processing was skipped."])).Distinct(StringComparer.Ordinal));
                localModelRegistryEntry = localModelRegistryEntry with { Findings = new ReadOnlyCollection<string>(findings) };
                return LocalModelIntakeCandidateProcessingOutcome.AlreadyStored(localModelRegistryEntry);
            }
            // The snapshot can be resolved but differs from the sidecars, so a fresh Recorded
            // entry is built from the candidate instead. It keeps the stored entry's license id,
            // revision and hardware fit, and it carries the conflict findings.
            IReadOnlyList<string> structuredMetadataConflictFindings = localModelSourceSidecarMatchEvidence.CreateConflictFindings();
            return LocalModelIntakeCandidateProcessingOutcome.Processed(CreateRegistryEntry(candidate, generatedUtc, LocalModelRegistryStatus.Recorded, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, entry.LicenseId, entry.Revision, entry.HardwareFit, structuredMetadataConflictFindings, null, null), false, false, false);
        }
    }
}
