/*
 * Holds a summary of the local model registry database mirror, with per-state record counts and
 * the hash of the registry it came from, and turns that summary into a one-line status text.
 * Create treats a blank source hash as meaning no snapshot exists yet and returns the default
 * projection in that case. Otherwise it builds the text from the snapshot's counts and its runtime
 * flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRegistryDatabaseSnapshot
{
    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = "galdevo.local-model-registry-db.v1";

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Source Registry Updated UTC")]
    public DateTimeOffset SourceRegistryUpdatedUtc { get; init; }

    [Display(Name = "Source Registry SHA 256")]
    public string SourceRegistrySha256 { get; init; } = string.Empty;

    [Display(Name = "Active Entry ID")]
    public string ActiveEntryId { get; init; } = string.Empty;

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Record Count")]
    public int RecordCount { get; init; }

    [Display(Name = "Active Count")]
    public int ActiveCount { get; init; }

    [Display(Name = "Verified Stored Count")]
    public int VerifiedStoredCount { get; init; }

    [Display(Name = "Repair Needed Count")]
    public int RepairNeededCount { get; init; }

    [Display(Name = "Tombstoned Count")]
    public int TombstonedCount { get; init; }

    [Display(Name = "Records")]
    public IReadOnlyList<LocalModelRegistryDatabaseRecord> Records { get; init; } = Array.Empty<LocalModelRegistryDatabaseRecord>();
}

public sealed record LocalModelRegistryDatabaseStatusProjection
{
    /// <summary>
    /// Default status text, used both as the property initializer and for snapshots that have no
    /// source hash.
    /// </summary>
    public const string NoSourceSnapshotStatus = "Registry database mirror has no source registry snapshot yet.";

    [Display(Name = "Has Source Snapshot")]
    public bool HasSourceSnapshot { get; init; }

    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = NoSourceSnapshotStatus;

    public static LocalModelRegistryDatabaseStatusProjection Create(LocalModelRegistryDatabaseSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // A null, empty or whitespace-only hash counts as no snapshot, whatever the counts say.
        if (string.IsNullOrWhiteSpace(snapshot.SourceRegistrySha256))
        {
            return new LocalModelRegistryDatabaseStatusProjection();
        }

        // For example, counts of 5, 1, 3, 1 and 0 with the flag false give "...: 5 record(s), 1
        // active, 3 verified stored, 1 repair, 0 removed; runtime allowed: False."
        return new LocalModelRegistryDatabaseStatusProjection
        {
            HasSourceSnapshot = true,
            StatusText = $"Registry database mirror: {FormatCount(snapshot.RecordCount)} record(s), {FormatCount(snapshot.ActiveCount)} active, {FormatCount(snapshot.VerifiedStoredCount)} verified stored, {FormatCount(snapshot.RepairNeededCount)} repair, {FormatCount(snapshot.TombstonedCount)} removed; runtime allowed: {snapshot.RuntimeExecutionAllowed}."
        };
    }

    /// <summary>
    /// Clamps negative values to zero and formats with the invariant culture, so -2 prints as "0"
    /// and 1500 prints as "1500" with no group separator.
    /// </summary>
    private static string FormatCount(int value)
    {
        return Math.Max(0, value).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
