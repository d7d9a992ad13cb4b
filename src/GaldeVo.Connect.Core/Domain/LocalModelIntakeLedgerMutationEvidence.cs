/*
 * Defines two immutable evidence records for local model intake: one describes how a single
 * candidate artifact was classified, and the other lists the paths covered by cleanup. The cleanup
 * record is built through Create, which passes each path list through NormalizePaths and sets
 * runtime execution to false. Its counts are computed from those lists rather than stored. A
 * candidate disposition defaults to a Blocked decision, with activation and runtime execution both
 * off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain
{
    public sealed record LocalModelIntakeLedgerCandidateDisposition
    {
        [Display(Name = "Name")]
        public string Name { get; init; } = string.Empty;

        [Display(Name = "Relative Path")]
        public string RelativePath { get; init; } = string.Empty;

        [Display(Name = "Is Directory")]
        public bool IsDirectory { get; init; }

        [Display(Name = "Format")]
        public LocalModelArtifactFormat Format { get; init; }

        /// <summary>
        /// The Blocked default means a disposition built without an explicit decision reads as
        /// blocked, not admitted.
        /// </summary>
        [Display(Name = "Decision")]
        public LocalModelIntakeDecision Decision { get; init; } = LocalModelIntakeDecision.Blocked;

        [Display(Name = "Disposition")]
        public LocalModelIntakeDispositionKind Disposition { get; init; }

        /// <summary>
        /// Nullable, so a candidate without a registry status stays null instead of taking the
        /// enum's default value.
        /// </summary>
        [Display(Name = "Registry Status")]
        public LocalModelRegistryStatus? RegistryStatus { get; init; }

        [Display(Name = "Entry ID")]
        public string EntryId { get; init; } = string.Empty;

        [Display(Name = "SHA 256")]
        public string Sha256 { get; init; } = string.Empty;

        [Display(Name = "Activation Allowed")]
        public bool ActivationAllowed { get; init; }

        [Display(Name = "Runtime Execution Allowed")]
        public bool RuntimeExecutionAllowed { get; init; }

        [Display(Name = "Findings")]
        public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
    }

    public sealed record LocalModelIntakeCleanupEvidence
    {
        [Display(Name = "Artifact Relative Paths")]
        public IReadOnlyList<string> ArtifactRelativePaths { get; init; } = Array.Empty<string>();

        [Display(Name = "File Relative Paths")]
        public IReadOnlyList<string> FileRelativePaths { get; init; } = Array.Empty<string>();

        [Display(Name = "Package Directory Relative Paths")]
        public IReadOnlyList<string> PackageDirectoryRelativePaths { get; init; } = Array.Empty<string>();

        [Display(Name = "Runtime Execution Allowed")]
        public bool RuntimeExecutionAllowed { get; init; }

        /// <summary>
        /// Because an initializer could set a list to null, the ?. and ?? 0 guard the count, so a
        /// null ArtifactRelativePaths gives 0 instead of throwing.
        /// </summary>
        [Display(Name = "Artifact Count")]
        public int ArtifactCount => ArtifactRelativePaths?.Count ?? 0;

        [Display(Name = "File Count")]
        public int FileCount => FileRelativePaths?.Count ?? 0;

        [Display(Name = "Package Directory Count")]
        public int PackageDirectoryCount => PackageDirectoryRelativePaths?.Count ?? 0;

        /// <summary>
        /// Package directories are optional, and a null value becomes an empty list before
        /// normalization.
        /// </summary>
        public static LocalModelIntakeCleanupEvidence Create(
            IEnumerable<string> artifactRelativePaths,
            IEnumerable<string> fileRelativePaths,
            IEnumerable<string>? packageDirectoryRelativePaths = null)
        {
            return new LocalModelIntakeCleanupEvidence
            {
                ArtifactRelativePaths = NormalizePaths(artifactRelativePaths),
                FileRelativePaths = NormalizePaths(fileRelativePaths),
                PackageDirectoryRelativePaths = NormalizePaths(packageDirectoryRelativePaths ?? Array.Empty<string>()),
                RuntimeExecutionAllowed = false
            };
        }

        /// <summary>
        /// Drops null, empty and whitespace entries, trims the rest, removes duplicates that differ
        /// only in case (keeping the first) and sorts case-insensitively. For example, [" b/x ",
        /// "A/y", "a/Y", ""] becomes ["A/y", "b/x"].
        /// </summary>
        private static IReadOnlyList<string> NormalizePaths(IEnumerable<string> paths)
        {
            var normalized = new List<string>();
            normalized.AddRange(paths
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .Select(path => path.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(path => path, StringComparer.OrdinalIgnoreCase));

            // AsReadOnly wraps the list, so callers cannot cast the result back to List and change
            // it.
            return normalized.AsReadOnly();
        }
    }
}
