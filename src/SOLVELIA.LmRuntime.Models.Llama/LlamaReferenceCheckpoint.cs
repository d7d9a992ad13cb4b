/*
 * Packs one generation session (token history, last logits and key/value cache) plus its
 * compatibility metadata into a single byte artifact, and unpacks it again with strict checks.
 * Serialize writes a little-endian payload: fixed header bytes, schema version, length-prefixed
 * UTF-8 strings, the counted token and logit arrays, and the separately serialized cache as a
 * length-prefixed block. It then appends the SHA-256 of that payload as the last 32 bytes.
 * Deserialize checks the size limit and that hash first, then reads the fields back in the same
 * order, with bounded counts and truncation checks. Save and Load only add file I/O around these
 * two, and Save returns the metadata by parsing the bytes it just wrote.
 */
using System.Buffers.Binary;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using SOLVELIA.LmRuntime.Abstractions;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>Portable token/logits state for one validated reference session.</summary>
public sealed class LlamaReferenceSessionSnapshot
{
    /// <summary>The value of this property.</summary>
    [Display(Name = "Schema Version")] public int SchemaVersion { get; init; } = 1;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Position")] public int Position { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Token History")] public IReadOnlyList<int> TokenHistory { get; init; } = Array.Empty<int>();
    /// <summary>The value of this property.</summary>
    [Display(Name = "Last Logits")] public IReadOnlyList<float> LastLogits { get; init; } = Array.Empty<float>();
    /// <summary>The value of this property.</summary>
    [Display(Name = "Key Value Cache")] public ReferenceKvCacheSnapshot KeyValueCache { get; init; } = new();
}

/// <summary>Metadata persisted beside a validated session cache.</summary>
public sealed class LlamaSessionPersistenceOptions
{
    /// <summary>The value of this property.</summary>
    [Display(Name = "End Of Sequence Token")] public int? EndOfSequenceTokenId { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Package Version")] public string PackageVersion { get; init; } = RuntimePackageVersion.Current;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Minimum Compatible Package Version")] public string MinimumCompatiblePackageVersion { get; init; } = "2.1.0";
    /// <summary>The value of this property.</summary>
    [Display(Name = "Maximum Compatible Package Version")] public string MaximumCompatiblePackageVersion { get; init; } = RuntimePackageVersion.Current;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Model Sha256")] public string ModelSha256 { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Configuration Fingerprint")] public string ConfigurationFingerprint { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Tokenizer Fingerprint")] public string TokenizerFingerprint { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Cache Layout Fingerprint")] public string CacheLayoutFingerprint { get; init; } = "contiguous-layer-position-head-v1";
    /// <summary>The value of this property.</summary>
    [Display(Name = "Sampler Mode")] public string SamplerMode { get; init; } = "greedy-argmax";
    /// <summary>The value of this property.</summary>
    [Display(Name = "Stop Tokens")] public IReadOnlyList<int> StopTokenIds { get; init; } = Array.Empty<int>();
    /// <summary>The value of this property.</summary>
    [Display(Name = "Generated UTC")] public DateTimeOffset GeneratedUtc { get; init; } = DateTimeOffset.UtcNow;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Claim Status")] public string ClaimStatus { get; init; } = "generated_review_required";
    /// <summary>The value of this property.</summary>
    [Display(Name = "Maximum Byte Count")] public int MaximumByteCount { get; init; } = 536870912;
}

/// <summary>Metadata returned by a successful complete-session deserialization.</summary>
public sealed class LlamaSessionArtifact
{
    /// <summary>The value of this property.</summary>
    [Display(Name = "End Of Sequence Token")] public int? EndOfSequenceTokenId { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Schema Version")] public int SchemaVersion { get; init; } = 1;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Package Version")] public string PackageVersion { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Minimum Compatible Package Version")] public string MinimumCompatiblePackageVersion { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Maximum Compatible Package Version")] public string MaximumCompatiblePackageVersion { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Model Sha256")] public string ModelSha256 { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Configuration Fingerprint")] public string ConfigurationFingerprint { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Tokenizer Fingerprint")] public string TokenizerFingerprint { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Cache Layout Fingerprint")] public string CacheLayoutFingerprint { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Sampler Mode")] public string SamplerMode { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Stop Tokens")] public IReadOnlyList<int> StopTokenIds { get; init; } = Array.Empty<int>();
    /// <summary>The value of this property.</summary>
    [Display(Name = "Generated UTC")] public DateTimeOffset GeneratedUtc { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Claim Status")] public string ClaimStatus { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Content Sha256")] public string ContentSha256 { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Snapshot")] public LlamaReferenceSessionSnapshot Snapshot { get; init; } = new();
}

/// <summary>Serializes bounded, SHA-256 sealed session artifacts containing generation state and key/value cache.</summary>
public static partial class LlamaSessionArtifactSerializer
{
    /// <summary>Current session schema version.</summary>
    public const int SchemaVersion = 1;
    /// <summary>
    /// Fixed header bytes at the start of every payload; Deserialize checks for them only after the
    /// seal matches.
    /// </summary>
    private static readonly byte[] Magic = "UAISES21"u8.ToArray();

    /// <summary>Creates a SHA-256 sealed session artifact.</summary>
    /// <param name="snapshot">Snapshot.</param>
    /// <param name="options">Options.</param>
    public static byte[] Serialize(
        LlamaReferenceSessionSnapshot snapshot,
        LlamaSessionPersistenceOptions options)
    {
        // Both arguments and their contents are checked before anything is written, so a bad input
        // never produces a partial artifact.
        ArgumentNullException.ThrowIfNull(snapshot);
        ArgumentNullException.ThrowIfNull(options);
        ValidateOptions(options);
        ValidateSnapshot(snapshot);
        // The cache is serialized first so its byte length is known and it can be embedded as a
        // length-prefixed block. It is written with the same model digest and layout fingerprint
        // as the header, and Deserialize rejects the artifact if the two disagree.
        byte[] cache = ReferenceKvCacheSerializer.Serialize(
            snapshot.KeyValueCache, options.ModelSha256,
            options.CacheLayoutFingerprint, options.MaximumByteCount);
        using var stream = new MemoryStream();
        // Strings never go through BinaryWriter's own string format. WriteString writes a 4-byte
        // length and raw UTF-8 bytes, which is what ReadString expects. BinaryWriter writes
        // integers little-endian, matching the BinaryPrimitives reads on load.
        using var writer = new BinaryWriter(stream, new UTF8Encoding(false, true), leaveOpen: true);
        writer.Write(Magic);
        // The write order from here to the cache block is the wire format, so any reordering must
        // be mirrored in Deserialize.
        writer.Write(SchemaVersion);
        WriteString(writer, options.PackageVersion);
        WriteString(writer, options.MinimumCompatiblePackageVersion);
        WriteString(writer, options.MaximumCompatiblePackageVersion);
        WriteString(writer, options.ModelSha256);
        WriteString(writer, options.ConfigurationFingerprint);
        WriteString(writer, options.TokenizerFingerprint);
        WriteString(writer, options.CacheLayoutFingerprint);
        WriteString(writer, options.SamplerMode);
        WriteString(writer, options.ClaimStatus);
        // Only whole Unix milliseconds are stored, so sub-millisecond precision and the original
        // offset are lost; on load the value comes back with a zero offset.
        writer.Write(options.GeneratedUtc.ToUniversalTime().ToUnixTimeMilliseconds());
        // -1 marks the absence of an end-of-sequence token, and Deserialize maps -1 back to null.
        writer.Write(options.EndOfSequenceTokenId ?? -1);
        // Each array is written as a 4-byte count followed by its elements, and Deserialize bounds
        // each count before allocating.
        writer.Write(options.StopTokenIds.Count);
        foreach (int id in options.StopTokenIds)
        {
            writer.Write(id);
        }
        writer.Write(snapshot.Position);
        writer.Write(snapshot.TokenHistory.Count);
        foreach (int id in snapshot.TokenHistory)
        {
            writer.Write(id);
        }
        writer.Write(snapshot.LastLogits.Count);
        foreach (float logit in snapshot.LastLogits)
        {
            // Rejecting NaN and infinities here keeps the rule symmetric with Deserialize, which
            // refuses the same values. The throw leaves the partly filled stream behind, and it is
            // discarded.
            if (!float.IsFinite(logit))
            {
                throw new ArgumentException("Complete session state contains a non-finite logit.", nameof(snapshot));
            }
            writer.Write(logit);
        }
        writer.Write(cache.Length);
        writer.Write(cache);
        writer.Flush();
        // The limit covers the sealed artifact, so the payload may use at most MaximumByteCount
        // minus the 32 hash bytes. For example, with a limit of 1000 a payload of 968 bytes seals
        // to exactly 1000 and passes, while 969 throws.
        if (stream.Length > options.MaximumByteCount - 32)
        {
            throw new InvalidDataException($"Complete session artifact exceeds the configured {options.MaximumByteCount} byte limit.");
        }
        byte[] payload = stream.ToArray();
        // The hash is written straight into the tail of the result buffer; the checked addition
        // throws rather than wrapping if the length overflows.
        var sealedBytes = new byte[checked(payload.Length + 32)];
        payload.CopyTo(sealedBytes, 0);
        SHA256.HashData(payload, sealedBytes.AsSpan(payload.Length));
        return sealedBytes;
    }

    /// <summary>Saves the sealed artifact to the file and returns its parsed metadata.</summary>
    /// <param name="path">File path.</param>
    /// <param name="snapshot">Snapshot.</param>
    /// <param name="options">Options.</param>
    public static LlamaSessionArtifact Save(
        string path,
        LlamaReferenceSessionSnapshot snapshot,
        LlamaSessionPersistenceOptions options)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        byte[] bytes = Serialize(snapshot, options);
        string destination = Path.GetFullPath(path);
        // GetDirectoryName returns null for a root path, in which case the current directory is
        // created instead, which is a no-op.
        Directory.CreateDirectory(Path.GetDirectoryName(destination) ?? Directory.GetCurrentDirectory());
        File.WriteAllBytes(destination, bytes);
        // The metadata comes from parsing the in-memory bytes rather than re-reading the file.
        // This re-runs every load-time check and yields ContentSha256 for the caller.
        return Deserialize(bytes, options.MaximumByteCount);
    }

    /// <summary>Loads the file and parses it with strict authenticated validation.</summary>
    /// <param name="path">File path.</param>
    /// <param name="maximumByteCount">Maximum byte count.</param>
    public static LlamaSessionArtifact Load(string path, int maximumByteCount = 536870912)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        return Deserialize(File.ReadAllBytes(Path.GetFullPath(path)), maximumByteCount);
    }

    /// <summary>Parses a sealed artifact after checking its size limit and SHA-256 seal.</summary>
    /// <param name="bytes">Sealed artifact bytes.</param>
    /// <param name="maximumByteCount">Maximum byte count.</param>
    public static LlamaSessionArtifact Deserialize(ReadOnlySpan<byte> bytes, int maximumByteCount = 536870912)
    {
        // This is the same floor ValidateOptions applies, since 32 bytes are always taken by the
        // seal.
        if (maximumByteCount <= 32)
        {
            throw new ArgumentOutOfRangeException(nameof(maximumByteCount));
        }
        // The size check runs before any hashing, so an oversized input is rejected without being
        // read.
        if (bytes.Length > maximumByteCount)
        {
            throw new InvalidDataException($"Complete session artifact exceeds the configured {maximumByteCount} byte limit.");
        }
        // The input must hold at least the header bytes and the seal, so the slices below cannot
        // fail.
        EnsureAvailable(bytes, 0, Magic.Length + 32);
        ReadOnlySpan<byte> payload = bytes[..^32];
        Span<byte> seal = stackalloc byte[32];
        // The seal is checked before any field is parsed, so every later error concerns content
        // whose hash matched.
        SHA256.HashData(payload, seal);
        if (!seal.SequenceEqual(bytes[^32..]))
        {
            throw new InvalidDataException("Complete session artifact seal does not match its content.");
        }
        if (!payload.StartsWith(Magic))
        {
            throw new InvalidDataException("Complete session artifact magic is invalid.");
        }

        // Fields are read in the exact order Serialize writes them.
        int offset = Magic.Length;
        int schemaVersion = ReadInt32(payload, ref offset);
        if (schemaVersion != SchemaVersion)
        {
            throw new InvalidDataException($"Unsupported complete session schema version {schemaVersion}.");
        }
        string packageVersion = ReadString(payload, ref offset, "package version");
        string minimumCompatible = ReadString(payload, ref offset, "minimum compatible package version");
        string maximumCompatible = ReadString(payload, ref offset, "maximum compatible package version");
        string modelSha256 = ReadString(payload, ref offset, "model SHA-256");
        string configurationFingerprint = ReadString(payload, ref offset, "configuration fingerprint");
        string tokenizerFingerprint = ReadString(payload, ref offset, "tokenizer fingerprint");
        string cacheLayoutFingerprint = ReadString(payload, ref offset, "cache layout fingerprint");
        string samplerMode = ReadString(payload, ref offset, "sampler mode");
        string claimStatus = ReadString(payload, ref offset, "claim status");
        var generatedUtc = DateTimeOffset.FromUnixTimeMilliseconds(ReadInt64(payload, ref offset));
        int endOfSequence = ReadInt32(payload, ref offset);
        // Each count is capped by how many 4-byte values the whole payload could hold, so a forged
        // count cannot force a huge allocation. For example, a 400-byte payload allows at most 100
        // entries, and the per-element reads then catch any shortfall.
        var stopTokenIds = new int[ReadBoundedCount(payload, ref offset, payload.Length / sizeof(int), "stop token count")];
        for (int index = 0; index < stopTokenIds.Length; index++)
        {
            stopTokenIds[index] = ReadInt32(payload, ref offset);
        }
        int position = ReadInt32(payload, ref offset);
        var tokenHistory = new int[ReadBoundedCount(payload, ref offset, payload.Length / sizeof(int), "token history count")];
        for (int index = 0; index < tokenHistory.Length; index++)
        {
            tokenHistory[index] = ReadInt32(payload, ref offset);
        }
        var lastLogits = new float[ReadBoundedCount(payload, ref offset, payload.Length / sizeof(float), "logit count")];
        for (int index = 0; index < lastLogits.Length; index++)
        {
            // Logits were written as raw float bits, so they are read as 32-bit integers and
            // reinterpreted.
            lastLogits[index] = BitConverter.Int32BitsToSingle(ReadInt32(payload, ref offset));
            if (!float.IsFinite(lastLogits[index]))
            {
                throw new InvalidDataException("Complete session state contains a non-finite logit.");
            }
        }
        // The cache length is first capped at the payload size, then checked against the bytes
        // actually left after the current offset.
        int cacheLength = ReadBoundedCount(payload, ref offset, payload.Length, "cache length");
        EnsureAvailable(payload, offset, cacheLength);
        // The nested cache parser gets the same overall byte limit as the outer artifact.
        ReferenceKvPortableSnapshot cache = ReferenceKvCacheSerializer.Deserialize(payload.Slice(offset, cacheLength), maximumByteCount);
        offset += cacheLength;
        // Every payload byte must be consumed, so appended data is rejected even though the seal
        // matched.
        if (offset != payload.Length)
        {
            throw new InvalidDataException("Complete session artifact has trailing bytes.");
        }
        // The embedded cache was written with the artifact's model digest and layout, so any other
        // pair means the two parts do not belong together.
        if (!string.Equals(cache.ModelArtifactFingerprint, modelSha256, StringComparison.Ordinal) ||
            !string.Equals(cache.CacheLayoutFingerprint, cacheLayoutFingerprint, StringComparison.Ordinal))
        {
            throw new InvalidDataException("Complete session cache does not match the artifact model or cache layout.");
        }

        var snapshot = new LlamaReferenceSessionSnapshot
        {
            Position = position,
            TokenHistory = tokenHistory,
            LastLogits = lastLogits,
            KeyValueCache = cache.Snapshot
        };
        // This repeats the in-memory rules on the loaded state. A position that disagrees with the
        // history or cache surfaces here as an ArgumentException rather than InvalidDataException.
        ValidateSnapshot(snapshot);

        // ContentSha256 is the lowercase hex form of the seal, which is the hash of the payload
        // without its trailing 32 bytes.
        return new LlamaSessionArtifact
        {
            EndOfSequenceTokenId = endOfSequence == -1 ? null : endOfSequence,
            SchemaVersion = schemaVersion,
            PackageVersion = packageVersion,
            MinimumCompatiblePackageVersion = minimumCompatible,
            MaximumCompatiblePackageVersion = maximumCompatible,
            ModelSha256 = modelSha256,
            ConfigurationFingerprint = configurationFingerprint,
            TokenizerFingerprint = tokenizerFingerprint,
            CacheLayoutFingerprint = cacheLayoutFingerprint,
            SamplerMode = samplerMode,
            StopTokenIds = stopTokenIds,
            GeneratedUtc = generatedUtc,
            ClaimStatus = claimStatus,
            ContentSha256 = Convert.ToHexString(seal).ToLowerInvariant(),
            Snapshot = snapshot
        };
    }

    /// <summary>
    /// The string fields only need to be non-blank, and their content is not otherwise checked.
    /// </summary>
    private static void ValidateOptions(LlamaSessionPersistenceOptions options)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(options.PackageVersion);
        ArgumentException.ThrowIfNullOrWhiteSpace(options.MinimumCompatiblePackageVersion);
        ArgumentException.ThrowIfNullOrWhiteSpace(options.MaximumCompatiblePackageVersion);
        ArgumentException.ThrowIfNullOrWhiteSpace(options.ModelSha256);
        ArgumentException.ThrowIfNullOrWhiteSpace(options.ConfigurationFingerprint);
        ArgumentException.ThrowIfNullOrWhiteSpace(options.TokenizerFingerprint);
        ArgumentException.ThrowIfNullOrWhiteSpace(options.CacheLayoutFingerprint);
        ArgumentException.ThrowIfNullOrWhiteSpace(options.SamplerMode);
        ArgumentException.ThrowIfNullOrWhiteSpace(options.ClaimStatus);
        ArgumentNullException.ThrowIfNull(options.StopTokenIds);
        // More than 32 is required because the seal alone takes 32 bytes of the limit.
        if (options.MaximumByteCount <= 32)
        {
            throw new ArgumentOutOfRangeException(nameof(options), "MaximumByteCount is too small.");
        }
    }

    /// <summary>
    /// Called on both save and load, so the same three-way consistency holds for any snapshot that
    /// crosses the format.
    /// </summary>
    private static void ValidateSnapshot(LlamaReferenceSessionSnapshot snapshot)
    {
        if (snapshot.SchemaVersion != SchemaVersion)
        {
            throw new ArgumentException($"Unsupported in-memory session snapshot version {snapshot.SchemaVersion}.", nameof(snapshot));
        }
        ArgumentNullException.ThrowIfNull(snapshot.TokenHistory);
        ArgumentNullException.ThrowIfNull(snapshot.LastLogits);
        ArgumentNullException.ThrowIfNull(snapshot.KeyValueCache);
        // Position, token history length and the cache's used-token count must all agree. For
        // example, 5 history entries require Position 5 and a cache holding 5 used tokens; a
        // negative Position is refused outright.
        if (snapshot.Position < 0 ||
            snapshot.Position != snapshot.TokenHistory.Count ||
            snapshot.Position != snapshot.KeyValueCache.UsedTokenCount)
        {
            throw new ArgumentException("Session position, token history, and key/value used-token count must match.", nameof(snapshot));
        }
    }

    /// <summary>
    /// The UTF-8 encoding here throws on invalid UTF-16 such as a lone surrogate instead of
    /// silently substituting characters.
    /// </summary>
    private static void WriteString(BinaryWriter writer, string value)
    {
        byte[] bytes = new UTF8Encoding(false, true).GetBytes(value);
        writer.Write(bytes.Length);
        writer.Write(bytes);
    }

    private static string ReadString(ReadOnlySpan<byte> source, ref int offset, string label)
    {
        // Each string is capped at 16,777,216 bytes before its bytes are touched.
        int length = ReadBoundedCount(source, ref offset, 16777216, label + " length");
        EnsureAvailable(source, offset, length);
        try
        {
            // Decoding uses a throwing UTF-8 encoding, so malformed sequences are reported rather
            // than replaced. The offset only advances once decoding has succeeded.
            string value = new UTF8Encoding(false, true).GetString(source.Slice(offset, length));
            offset += length;
            return value;
        }
        catch (DecoderFallbackException exception)
        {
            throw new InvalidDataException("Complete session " + label + " is not valid UTF-8.", exception);
        }
    }

    /// <summary>
    /// Used wherever a stored number sizes a later read or allocation; it rejects negative values
    /// and anything above the caller's maximum.
    /// </summary>
    private static int ReadBoundedCount(
        ReadOnlySpan<byte> source,
        ref int offset,
        int maximum,
        string label)
    {
        int value = ReadInt32(source, ref offset);
        if (value < 0 || value > maximum)
        {
            throw new InvalidDataException("Complete session " + label + " is outside the accepted range.");
        }
        return value;
    }

    private static int ReadInt32(ReadOnlySpan<byte> source, ref int offset)
    {
        EnsureAvailable(source, offset, sizeof(int));
        // Reads are fixed little-endian, so the format does not depend on the machine's byte
        // order.
        int value = BinaryPrimitives.ReadInt32LittleEndian(source.Slice(offset, sizeof(int)));
        offset += sizeof(int);
        return value;
    }

    private static long ReadInt64(ReadOnlySpan<byte> source, ref int offset)
    {
        EnsureAvailable(source, offset, sizeof(long));
        long value = BinaryPrimitives.ReadInt64LittleEndian(source.Slice(offset, sizeof(long)));
        offset += sizeof(long);
        return value;
    }

    private static void EnsureAvailable(ReadOnlySpan<byte> source, int offset, int length)
    {
        // The check is written as offset > Length - length so that a large length cannot overflow
        // an addition. For example, with 10 bytes, offset 8 and length 4, 8 > 6 reports
        // truncation.
        if (offset < 0 || length < 0 || offset > source.Length - length)
        {
            throw new EndOfStreamException("Complete session artifact is truncated.");
        }
    }
}
