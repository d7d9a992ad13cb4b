using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Reading helpers shared by every sidecar check: tolerant JSON reads, property lookups under
/// several names, token normalisation and file hashing.
/// </summary>
internal static class LocalModelSidecarEvidence
{
    /// <summary>
    /// Returns null after adding the caller's finding when the file cannot be read or parsed.
    /// </summary>
    public static async Task<JsonDocument?> ReadJsonDocumentAsync(
        IFileSystem fileSystem,
        string path,
        Func<Exception, string> invalidFinding,
        ICollection<string> findings,
        CancellationToken cancellationToken)
    {
        try
        {
            await using var stream = fileSystem.OpenRead(path);
            return await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException or NotSupportedException)
        {
            findings.Add(invalidFinding(exception));
            return null;
        }
    }

    /// <summary>
    /// The first of the names present as a string wins; property names match case-insensitively.
    /// Returns empty when none is present or the root is not an object.
    /// </summary>
    public static string ReadStringProperty(JsonElement root, params string[] names)
    {
        foreach (var name in names)
        {
            if (TryGetProperty(root, name, out var value) && value.ValueKind == JsonValueKind.String)
            {
                return value.GetString()?.Trim() ?? string.Empty;
            }
        }

        return string.Empty;
    }

    public static long ReadInt64Property(JsonElement root, string name) =>
        TryGetProperty(root, name, out var value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out var number)
            ? number
            : 0;

    public static bool? ReadBooleanProperty(JsonElement root, string name) =>
        TryGetProperty(root, name, out var value) && value.ValueKind is JsonValueKind.True or JsonValueKind.False
            ? value.GetBoolean()
            : null;

    public static bool TryGetProperty(JsonElement root, string name, out JsonElement value)
    {
        if (root.ValueKind == JsonValueKind.Object)
        {
            foreach (var property in root.EnumerateObject())
            {
                if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    value = property.Value;
                    return true;
                }
            }
        }

        value = default;
        return false;
    }

    /// <summary>
    /// Trimmed and lower-cased, with a leading dot dropped, so ".GGUF" and "gguf" compare equal.
    /// </summary>
    public static string NormalizeSidecarToken(string? value) =>
        (value ?? string.Empty).Trim().TrimStart('.').ToLowerInvariant();

    /// <summary>
    /// Lowercase hex SHA-256 of a file's bytes.
    /// </summary>
    public static async Task<string> ComputeSha256Async(IFileSystem fileSystem, string path, CancellationToken cancellationToken)
    {
        await using var stream = fileSystem.OpenRead(path);
        var hash = await SHA256.HashDataAsync(stream, cancellationToken).ConfigureAwait(false);
        return Convert.ToHexString(hash).ToLower(CultureInfo.InvariantCulture);
    }
}
