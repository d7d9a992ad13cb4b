/*
 * Converts a key/value cache snapshot to a self-checking byte format and back. Serialize writes a
 * fixed marker, a geometry header, three length-prefixed UTF-8 fingerprints, only the populated
 * positions of each layer, and then a SHA-256 over everything before it. Deserialize checks the
 * size limit and that hash first, then rebuilds full-capacity arrays with unused slots zeroed.
 * Restore chains Deserialize, the model and layout fingerprint checks, and
 * ReferenceKvCache.Restore, whose own checks finish before the cache changes.
 */
using System.Buffers.Binary;
using System.Text;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// Result of Deserialize: the fingerprints read from the bytes, the seal as hex, and the rebuilt
/// cache snapshot.
/// </summary>
public sealed class ReferenceKvPortableSnapshot
{
    [Display(Name = "Schema Version")]
    public int SchemaVersion { get; init; } = Llama.ReferenceKvCacheSerializer.SchemaVersion;

    [Display(Name = "Configuration Fingerprint")]
    public string ConfigurationFingerprint { get; init; } = string.Empty;

    [Display(Name = "Model Artifact Fingerprint")]
    public string ModelArtifactFingerprint { get; init; } = string.Empty;

    [Display(Name = "Cache Layout Fingerprint")]
    public string CacheLayoutFingerprint { get; init; } = string.Empty;

    /// <summary>
    /// Filled with the lowercase hex of the trailing seal, which covers header and payload bytes,
    /// so it differs from the float-only digest of ReferenceKvCache.CreateDiagnosticSnapshot.
    /// </summary>
    [Display(Name = "Content Sha256")]
    public string ContentSha256 { get; init; } = string.Empty;

    [Display(Name = "Snapshot")]
    public ReferenceKvCacheSnapshot Snapshot { get; init; } = new();
}

public static partial class ReferenceKvCacheSerializer
{
    /// <summary>
    /// Version of the byte format; the embedded cache snapshot keeps its own version 1.
    /// </summary>
    public const int SchemaVersion = 2;
    /// <summary>
    /// 512 MiB, or 536,870,912 bytes, applied to the whole serialized array including header and
    /// seal.
    /// </summary>
    public const int DefaultMaximumByteCount = 512 * 1024 * 1024;
    /// <summary>
    /// Eight-byte marker at the start of every serialized snapshot; Deserialize checks it only
    /// after the hash.
    /// </summary>
    private static readonly byte[] Magic = "UAIKV200"u8.ToArray();

    /// <summary>
    /// Serializes only the authoritative populated prefix of the source snapshot. Callers remain
    /// responsible for ensuring the source snapshot is atomically published and coherent.
    /// The model and layout fingerprints bind restored memory to the same model artifact and cache
    /// indexing contract before the live cache is observably mutated.
    /// </summary>
    public static byte[] Serialize(
        ReferenceKvCacheSnapshot snapshot,
        string modelArtifactFingerprint = "",
        string cacheLayoutFingerprint = "contiguous-layer-position-head-v1",
        int maximumByteCount = DefaultMaximumByteCount)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        ArgumentNullException.ThrowIfNull(modelArtifactFingerprint);
        ArgumentException.ThrowIfNullOrWhiteSpace(cacheLayoutFingerprint);
        if (maximumByteCount <= 0)
            throw new ArgumentOutOfRangeException(nameof(maximumByteCount));

        ValidateSnapshot(snapshot);

        // Example: 2 layers, 3 used tokens and 2 heads of width 4 give 8 values per token-layer
        // and 48 populated values per array.
        int valuesPerTokenLayer = checked(snapshot.KeyValueHeadCount * snapshot.HeadWidth);
        int populatedValues = checked(
            snapshot.LayerCount *
            snapshot.UsedTokenCount *
            valuesPerTokenLayer);
        int fullCapacityValues = checked(
            snapshot.LayerCount *
            snapshot.ContextLength *
            valuesPerTokenLayer);

        // Source arrays must be full-capacity so the per-layer base offsets below match the
        // cache's indexing.
        if (snapshot.Keys.Count != fullCapacityValues ||
            snapshot.Values.Count != fullCapacityValues)
        {
            throw new ArgumentException(
                "The source snapshot payload does not match its declared capacity geometry.",
                nameof(snapshot));
        }

        byte[] configuration = Encoding.UTF8.GetBytes(snapshot.ConfigurationFingerprint);
        byte[] modelFingerprint = Encoding.UTF8.GetBytes(modelArtifactFingerprint);
        byte[] layoutFingerprint = Encoding.UTF8.GetBytes(cacheLayoutFingerprint);

        // The 32 is eight int32 header fields; each fingerprint adds a 4-byte length prefix before
        // its bytes.
        int header = checked(
            Magic.Length +
            32 +
            4 + configuration.Length +
            4 + modelFingerprint.Length +
            4 + layoutFingerprint.Length);

        // Keys and values at four bytes each: the 48-value example needs 384 payload bytes.
        int payload = checked(populatedValues * sizeof(float) * 2);
        int totalWithoutHash = checked(header + payload);
        int total = checked(totalWithoutHash + 32);

        // The limit includes the 32-byte seal; a size that does not fit in int already threw
        // OverflowException in the checked sums above.
        if (total > maximumByteCount)
            throw new InvalidDataException(
                $"Portable key/value snapshot requires {total} bytes, exceeding the configured limit {maximumByteCount}.");

        // Left uninitialized because the writes below plus the hash fill every byte, which the
        // offset check confirms.
        byte[] result = GC.AllocateUninitializedArray<byte>(total);
        int offset = 0;

        Magic.CopyTo(result, offset); offset += Magic.Length;
        WriteInt32(result, ref offset, Llama.ReferenceKvCacheSerializer.SchemaVersion);
        WriteInt32(result, ref offset, snapshot.LayerCount);
        WriteInt32(result, ref offset, snapshot.ContextLength);
        WriteInt32(result, ref offset, snapshot.KeyValueHeadCount);
        WriteInt32(result, ref offset, snapshot.HeadWidth);
        WriteInt32(result, ref offset, snapshot.UsedTokenCount);
        // Both counts follow from the geometry; Deserialize recomputes them and rejects bytes
        // where they disagree.
        WriteInt32(result, ref offset, populatedValues);
        WriteInt32(result, ref offset, payload);

        WriteString(result, ref offset, configuration);
        WriteString(result, ref offset, modelFingerprint);
        WriteString(result, ref offset, layoutFingerprint);

        // Positions at or past UsedTokenCount are skipped in each layer, so only the used prefix
        // is written, keys then values per position.
        for (int layer = 0; layer < snapshot.LayerCount; layer++)
        {
            int layerSourceBase = checked(layer * snapshot.ContextLength * valuesPerTokenLayer);
            for (int position = 0; position < snapshot.UsedTokenCount; position++)
            {
                int sourceOffset = checked(layerSourceBase + position * valuesPerTokenLayer);
                // A non-finite scalar throws ArgumentException midway; the partly filled array is
                // dropped and nothing is returned.
                WriteFiniteFloats(snapshot.Keys, sourceOffset, valuesPerTokenLayer, result, ref offset, "Keys");
                WriteFiniteFloats(snapshot.Values, sourceOffset, valuesPerTokenLayer, result, ref offset, "Values");
            }
        }

        // The write cursor must stop exactly where the 32-byte seal begins.
        if (offset != total - 32)
            throw new InvalidOperationException("Portable key/value snapshot size accounting is inconsistent.");

        // The seal covers every earlier byte, header included, and fills the last 32 bytes.
        SHA256.HashData(
            result.AsSpan(0, offset),
            result.AsSpan(offset, 32));

        return result;
    }

    /// <summary>
    /// Fully validates and constructs the serialized snapshot before observably mutating the
    /// target cache. A malformed, oversized, or incompatible input leaves UsedTokenCount and all
    /// scalar contents unchanged.
    /// </summary>
    public static void Restore(
        ReferenceKvCache cache,
        ReadOnlySpan<byte> bytes,
        string expectedModelArtifactFingerprint = "",
        string expectedCacheLayoutFingerprint = "contiguous-layer-position-head-v1")
    {
        ArgumentNullException.ThrowIfNull(cache);
        ArgumentNullException.ThrowIfNull(expectedModelArtifactFingerprint);
        ArgumentException.ThrowIfNullOrWhiteSpace(expectedCacheLayoutFingerprint);

        // Uses the default limit, so inputs over 512 MiB are rejected regardless of cache size.
        ReferenceKvPortableSnapshot portable = Deserialize(bytes, DefaultMaximumByteCount);

        // Fingerprints compare ordinally, so case and every character must match.
        if (!string.Equals(
                portable.ModelArtifactFingerprint,
                expectedModelArtifactFingerprint,
                StringComparison.Ordinal))
        {
            throw new ArgumentException(
                "The portable key/value snapshot model-artifact fingerprint is incompatible.",
                nameof(bytes));
        }

        if (!string.Equals(
                portable.CacheLayoutFingerprint,
                expectedCacheLayoutFingerprint,
                StringComparison.Ordinal))
        {
            throw new ArgumentException(
                "The portable key/value snapshot cache-layout fingerprint is incompatible.",
                nameof(bytes));
        }

        // The cache rechecks configuration fingerprint, geometry, payload lengths and finiteness,
        // and changes its state only after all of them pass.
        cache.Restore(portable.Snapshot);
    }

    /// <summary>
    /// Checks the size limit and the SHA-256 seal, then decodes the header and the populated
    /// prefix into full-capacity arrays. Nothing outside the returned object is touched.
    /// </summary>
    public static ReferenceKvPortableSnapshot Deserialize(
        ReadOnlySpan<byte> bytes,
        int maximumByteCount = DefaultMaximumByteCount)
    {
        if (maximumByteCount <= 0)
            throw new ArgumentOutOfRangeException(nameof(maximumByteCount));
        if (bytes.Length > maximumByteCount)
            throw new InvalidDataException(
                $"Portable key/value snapshot length {bytes.Length} exceeds the configured limit {maximumByteCount}.");
        // Minimum is 40 bytes, the marker plus the seal.
        if (bytes.Length < Magic.Length + 32)
            throw new EndOfStreamException("Portable key/value snapshot is truncated.");

        int hashOffset = bytes.Length - 32;
        Span<byte> hash = stackalloc byte[32];
        // The hash is verified before any field is parsed, so damage anywhere is reported as a
        // hash mismatch rather than a parse error.
        SHA256.HashData(bytes[..hashOffset], hash);
        if (!hash.SequenceEqual(bytes[hashOffset..]))
            throw new InvalidDataException("Portable key/value snapshot content hash does not match.");

        ReadOnlySpan<byte> source = bytes[..hashOffset];
        if (!source.StartsWith(Magic))
            throw new InvalidDataException("Portable key/value snapshot magic is invalid.");

        int offset = Magic.Length;
        int schemaVersion = ReadInt32(source, ref offset);
        if (schemaVersion != SchemaVersion)
            throw new InvalidDataException($"Unsupported portable key/value snapshot schema version {schemaVersion}.");

        // Dimensions must be positive; the used-token count may be zero, giving an empty payload.
        int layerCount = ReadPositiveInt32(source, ref offset, "layer count");
        int contextLength = ReadPositiveInt32(source, ref offset, "context length");
        int keyValueHeadCount = ReadPositiveInt32(source, ref offset, "key/value head count");
        int headWidth = ReadPositiveInt32(source, ref offset, "head width");
        int usedTokenCount = ReadInt32(source, ref offset);
        // The unsigned comparison rejects negative counts as well as counts above the context
        // length.
        if ((uint)usedTokenCount > (uint)contextLength)
            throw new InvalidDataException("Portable key/value snapshot used-token count exceeds context capacity.");

        int valuesPerTokenLayer = checked(keyValueHeadCount * headWidth);
        int populatedValues = checked(layerCount * usedTokenCount * valuesPerTokenLayer);
        int fullCapacityValues = checked(layerCount * contextLength * valuesPerTokenLayer);

        // The second count is read only when the first matches and is compared as a long, so the
        // byte count cannot wrap.
        if (ReadInt32(source, ref offset) != populatedValues ||
            ReadInt32(source, ref offset) != (long)populatedValues * sizeof(float) * 2)
            throw new InvalidDataException("Portable key/value snapshot payload counts do not match its geometry.");

        string configuration = ReadString(source, ref offset, "configuration fingerprint");
        string modelFingerprint = ReadString(source, ref offset, "model-artifact fingerprint");
        string layoutFingerprint = ReadString(source, ref offset, "cache-layout fingerprint");

        // The payload must be present in full before the capacity arrays are allocated.
        EnsureAvailable(source, offset, checked(populatedValues * sizeof(float) * 2));
        // Slots past usedTokenCount stay zero, matching a cache that never wrote them.
        var keys = new float[fullCapacityValues];
        var values = new float[fullCapacityValues];
        for (int layer = 0; layer < layerCount; layer++)
        {
            // Unchecked here because the checked full-capacity product above bounds every such
            // offset.
            int layerBase = layer * contextLength * valuesPerTokenLayer;
            for (int position = 0; position < usedTokenCount; position++)
            {
                int destinationOffset = layerBase + position * valuesPerTokenLayer;
                ReadFiniteFloats(source, ref offset, keys, destinationOffset, valuesPerTokenLayer, "key");
                ReadFiniteFloats(source, ref offset, values, destinationOffset, valuesPerTokenLayer, "value");
            }
        }

        // The seal was already sliced off, so any leftover bytes mean header counts and actual
        // length disagree.
        if (offset != source.Length)
            throw new InvalidDataException("Portable key/value snapshot has trailing bytes.");

        // The inner snapshot gets version 1, the version ReferenceKvCache.Restore accepts,
        // alongside the full-capacity arrays.
        return new ReferenceKvPortableSnapshot
        {
            SchemaVersion = schemaVersion,
            ConfigurationFingerprint = configuration,
            ModelArtifactFingerprint = modelFingerprint,
            CacheLayoutFingerprint = layoutFingerprint,
            ContentSha256 = Convert.ToHexString(hash).ToLowerInvariant(),
            Snapshot = new ReferenceKvCacheSnapshot
            {
                SchemaVersion = 1,
                ConfigurationFingerprint = configuration,
                LayerCount = layerCount,
                ContextLength = contextLength,
                KeyValueHeadCount = keyValueHeadCount,
                HeadWidth = headWidth,
                UsedTokenCount = usedTokenCount,
                Keys = keys,
                Values = values
            }
        };
    }

    /// <summary>
    /// Runs before Serialize's size arithmetic so that every product it computes starts from
    /// positive dimensions and a used count within 0..ContextLength.
    /// </summary>
    private static void ValidateSnapshot(ReferenceKvCacheSnapshot snapshot)
    {
        if (snapshot.SchemaVersion != 1)
        {
            throw new ArgumentException(
                $"Unsupported source key/value snapshot schema version {snapshot.SchemaVersion}.",
                nameof(snapshot));
        }

        if (snapshot.LayerCount <= 0 ||
            snapshot.ContextLength <= 0 ||
            snapshot.KeyValueHeadCount <= 0 ||
            snapshot.HeadWidth <= 0)
        {
            throw new ArgumentException(
                "The source key/value snapshot geometry must be positive.",
                nameof(snapshot));
        }

        if ((uint)snapshot.UsedTokenCount > (uint)snapshot.ContextLength)
        {
            throw new ArgumentException(
                "The source key/value snapshot used-token count exceeds context capacity.",
                nameof(snapshot));
        }

        ArgumentException.ThrowIfNullOrWhiteSpace(snapshot.ConfigurationFingerprint, "snapshot.ConfigurationFingerprint");
    }

    /// <summary>
    /// Writes count floats from sourceOffset as little-endian IEEE bits, advancing
    /// destinationOffset by four per value.
    /// </summary>
    private static void WriteFiniteFloats(
        IReadOnlyList<float> source,
        int sourceOffset,
        int count,
        Span<byte> destination,
        ref int destinationOffset,
        string sourceName)
    {
        for (int i = 0; i < count; i++)
        {
            float value = source[sourceOffset + i];
            if (!float.IsFinite(value))
            {
                throw new ArgumentException(
                    $"Portable key/value snapshot {sourceName} contains a non-finite scalar at index {sourceOffset + i}.",
                    sourceName);
            }

            BinaryPrimitives.WriteInt32LittleEndian(
                destination.Slice(destinationOffset, 4),
                BitConverter.SingleToInt32Bits(value));
            destinationOffset += 4;
        }
    }

    /// <summary>
    /// Reads little-endian bits, rejects NaN and infinities with InvalidDataException, and stores
    /// each value at destinationOffset + i, the index the error message reports.
    /// </summary>
    private static void ReadFiniteFloats(
        ReadOnlySpan<byte> source,
        ref int sourceOffset,
        Span<float> destination,
        int destinationOffset,
        int count,
        string label)
    {
        for (int i = 0; i < count; i++)
        {
            EnsureAvailable(source, sourceOffset, 4);
            float value = BitConverter.Int32BitsToSingle(
                BinaryPrimitives.ReadInt32LittleEndian(source.Slice(sourceOffset, 4)));
            sourceOffset += 4;

            if (!float.IsFinite(value))
            {
                throw new InvalidDataException(
                    $"Portable key/value snapshot contains a non-finite {label} scalar at logical index {destinationOffset + i}.");
            }

            destination[destinationOffset + i] = value;
        }
    }

    private static void WriteString(Span<byte> destination, ref int offset, ReadOnlySpan<byte> encoded)
    {
        WriteInt32(destination, ref offset, encoded.Length);
        encoded.CopyTo(destination[offset..]);
        offset += encoded.Length;
    }

    private static string ReadString(ReadOnlySpan<byte> source, ref int offset, string label)
    {
        int length = ReadInt32(source, ref offset);
        // Each fingerprint is capped at 1 MiB, 1,048,576 bytes, before availability is checked.
        if (length < 0 || length > 1024 * 1024)
            throw new InvalidDataException($"Portable key/value snapshot {label} length is invalid.");

        EnsureAvailable(source, offset, length);

        try
        {
            // The strict decoder throws on malformed UTF-8 instead of substituting replacement
            // characters; offset advances only on success.
            string result = new UTF8Encoding(false, throwOnInvalidBytes: true).GetString(source.Slice(offset, length));
            offset += length;
            return result;
        }
        catch (DecoderFallbackException exception)
        {
            throw new InvalidDataException($"Portable key/value snapshot {label} is not valid UTF-8.", exception);
        }
    }

    private static void WriteInt32(Span<byte> destination, ref int offset, int value)
    {
        BinaryPrimitives.WriteInt32LittleEndian(destination[offset..], value);
        offset += 4;
    }

    private static int ReadInt32(ReadOnlySpan<byte> source, ref int offset)
    {
        EnsureAvailable(source, offset, 4);
        int value = BinaryPrimitives.ReadInt32LittleEndian(source[offset..]);
        offset += 4;
        return value;
    }

    private static int ReadPositiveInt32(ReadOnlySpan<byte> source, ref int offset, string label)
    {
        int value = ReadInt32(source, ref offset);
        if (value <= 0)
            throw new InvalidDataException($"Portable key/value snapshot {label} must be positive.");

        return value;
    }

    /// <summary>
    /// Compares offset with Length minus length rather than adding offset and length, so a large
    /// offset cannot overflow into a negative sum that passes.
    /// </summary>
    private static void EnsureAvailable(ReadOnlySpan<byte> source, int offset, int length)
    {
        if (offset < 0 || length < 0 || offset > source.Length - length)
            throw new EndOfStreamException("Portable key/value snapshot is truncated.");
    }
}
