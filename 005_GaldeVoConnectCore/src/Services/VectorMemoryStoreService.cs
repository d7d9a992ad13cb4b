using GaldeVo.Connect.Core.Domain;
using Microsoft.Data.Sqlite;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GaldeVo.Connect.Core.Services;

/// <summary>
/// SQLite store of memory records for local retrieval. A sync writes each record keyed by memory
/// type and id, skips a record whose content hash is unchanged, and keeps a full-text index beside
/// the table. No vector extension is loaded, so the store reports lexical search only.
/// </summary>
public sealed class VectorMemoryStoreService
{
    private readonly string storePath;

    public VectorMemoryStoreService(string storePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(storePath);
        this.storePath = storePath;
    }

    /// <summary>
    /// Each record needs "memoryType" and "memoryId"; "status" defaults to "active" and
    /// "updatedUtc" to syncedUtc. A record without type or id is skipped with a reason.
    /// </summary>
    public async Task<VectorMemoryStoreSyncResult> SyncAsync(
        IEnumerable<JsonObject> records,
        DateTimeOffset syncedUtc,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(records);
        var items = new List<VectorMemoryStoreSyncItemResult>();
        var written = false;
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        foreach (var json in records)
        {
            var record = ToBackfillRecord(json, syncedUtc);
            if (record is null)
            {
                items.Add(new VectorMemoryStoreSyncItemResult(
                    ReadString(json, "memoryType"), ReadString(json, "memoryId"), "skipped", string.Empty, "memoryType and memoryId are required."));
                continue;
            }

            var text = record.Record.ToJsonString();
            var sha256 = Convert.ToHexStringLower(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(text)));
            var existing = (string?)await ScalarAsync(
                connection, transaction, "SELECT sha256 FROM memory_records WHERE memory_type = $type AND memory_id = $id", cancellationToken,
                ("$type", record.MemoryType), ("$id", record.MemoryId)).ConfigureAwait(false);
            if (string.Equals(existing, sha256, StringComparison.Ordinal))
            {
                items.Add(new VectorMemoryStoreSyncItemResult(record.MemoryType, record.MemoryId, "unchanged", sha256, string.Empty));
                continue;
            }

            await ExecuteAsync(connection, transaction,
                "INSERT INTO memory_records (memory_type, memory_id, status, updated_utc, record_json, sha256) VALUES ($type, $id, $status, $updated, $json, $sha) " +
                "ON CONFLICT (memory_type, memory_id) DO UPDATE SET status = excluded.status, updated_utc = excluded.updated_utc, record_json = excluded.record_json, sha256 = excluded.sha256",
                cancellationToken,
                ("$type", record.MemoryType), ("$id", record.MemoryId), ("$status", record.Status),
                ("$updated", record.UpdatedUtc.ToString("O")), ("$json", text), ("$sha", sha256)).ConfigureAwait(false);
            await ExecuteAsync(connection, transaction, "DELETE FROM memory_records_fts WHERE memory_type = $type AND memory_id = $id", cancellationToken,
                ("$type", record.MemoryType), ("$id", record.MemoryId)).ConfigureAwait(false);
            await ExecuteAsync(connection, transaction, "INSERT INTO memory_records_fts (memory_type, memory_id, content) VALUES ($type, $id, $content)", cancellationToken,
                ("$type", record.MemoryType), ("$id", record.MemoryId), ("$content", text)).ConfigureAwait(false);
            items.Add(new VectorMemoryStoreSyncItemResult(record.MemoryType, record.MemoryId, existing is null ? "inserted" : "updated", sha256, string.Empty));
            written = true;
        }

        if (written)
        {
            await ExecuteAsync(connection, transaction, "INSERT OR REPLACE INTO store_meta (key, value) VALUES ('last_rebuild_utc', $value)", cancellationToken,
                ("$value", syncedUtc.ToString("O"))).ConfigureAwait(false);
        }

        await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        var status = await ReadStatusAsync(connection, cancellationToken).ConfigureAwait(false);
        return new VectorMemoryStoreSyncResult(items, written, status);
    }

    public async Task<DiagnosticMemoryStoreStatus> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        return await ReadStatusAsync(connection, cancellationToken).ConfigureAwait(false);
    }

    private static MemoryVectorBackfillRecord? ToBackfillRecord(JsonObject json, DateTimeOffset syncedUtc)
    {
        var memoryType = ReadString(json, "memoryType");
        var memoryId = ReadString(json, "memoryId");
        if (memoryType.Length == 0 || memoryId.Length == 0)
        {
            return null;
        }

        var status = ReadString(json, "status");
        var updatedUtc = DateTimeOffset.TryParse(ReadString(json, "updatedUtc"), System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AssumeUniversal, out var parsed) ? parsed.ToUniversalTime() : syncedUtc;
        return new MemoryVectorBackfillRecord(memoryType, memoryId, json, status.Length == 0 ? "active" : status, updatedUtc);
    }

    private static string ReadString(JsonObject json, string name) =>
        json?[name] is JsonValue value && value.TryGetValue<string>(out var text) ? text.Trim() : string.Empty;

    private async Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(storePath))!);
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = storePath, Pooling = false }.ToString());
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
        await ExecuteAsync(connection, null,
            "CREATE TABLE IF NOT EXISTS memory_records (memory_type TEXT NOT NULL, memory_id TEXT NOT NULL, status TEXT NOT NULL, " +
            "updated_utc TEXT NOT NULL, record_json TEXT NOT NULL, sha256 TEXT NOT NULL, PRIMARY KEY (memory_type, memory_id));" +
            "CREATE VIRTUAL TABLE IF NOT EXISTS memory_records_fts USING fts5 (memory_type UNINDEXED, memory_id UNINDEXED, content);" +
            "CREATE TABLE IF NOT EXISTS store_meta (key TEXT PRIMARY KEY, value TEXT NOT NULL);",
            cancellationToken).ConfigureAwait(false);
        return connection;
    }

    private async Task<DiagnosticMemoryStoreStatus> ReadStatusAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        var recordCount = Convert.ToInt32(await ScalarAsync(connection, null, "SELECT COUNT(*) FROM memory_records", cancellationToken).ConfigureAwait(false));
        var activeCount = Convert.ToInt32(await ScalarAsync(connection, null, "SELECT COUNT(*) FROM memory_records WHERE status = 'active'", cancellationToken).ConfigureAwait(false));
        var lexicalCount = Convert.ToInt32(await ScalarAsync(connection, null, "SELECT COUNT(*) FROM memory_records_fts", cancellationToken).ConfigureAwait(false));
        var lastRebuild = (string?)await ScalarAsync(connection, null, "SELECT value FROM store_meta WHERE key = 'last_rebuild_utc'", cancellationToken).ConfigureAwait(false);
        return new DiagnosticMemoryStoreStatus(
            StoreKind: "vector-memory",
            Status: "ready",
            Backend: "sqlite",
            SqliteVersion: connection.ServerVersion,
            ExpectStoreAvailable: true,
            ReadAvailable: true,
            WriteAvailable: true,
            FtsAvailable: true,
            VectorExtensionAvailable: false,
            VecExtensionAvailable: false,
            VssExtensionAvailable: false,
            VectorStatus: "No vector extension is loaded; retrieval uses the full-text index.",
            RecordCount: recordCount,
            AuthoritativeActiveCount: activeCount,
            NonAuthoritativeCurrentCount: recordCount - activeCount,
            EmbeddingCount: 0,
            IndexFreshness: lexicalCount == recordCount ? "current" : "stale",
            LexicalIndexItemCount: lexicalCount,
            LastRebuildUtc: lastRebuild ?? string.Empty,
            LastValidatedUtc: DateTimeOffset.UtcNow.ToString("O"),
            StorePath: storePath,
            PackageName: "Microsoft.Data.Sqlite",
            CloudBacked: false,
            AuthoritativeMemory: false,
            FailureReason: string.Empty,
            Remediation: string.Empty,
            Lifecycle: []);
    }

    private static async Task ExecuteAsync(
        SqliteConnection connection, SqliteTransaction? transaction, string sql, CancellationToken cancellationToken, params (string Name, object Value)[] parameters)
    {
        await using var command = CreateCommand(connection, transaction, sql, parameters);
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    private static async Task<object?> ScalarAsync(
        SqliteConnection connection, SqliteTransaction? transaction, string sql, CancellationToken cancellationToken, params (string Name, object Value)[] parameters)
    {
        await using var command = CreateCommand(connection, transaction, sql, parameters);
        return await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
    }

    private static SqliteCommand CreateCommand(SqliteConnection connection, SqliteTransaction? transaction, string sql, (string Name, object Value)[] parameters)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        command.Transaction = transaction;
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value);
        }

        return command;
    }
}
