/*
 * Holds attention keys and values for every layer and token position in two flat float arrays
 * sized for the whole context. Write stores all heads of one position at once and raises the
 * used-token count to cover it; GetKey and GetValue return views and accept only positions below
 * that count. CreateSnapshot copies the full arrays, CreateDiagnosticSnapshot hashes only the used
 * prefix, and Restore replaces contents from a snapshot after checking it completely. Reset zeroes
 * both arrays and the count.
 */
using System.Buffers.Binary;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;

namespace SOLVELIA.LmRuntime.Models.Llama;

public sealed class ReferenceKvCache : IReferenceKvCache
{
    /// <summary>
    /// Keys and values share one layout and one Offset calculation, so a position's key and value
    /// sit at the same index in each array.
    /// </summary>
    private readonly float[] _keys;
    private readonly float[] _values;
    /// <summary>
    /// Highest written position plus one. Write can only raise it; Reset and Restore set it
    /// directly.
    /// </summary>
    private int _usedTokenCount;

    /// <summary>
    /// The fingerprint comes from geometry alone, e.g. geometry:2:4:2:3, so caches built this way
    /// with equal geometry accept each other's snapshots.
    /// </summary>
    public ReferenceKvCache(int layerCount, int contextLength, int keyValueHeadCount, int headWidth)
        : this(
            layerCount,
            contextLength,
            keyValueHeadCount,
            headWidth,
            $"geometry:{layerCount}:{contextLength}:{keyValueHeadCount}:{headWidth}")
    {
    }

    public ReferenceKvCache(
        int layerCount,
        int contextLength,
        int keyValueHeadCount,
        int headWidth,
        string configurationFingerprint)
    {
        if (layerCount <= 0) throw new ArgumentOutOfRangeException(nameof(layerCount));
        if (contextLength <= 0) throw new ArgumentOutOfRangeException(nameof(contextLength));
        if (keyValueHeadCount <= 0) throw new ArgumentOutOfRangeException(nameof(keyValueHeadCount));
        if (headWidth <= 0) throw new ArgumentOutOfRangeException(nameof(headWidth));
        ArgumentException.ThrowIfNullOrWhiteSpace(configurationFingerprint);

        LayerCount = layerCount;
        ContextLength = contextLength;
        KeyValueHeadCount = keyValueHeadCount;
        HeadWidth = headWidth;
        ConfigurationFingerprint = configurationFingerprint;

        // Checked, so an oversized geometry throws OverflowException before allocating. Both
        // arrays start zeroed.
        int length = checked(layerCount * contextLength * keyValueHeadCount * headWidth);
        _keys = new float[length];
        _values = new float[length];
    }

    [Display(Name = "Layer Count")]
    public int LayerCount { get; }

    [Display(Name = "Context Length")]
    public int ContextLength { get; }

    [Display(Name = "Key Value Head Count")]
    public int KeyValueHeadCount { get; }

    [Display(Name = "Head Width")]
    public int HeadWidth { get; }

    [Display(Name = "Used Token Count")]
    public int UsedTokenCount => _usedTokenCount;

    [Display(Name = "Configuration Fingerprint")]
    public string ConfigurationFingerprint { get; }

    [Display(Name = "Write Behavior")]
    public ReferenceKvWriteBehavior WriteBehavior => ReferenceKvWriteBehavior.AppendOrOverwrite;

    public void Write(int layerIndex, int position, ReadOnlySpan<float> key, ReadOnlySpan<float> value)
    {
        ValidateLayer(layerIndex);
        // Any position below ContextLength is writable, including one already written, which is
        // overwritten in place.
        ValidateWritablePosition(position);

        // Each call supplies every head of the position: 2 heads of width 3 need spans of exactly
        // 6.
        int expected = checked(KeyValueHeadCount * HeadWidth);
        if (key.Length != expected)
            throw new ArgumentException($"Key width {key.Length} does not match required width {expected}.", nameof(key));

        if (value.Length != expected)
            throw new ArgumentException($"Value width {value.Length} does not match required width {expected}.", nameof(value));

        // Head 0 starts a contiguous run covering all heads of this position, so one copy per
        // array fills it.
        int destination = Offset(layerIndex, position, 0);
        key.CopyTo(_keys.AsSpan(destination, expected));
        value.CopyTo(_values.AsSpan(destination, expected));

        // Writing position 5 into an empty cache sets the count to 6, making positions 0 to 4
        // readable as well; unwritten slots read as zeros after construction or Reset.
        _usedTokenCount = Math.Max(_usedTokenCount, position + 1);
    }

    public ReadOnlySpan<float> GetKey(int layerIndex, int position, int headIndex)
    {
        ValidateReadableCoordinates(layerIndex, position, headIndex);
        // The span views the live array rather than a copy, so a later Write, Reset or Restore
        // changes what it shows.
        return _keys.AsSpan(Offset(layerIndex, position, headIndex), HeadWidth);
    }

    public ReadOnlySpan<float> GetValue(int layerIndex, int position, int headIndex)
    {
        ValidateReadableCoordinates(layerIndex, position, headIndex);
        return _values.AsSpan(Offset(layerIndex, position, headIndex), HeadWidth);
    }

    public void Reset()
    {
        Array.Clear(_keys);
        Array.Clear(_values);
        _usedTokenCount = 0;
    }

    /// <summary>
    /// Keys and Values are copies of the full-capacity arrays, slots past UsedTokenCount included,
    /// so later writes do not alter the snapshot. Version 1 is what Restore demands.
    /// </summary>
    public ReferenceKvCacheSnapshot CreateSnapshot()
    {
        return new ReferenceKvCacheSnapshot
        {
            SchemaVersion = 1,
            ConfigurationFingerprint = ConfigurationFingerprint,
            LayerCount = LayerCount,
            ContextLength = ContextLength,
            KeyValueHeadCount = KeyValueHeadCount,
            HeadWidth = HeadWidth,
            UsedTokenCount = UsedTokenCount,
            Keys = _keys.ToArray(),
            Values = _values.ToArray()
        };
    }

    /// <summary>
    /// Covers only positions below UsedTokenCount in every layer, keys then values per position, so
    /// stale slots beyond the count never change the digest.
    /// </summary>
    public ReferenceKvCacheDiagnosticSnapshot CreateDiagnosticSnapshot()
    {
        using IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        Span<byte> encoded = stackalloc byte[sizeof(int)];

        for (int layer = 0; layer < LayerCount; layer++)
        {
            for (int position = 0; position < UsedTokenCount; position++)
            {
                int offset = Offset(layer, position, 0);
                int count = checked(KeyValueHeadCount * HeadWidth);
                AppendFloatValues(hash, _keys.AsSpan(offset, count), encoded);
                AppendFloatValues(hash, _values.AsSpan(offset, count), encoded);
            }
        }

        return new ReferenceKvCacheDiagnosticSnapshot
        {
            ConfigurationFingerprint = ConfigurationFingerprint,
            UsedTokenCount = UsedTokenCount,
            ContentSha256 = Convert.ToHexString(hash.GetHashAndReset()).ToLowerInvariant()
        };
    }

    public void Restore(ReferenceKvCacheSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        if (snapshot.SchemaVersion != 1)
            throw new ArgumentException(
                $"Unsupported key/value cache snapshot schema version {snapshot.SchemaVersion}.",
                nameof(snapshot));

        if (!string.Equals(
                snapshot.ConfigurationFingerprint,
                ConfigurationFingerprint,
                StringComparison.Ordinal))
        {
            throw new ArgumentException(
                "The key/value cache snapshot configuration fingerprint is incompatible with this cache.",
                nameof(snapshot));
        }

        if (snapshot.LayerCount != LayerCount ||
            snapshot.ContextLength != ContextLength ||
            snapshot.KeyValueHeadCount != KeyValueHeadCount ||
            snapshot.HeadWidth != HeadWidth)
        {
            throw new ArgumentException(
                "The key/value cache snapshot geometry is incompatible with this cache.",
                nameof(snapshot));
        }

        // Both payloads must be full-capacity, which lets the loops below index snapshot.Values
        // using the key array's length.
        if (snapshot.Keys.Count != _keys.Length || snapshot.Values.Count != _values.Length)
            throw new ArgumentException(
                "The key/value cache snapshot payload length is invalid.",
                nameof(snapshot));

        // The unsigned cast rejects a negative count along with one above ContextLength; a count
        // equal to ContextLength is accepted.
        if ((uint)snapshot.UsedTokenCount > (uint)ContextLength)
            throw new ArgumentException(
                "The snapshot used-token count exceeds cache capacity.",
                nameof(snapshot));

        // Validate first, copy second, and commit UsedTokenCount last. A non-finite scalar
        // therefore leaves the cache observably unchanged.
        for (int i = 0; i < _keys.Length; i++)
        {
            float key = snapshot.Keys[i];
            float value = snapshot.Values[i];
            if (!float.IsFinite(key) || !float.IsFinite(value))
            {
                throw new ArgumentException(
                    $"The key/value cache snapshot contains a non-finite scalar at index {i}.",
                    nameof(snapshot));
            }
        }

        for (int i = 0; i < _keys.Length; i++)
        {
            _keys[i] = snapshot.Keys[i];
            _values[i] = snapshot.Values[i];
        }

        _usedTokenCount = snapshot.UsedTokenCount;
    }

    private static void AppendFloatValues(
        IncrementalHash hash,
        ReadOnlySpan<float> values,
        Span<byte> encodedValue)
    {
        foreach (float value in values)
        {
            // Hashes raw IEEE bits in little-endian order, so the digest does not depend on host
            // byte order, and 0 and -0 hash differently.
            BinaryPrimitives.WriteInt32LittleEndian(encodedValue, BitConverter.SingleToInt32Bits(value));
            hash.AppendData(encodedValue);
        }
    }

    private int Offset(int layerIndex, int position, int headIndex)
    {
        // Example with context 4, 2 heads and width 3: layer 1, position 2, head 1 gives ((4 + 2)
        // × 2 + 1) × 3 = 39.
        return checked(((layerIndex * ContextLength + position) * KeyValueHeadCount + headIndex) * HeadWidth);
    }

    private void ValidateLayer(int layerIndex)
    {
        if ((uint)layerIndex >= (uint)LayerCount)
            throw new ArgumentOutOfRangeException(nameof(layerIndex));
    }

    private void ValidateWritablePosition(int position)
    {
        if ((uint)position >= (uint)ContextLength)
            throw new ArgumentOutOfRangeException(nameof(position));
    }

    private void ValidateReadableCoordinates(int layerIndex, int position, int headIndex)
    {
        ValidateLayer(layerIndex);

        // Reads are bounded by UsedTokenCount, not ContextLength, so a position past the count
        // throws even though its slot exists.
        if ((uint)position >= (uint)_usedTokenCount)
            throw new ArgumentOutOfRangeException(nameof(position), "The requested cache position has not been written.");

        if ((uint)headIndex >= (uint)KeyValueHeadCount)
            throw new ArgumentOutOfRangeException(nameof(headIndex));
    }
}
