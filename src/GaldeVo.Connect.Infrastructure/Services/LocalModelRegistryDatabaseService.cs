/*
 * Turns a model registry document into an inventory snapshot and keeps it as JSON at one resolved
 * path. BuildSnapshot settles the active entry through LocalModelRegistryActiveSelection and maps
 * each entry to a flat record, with null strings becoming empty. It sorts the records, counts them
 * by status and stamps a SHA-256 of the serialized registry. SaveSnapshotAsync builds a snapshot
 * and writes it through the atomic store, and LoadSnapshotAsync reads from the same path.
 * RuntimeExecutionAllowed is set to false on the snapshot and on every record.
 */
namespace GaldeVo.Connect.Infrastructure.Services;

using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

/// <summary>
/// Projects the metadata registry into a stable, inert local model database for operator inventory.
/// </summary>
public sealed class LocalModelRegistryDatabaseService : ILocalModelRegistryDatabase
{
    private readonly IAppDataPathProvider pathProvider;
    /// <summary>
    /// When this is null, or its method returns null, GetDatabasePath falls back to a path built
    /// from the app root.
    /// </summary>
    private readonly ILocalModelStoragePathService? modelStoragePaths;
    private readonly AtomicJsonFileStore<LocalModelRegistryDatabaseSnapshot> store;

    /// <param name="fileSystem">File system boundary used for atomic JSON persistence.</param>
    /// <param name="pathProvider">Single-source model registry database path resolver.</param>
    /// <param name="modelStoragePaths">Optional model path service that aligns the database with <c>Models\Registry</c>.</param>
    public LocalModelRegistryDatabaseService(
        IFileSystem fileSystem,
        IAppDataPathProvider pathProvider,
        ILocalModelStoragePathService? modelStoragePaths = null)
    {
        this.pathProvider = pathProvider;
        this.modelStoragePaths = modelStoragePaths;
        // The factory hands the store a new, empty snapshot, and the source-generated JSON
        // metadata drives serialization.
        store = new AtomicJsonFileStore<LocalModelRegistryDatabaseSnapshot>(
            fileSystem,
            GaldeVoJsonContext.Default.LocalModelRegistryDatabaseSnapshot,
            () => new LocalModelRegistryDatabaseSnapshot());
    }

    /// <inheritdoc />
    public string GetDatabasePath()
    {
        // For a root of C:\Data with no storage service, the result is
        // C:\Data\Models\Registry\local-model-registry.db.json.
        return modelStoragePaths?.GetRegistryDatabasePath() ?? Path.Combine(
            pathProvider.GetRootDirectory(),
            "Models",
            "Registry",
            "local-model-registry.db.json");
    }

    /// <inheritdoc />
    public LocalModelRegistryDatabaseSnapshot BuildSnapshot(LocalModelRegistryDocument registry, DateTimeOffset generatedUtc)
    {
        ArgumentNullException.ThrowIfNull(registry);
        // Only the offset is checked, so 10:00+02:00 throws even though it names a valid instant.
        EnsureUtc(generatedUtc, nameof(generatedUtc));
        // The records and ActiveEntryId come from the selection's Entries and ActiveEntryId, not
        // straight from registry.Entries.
        var activeSelection = LocalModelRegistryActiveSelection.Create(registry.Entries, registry.ActiveEntryId);
        // Names that differ only in case, such as "alpha" and "Alpha", compare equal and fall
        // through to EntryId, so the output order is stable.
        var records = activeSelection.Entries
            .Select(entry => ToDatabaseRecord(entry, activeSelection.ActiveEntryId))
            .OrderBy(record => record.Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(record => record.EntryId, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // The counts are taken from the mapped records, so they match what Records holds.
        var summary = LocalModelRegistryDatabaseSummary.Create(records);
        return new LocalModelRegistryDatabaseSnapshot
        {
            GeneratedUtc = generatedUtc,
            SourceRegistryUpdatedUtc = registry.UpdatedUtc,
            SourceRegistrySha256 = ComputeRegistrySha256(registry),
            ActiveEntryId = activeSelection.ActiveEntryId,
            RuntimeExecutionAllowed = false,
            RecordCount = summary.RecordCount,
            ActiveCount = summary.ActiveCount,
            VerifiedStoredCount = summary.VerifiedStoredCount,
            RepairNeededCount = summary.RepairNeededCount,
            TombstonedCount = summary.TombstonedCount,
            Records = records
        };
    }

    /// <inheritdoc />
    public async Task<LocalModelRegistryDatabaseSnapshot> SaveSnapshotAsync(
        LocalModelRegistryDocument registry,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        var snapshot = BuildSnapshot(registry, generatedUtc);
        // The snapshot is built first, so a null registry or a non-UTC time throws before anything
        // is written.
        await store.WriteAsync(GetDatabasePath(), snapshot, cancellationToken).ConfigureAwait(false);
        return snapshot;
    }

    /// <inheritdoc />
    public Task<LocalModelRegistryDatabaseSnapshot> LoadSnapshotAsync(CancellationToken cancellationToken = default)
    {
        // The path is resolved on each call, so loads read where SaveSnapshotAsync writes.
        return store.ReadAsync(GetDatabasePath(), cancellationToken);
    }

    /// <summary>
    /// Makes one record per entry and replaces each missing string with an empty one.
    /// </summary>
    private static LocalModelRegistryDatabaseRecord ToDatabaseRecord(LocalModelRegistryEntry entry, string activeEntryId)
    {
        // A null artifact list counts as empty and yields a count of 0.
        var associated = entry.AssociatedArtifacts ?? Array.Empty<LocalModelAssociatedArtifact>();
        // IsActive needs a case-insensitive id match and VerifiedStored status together, so a
        // selected RepairNeeded entry is not active. AssociatedArtifactCount counts the raw list,
        // while the names drop blanks and case duplicates. For example, a.bin, null and A.BIN give
        // a count of 3 but only one name.
        return new LocalModelRegistryDatabaseRecord
        {
            EntryId = entry.EntryId ?? string.Empty,
            Name = entry.Name ?? string.Empty,
            Format = entry.Format,
            Status = entry.Status,
            Sha256 = entry.Sha256 ?? string.Empty,
            IsActive = string.Equals(entry.EntryId, activeEntryId, StringComparison.OrdinalIgnoreCase)
                && entry.Status == LocalModelRegistryStatus.VerifiedStored,
            StoredArtifactRelativePath = entry.StoredArtifactRelativePath ?? string.Empty,
            StoredLicenseSidecarRelativePath = entry.StoredLicenseSidecarRelativePath ?? string.Empty,
            StoredInventorySidecarRelativePath = entry.StoredInventorySidecarRelativePath ?? string.Empty,
            AssociatedArtifactCount = associated.Count,
            AssociatedArtifactNames = associated
                .Select(artifact => artifact?.FileName ?? string.Empty)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
                .ToArray(),
            LicenseId = entry.LicenseId ?? string.Empty,
            Revision = entry.Revision ?? string.Empty,
            HardwareFit = entry.HardwareFit ?? string.Empty,
            RequiredCpuThreads = entry.RequiredCpuThreads,
            RequiredMemoryBytes = entry.RequiredMemoryBytes,
            RequiredDiskBytes = entry.RequiredDiskBytes,
            RequiredGpuMemoryBytes = entry.RequiredGpuMemoryBytes,
            LocalCpuThreads = entry.LocalCpuThreads,
            LocalAvailableMemoryBytes = entry.LocalAvailableMemoryBytes,
            LocalAvailableDiskBytes = entry.LocalAvailableDiskBytes,
            LocalGpuMemoryBytes = entry.LocalGpuMemoryBytes,
            HardwareProfileSource = entry.HardwareProfileSource ?? string.Empty,
            ActivationAllowed = entry.ActivationAllowed,
            RuntimeExecutionAllowed = false,
            ProcessedUtc = entry.ProcessedUtc
        };
    }

    private static string ComputeRegistrySha256(LocalModelRegistryDocument registry)
    {
        // The hash covers the serializer's UTF-8 output, so any change to the JSON context
        // settings changes it even when the data is the same.
        var json = JsonSerializer.SerializeToUtf8Bytes(registry, GaldeVoJsonContext.Default.LocalModelRegistryDocument);
        // The result is 64 lowercase hex characters.
        return Convert.ToHexString(SHA256.HashData(json)).ToLower(CultureInfo.InvariantCulture);
    }

    private static void EnsureUtc(DateTimeOffset timestamp, string parameterName)
    {
        if (timestamp.Offset != TimeSpan.Zero)
        {
            throw new ArgumentException("Model registry database timestamps must use UTC offsets.", parameterName);
        }
    }

    /// <summary>
    /// Holds the tallies that BuildSnapshot copies onto the snapshot.
    /// </summary>
    private sealed record LocalModelRegistryDatabaseSummary(
        int RecordCount,
        int ActiveCount,
        int VerifiedStoredCount,
        int RepairNeededCount,
        int TombstonedCount)
    {
        public static LocalModelRegistryDatabaseSummary Create(IReadOnlyCollection<LocalModelRegistryDatabaseRecord> records)
        {
            // ActiveCount uses LocalModelRegistryStatusRules.IsSelectedActive, and the other
            // counts match exact statuses. A record with any other status adds only to
            // RecordCount.
            return new LocalModelRegistryDatabaseSummary(
                records.Count,
                records.Count(record => LocalModelRegistryStatusRules.IsSelectedActive(record)),
                records.Count(record => record.Status == LocalModelRegistryStatus.VerifiedStored),
                records.Count(record => record.Status == LocalModelRegistryStatus.RepairNeeded),
                records.Count(record => record.Status == LocalModelRegistryStatus.Tombstoned));
        }
    }
}
