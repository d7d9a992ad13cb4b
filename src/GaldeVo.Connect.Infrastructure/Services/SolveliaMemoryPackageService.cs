/*
 * Validates a SOLVELIA memory package held as a ZIP archive and a JSON manifest, and reports every
 * problem as a plain-text finding rather than throwing. Each archive entry path is canonicalized,
 * checked against the accepted package roots and its extension is checked. Accepted entries
 * collect in a per-archive accumulator that rejects duplicate paths, enforces file-count and size
 * limits, and falls back to a baseline required-file check when no manifest inventory was
 * inspected. Manifest rules check a UTC timestamp, required boolean values and required object
 * fields, and each reports through a callback on the shared validation context.
 */
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed partial class SolveliaMemoryPackageService : ISolveliaMemoryPackageService
{
    private sealed partial record SolveliaManifestUtcTimestampRequirement
    {
        /// <summary>
        /// Reads the field named by FieldName as a string and parses it with the invariant culture.
        /// AssumeUniversal treats a value with no offset as UTC, so it passes, while any explicit
        /// non-zero offset such as +02:00 fails the offset check below.
        /// </summary>
        public void Validate(JsonElement root, SolveliaManifestValidationContext validation)
        {
            // A missing field, an unparsable string and a non-UTC offset all take this branch and
            // add the same single finding.
            if (!DateTimeOffset.TryParse(
                    ReadString(root, FieldName),
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal,
                    out var parsed)
                || parsed.Offset != TimeSpan.Zero)
            {
                AddFinding(validation);
            }
        }
    }

    /// <summary>
    /// Pairs a manifest field with the exact boolean it must hold and the context callback that
    /// records the finding when it does not.
    /// </summary>
    private sealed record SolveliaManifestBooleanEvidenceRequirement(
        string FieldName,
        bool RequiredValue,
        Action<SolveliaManifestValidationContext> AddFinding)
    {
        /// <summary>
        /// The manifest must state that its integrity inventory is closed, meaning inventoryClosed
        /// is exactly true.
        /// </summary>
        public static SolveliaManifestBooleanEvidenceRequirement IntegrityInventoryClosed()
        {
            return new SolveliaManifestBooleanEvidenceRequirement(
                "inventoryClosed",
                true,
                validation => validation.AddIntegrityInventoryClosed());
        }

        /// <summary>
        /// The lambda captures fieldName, so each disabled-boundary finding names the field that
        /// failed.
        /// </summary>
        public static SolveliaManifestBooleanEvidenceRequirement SupportBoundaryDisabled(string fieldName)
        {
            return new SolveliaManifestBooleanEvidenceRequirement(
                fieldName,
                false,
                validation => validation.AddSupportBoundaryFalse(fieldName));
        }

        /// <summary>
        /// A missing field, a non-boolean kind such as the string "true" or the number 1, and a
        /// boolean of the wrong value are all treated alike.
        /// </summary>
        public void Validate(JsonElement root, SolveliaManifestValidationContext validation)
        {
            // The ValueKind test must come before GetBoolean, because GetBoolean throws for any
            // kind other than True or False.
            if (!root.TryGetProperty(FieldName, out var value) ||
                value.ValueKind is not (JsonValueKind.False or JsonValueKind.True) ||
                value.GetBoolean() != RequiredValue)
            {
                AddFinding(validation);
            }
        }
    }

    private static class SolveliaManifestObjectFieldValidator
    {
        /// <summary>
        /// On success it returns the object element itself, so the caller can read nested fields
        /// without looking it up again.
        /// </summary>
        public static SolveliaManifestObjectFieldValidation ValidateRequired(
            JsonElement root,
            string fieldName,
            SolveliaManifestValidationContext validation)
        {
            if (!root.TryGetProperty(fieldName, out var value) ||
                value.ValueKind != JsonValueKind.Object)
            {
                validation.AddManifestObjectField(fieldName);
                // Blocked carries a default JsonElement whose ValueKind is Undefined, so callers
                // must test IsAccepted before they use Value.
                return SolveliaManifestObjectFieldValidation.Blocked();
            }

            return SolveliaManifestObjectFieldValidation.Accepted(value);
        }
    }

    private sealed record SolveliaManifestObjectFieldValidation(bool IsAccepted, JsonElement Value)
    {
        public static SolveliaManifestObjectFieldValidation Accepted(JsonElement value)
        {
            return new SolveliaManifestObjectFieldValidation(true, value);
        }

        public static SolveliaManifestObjectFieldValidation Blocked()
        {
            return new SolveliaManifestObjectFieldValidation(false, default);
        }
    }

    private static class SolveliaPackageArchiveEntryValidator
    {
        /// <summary>
        /// Runs the path check before the extension check, so an unsafe path never reaches
        /// extension matching and the finding names the first failure only.
        /// </summary>
        public static SolveliaPackageArchiveEntryValidation Validate(string entryPath)
        {
            var pathValidation = SolveliaManifestPackagePathValidation.Create(entryPath);
            if (!pathValidation.IsAccepted)
            {
                return SolveliaPackageArchiveEntryValidation.Blocked(pathValidation.PackageArchiveFinding());
            }

            // Takes the extension from the normalized path, not the raw entry name, so both checks
            // see the same string.
            var extension = Path.GetExtension(pathValidation.NormalizedPath).ToLowerInvariant();
            if (!Boundary.AllowedPackageFileExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                return SolveliaPackageArchiveEntryValidation.Blocked($"Package validation blocked: unsupported memory file extension {extension}.");
            }

            return SolveliaPackageArchiveEntryValidation.Accepted(pathValidation.NormalizedPath);
        }
    }

    /// <summary>
    /// When accepted, Finding is empty. When blocked, NormalizedPath is empty and Finding holds the
    /// message.
    /// </summary>
    private sealed record SolveliaPackageArchiveEntryValidation(bool IsAccepted, string NormalizedPath, string Finding)
    {
        public static SolveliaPackageArchiveEntryValidation Accepted(string normalizedPath)
        {
            return new SolveliaPackageArchiveEntryValidation(true, normalizedPath, string.Empty);
        }

        public static SolveliaPackageArchiveEntryValidation Blocked(string finding)
        {
            return new SolveliaPackageArchiveEntryValidation(false, string.Empty, finding);
        }
    }

    /// <summary>
    /// A mutable accumulator for a single archive pass. Entries and findings collect in insertion
    /// order, and findings are kept as text so that later checks can add to the same list.
    /// </summary>
    private sealed class SolveliaPackageArchiveValidation
    {
        private readonly List<ValidatedPackageEntry> entries = [];
        /// <summary>
        /// The lookup uses ordinal comparison, so paths that differ only in letter case count as
        /// distinct entries.
        /// </summary>
        private readonly Dictionary<string, ZipArchiveEntry> entryLookup = new(StringComparer.Ordinal);
        private readonly List<string> findings = [];
        private readonly HashSet<string> findingSet = new(StringComparer.Ordinal);
        private bool manifestInventoryInspected;

        public IReadOnlyList<ValidatedPackageEntry> Entries => entries;

        public IReadOnlyDictionary<string, ZipArchiveEntry> EntryLookup => entryLookup;

        public ICollection<string> Findings => findings;

        public bool HasFindings => findings.Count > 0;

        /// <summary>
        /// Recomputed on each access by summing the uncompressed sizes of accepted entries.
        /// Duplicates are never included, because AddEntry adds no entry for them.
        /// </summary>
        public long UncompressedBytes => entries.Sum(entry => entry.UncompressedBytes);

        public void AddEntry(string normalizedPath, ZipArchiveEntry entry)
        {
            // The first entry for a normalized path wins. A later entry with the same path only
            // adds a finding and is left out of the count and size totals.
            if (!entryLookup.TryAdd(normalizedPath, entry))
            {
                AddFinding($"Package validation blocked: duplicate ZIP entry {normalizedPath}.");
                return;
            }

            entries.Add(new ValidatedPackageEntry(normalizedPath, entry.Length));
        }

        public bool TryGetManifestEntry(out ZipArchiveEntry? manifestEntry)
        {
            return entryLookup.TryGetValue(ManifestPath, out manifestEntry);
        }

        public void MarkManifestInventoryInspected(bool wasInspected)
        {
            // OR-assignment makes the flag sticky: once any call passes true, later false calls do
            // not clear it.
            manifestInventoryInspected |= wasInspected;
        }

        public void AddInvalidZipPackage(InvalidDataException exception)
        {
            AddFinding($"Package validation blocked: invalid SOLVELIA ZIP package ({exception.Message}).");
        }

        public void AddMissingRequiredFile(string requiredPath)
        {
            AddFinding($"Package validation blocked: missing required file {requiredPath}.");
        }

        public void AddFinding(string finding)
        {
            // Blank findings are dropped, and the hash set keeps repeats out while the list keeps
            // first-seen order.
            if (!string.IsNullOrWhiteSpace(finding) && findingSet.Add(finding))
            {
                findings.Add(finding);
            }
        }

        /// <summary>
        /// Call this after all entries have been added, because every check reads the final entry
        /// list and totals.
        /// </summary>
        public void ValidateArchiveShape()
        {
            // The comparison is strict, so exactly MaximumFileCount entries is still allowed.
            if (entries.Count > Boundary.MaximumFileCount)
            {
                AddFinding("Package validation blocked: too many memory files.");
            }

            if (UncompressedBytes > Boundary.MaximumUncompressedBytes)
            {
                AddFinding("Package validation blocked: uncompressed package is too large.");
            }

            // The baseline required-file check runs only when no earlier call marked the manifest
            // inventory as inspected.
            if (!manifestInventoryInspected)
            {
                AddBaselineRequiredFileFindings();
            }

            // An empty archive can therefore produce both this finding and one missing-file
            // finding for each baseline path.
            if (entries.Count == 0)
            {
                AddFinding("Package validation blocked: no memory files were found.");
            }
        }

        public IReadOnlyList<string> CreateFindings()
        {
            // Returns a new list, so the caller's copy does not change when more findings are
            // added later.
            return findings.Distinct(StringComparer.Ordinal).ToList();
        }

        private void AddBaselineRequiredFileFindings()
        {
            var entryPaths = entries
                .Select(entry => entry.Path)
                .ToHashSet(StringComparer.Ordinal);

            // Passes the hash set's Contains method as the presence test. Each missing baseline
            // path becomes a missing-required-file finding.
            SolveliaRequiredPackageFileSet.ForAllGaldeVoDesktopPackages().AddMissingFindings(entryPaths.Contains, AddMissingRequiredFile);
        }
    }

    private sealed record SolveliaRequiredPackageFileSet(IReadOnlyList<string> RequiredPaths)
    {
        public static SolveliaRequiredPackageFileSet ForAllGaldeVoDesktopPackages()
        {
            return new SolveliaRequiredPackageFileSet(Boundary.RequiredForAllGaldeVoDesktopPackageFiles);
        }

        public static SolveliaRequiredPackageFileSet ForDeclaredScopes(IReadOnlyCollection<string> declaredScopes)
        {
            return new SolveliaRequiredPackageFileSet(GetRequiredPathsForScopes(declaredScopes));
        }

        public void AddMissingFindings(Func<string, bool> containsPath, Action<string> addMissingRequiredFile)
        {
            // Distinct means a path listed twice in RequiredPaths still yields only one finding.
            foreach (var requiredPath in RequiredPaths.Distinct(StringComparer.Ordinal))
            {
                if (!containsPath(requiredPath))
                {
                    addMissingRequiredFile(requiredPath);
                }
            }
        }
    }

    private sealed partial record SolveliaManifestPackagePathValidation(
        bool IsAccepted,
        string NormalizedPath,
        SolveliaManifestPackagePathFailure Failure)
    {
        /// <summary>
        /// Validation runs in two stages: canonical form first, then the accepted root. The failure
        /// value records which stage rejected the path so the finding text can say so.
        /// </summary>
        public static SolveliaManifestPackagePathValidation Create(string path)
        {
            if (!SolveliaCanonicalPackagePath.TryCreate(path, out var normalized))
            {
                return Blocked(SolveliaManifestPackagePathFailure.UnsafeOrNonCanonical);
            }

            if (!IsAcceptedPackagePath(normalized))
            {
                return Blocked(SolveliaManifestPackagePathFailure.OutsideAcceptedRoot);
            }

            return new SolveliaManifestPackagePathValidation(
                true,
                normalized,
                SolveliaManifestPackagePathFailure.None);
        }

        public string PackageArchiveFinding()
        {
            // Each finding method phrases the failure for a different reporting context. Any
            // failure other than OutsideAcceptedRoot is reported as an unsafe path.
            return Failure == SolveliaManifestPackagePathFailure.OutsideAcceptedRoot
                ? "Package validation blocked: entry path is outside the accepted SOLVELIA package root set."
                : "Package validation blocked: entry path is unsafe.";
        }

        public string ManifestFileEntryFinding(string findingPrefix)
        {
            return Failure == SolveliaManifestPackagePathFailure.OutsideAcceptedRoot
                ? $"{findingPrefix}: manifest file entry path is outside the accepted package root set."
                : $"{findingPrefix}: manifest file entry path is unsafe.";
        }

        public string RequiredStatusInventoryFinding()
        {
            return Failure == SolveliaManifestPackagePathFailure.OutsideAcceptedRoot
                ? "File review guarded: profile manifest contains a required-status path outside the accepted package root set."
                : "File review guarded: profile manifest contains an unsafe required-status path.";
        }
    }
}
