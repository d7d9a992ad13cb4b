/*
 * Appends and queries audit events held in one JSON file, with every file access serialized
 * through a per-instance lock. AppendAsync and ListAsync each read the whole array through
 * ReadAllAsync. ExportJsonAsync reuses ListAsync's filtering and serializes its result with the
 * same options.
 */
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

/// <summary>
/// Audit log kept as one JSON array in a single file. Each append rewrites the file through a
/// temporary file, so a reader sees either the old or the new list, never a partial one.
/// </summary>
public sealed class JsonFileAuditLog : IAuditLog
{
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly string filePath;
    private readonly SemaphoreSlim gate = new(1, 1);

    public JsonFileAuditLog(string filePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
        this.filePath = filePath;
    }

    public async Task AppendAsync(AuditEvent auditEvent, CancellationToken cancellationToken = default)
    {
        // Null is rejected before waiting on the lock.
        ArgumentNullException.ThrowIfNull(auditEvent);
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Each append reads and rewrites the entire array, so its cost grows with the size of
            // the log.
            var events = await ReadAllAsync(cancellationToken).ConfigureAwait(false);
            events.Add(auditEvent);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);
            var temporaryPath = filePath + ".tmp";
            await File.WriteAllTextAsync(temporaryPath, JsonSerializer.Serialize(events, SerializerOptions), cancellationToken).ConfigureAwait(false);
            File.Move(temporaryPath, filePath, overwrite: true);
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    /// Both bounds are inclusive; events come back oldest first.
    /// </summary>
    public async Task<IReadOnlyList<AuditEvent>> ListAsync(
        AuditEventType? eventType = null,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        CancellationToken cancellationToken = default)
    {
        // Reads also take the lock, so they never interleave with an append made through this
        // instance.
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var events = await ReadAllAsync(cancellationToken).ConfigureAwait(false);
            // Null filters are skipped. With fromUtc 10:00 and toUtc 11:00, events at exactly
            // 10:00 and 11:00 are both kept. OrderBy is stable, so events with equal timestamps
            // keep their file order.
            return events
                .Where(item => eventType is null || item.EventType == eventType)
                .Where(item => fromUtc is null || item.UtcTimestamp >= fromUtc)
                .Where(item => toUtc is null || item.UtcTimestamp <= toUtc)
                .OrderBy(item => item.UtcTimestamp)
                .ToArray();
        }
        finally
        {
            gate.Release();
        }
    }

    public async Task<string> ExportJsonAsync(
        AuditEventType? eventType = null,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        CancellationToken cancellationToken = default)
    {
        // The lock is held only inside ListAsync. An empty result serializes as [].
        var events = await ListAsync(eventType, fromUtc, toUtc, cancellationToken).ConfigureAwait(false);
        return JsonSerializer.Serialize(events, SerializerOptions);
    }

    /// <summary>
    /// The caller must already hold gate, as AppendAsync and ListAsync do.
    /// </summary>
    private async Task<List<AuditEvent>> ReadAllAsync(CancellationToken cancellationToken)
    {
        if (!File.Exists(filePath))
        {
            return [];
        }

        var json = await File.ReadAllTextAsync(filePath, cancellationToken).ConfigureAwait(false);
        // A missing file, an empty or whitespace-only file and a file containing JSON null all
        // read as an empty list.
        return string.IsNullOrWhiteSpace(json)
            ? []
            : JsonSerializer.Deserialize<List<AuditEvent>>(json, SerializerOptions) ?? [];
    }
}
