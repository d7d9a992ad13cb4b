/*
 * Parses the header, metadata key-value section and tensor-information records of a GGUF file into
 * a GgufModel, checking each field as it is read and failing with a coded GgufFormatException that
 * carries the byte offset of the bad field. Read makes a single forward pass: it reads the raw
 * header from the FileStream to settle byte order and version, then a GgufBinaryReader in that
 * byte order reads the counts, metadata and tensor records. Tensor records are first kept as
 * pending descriptors, because their offsets are relative to a data region whose start depends on
 * the metadata alignment and on where the records end. Absolute offsets, file bounds and overlaps
 * are checked only after that region's start is known. TryRead wraps Read and turns the expected
 * failure kinds into one diagnostic.
 */
namespace SOLVELIA.LmRuntime.Gguf;

using System.Buffers;
using System.Buffers.Binary;
using System.Text;
using SOLVELIA.LmRuntime.Tensors;

/// <summary>
/// Provides validating read-only access to the metadata and tensor catalog in GGUF files.
/// </summary>
/// <remarks>
/// The reader maps only tensor metadata records from a bounded, forward-only stream.
/// It does not load tensor payloads and treats the supplied file as immutable during parsing.
/// </remarks>
public static class GgufReader
{
    /// <summary>
    /// The four ASCII bytes that the first four header bytes must equal, compared byte for byte in
    /// ReadHeader.
    /// </summary>
    private static readonly byte[] MagicBytes =
    [
        (byte)'G',
        (byte)'G',
        (byte)'U',
        (byte)'F',
    ];

    /// <summary>
    /// No byte-order mark is emitted, and invalid byte sequences throw DecoderFallbackException
    /// instead of becoming replacement characters, which ReadString turns into an invalid_utf8
    /// error.
    /// </summary>
    private static readonly UTF8Encoding StrictUtf8 = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    /// <summary>
    /// Parses a GGUF file and returns its validated metadata and tensor catalog.
    /// </summary>
    /// <param name="path">A readable GGUF file path.</param>
    /// <param name="options">Structural limits and byte-order handling.</param>
    /// <returns>A validated model descriptor.</returns>
    /// <exception cref="ArgumentException"><paramref name="path"/> is null, empty or whitespace.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="options"/> is null.</exception>
    /// <exception cref="IOException">The file cannot be opened or read.</exception>
    /// <exception cref="GgufFormatException">The content violates GGUF structural requirements.</exception>
    /// <exception cref="UnauthorizedAccessException">Access to the file is denied.</exception>
    public static GgufModel Read(string path, GgufParseOptions options)
    {
        // Whitespace-only paths are rejected here as well as null and empty ones, so File.Open is
        // never reached with them.
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException("The GGUF path must not be empty.", nameof(path));
        }

        ArgumentNullException.ThrowIfNull(options);

        using FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        (uint version, GgufByteOrder byteOrder) = ReadHeader(stream, options);
        using GgufBinaryReader reader = new(stream, byteOrder, true);
        (ulong tensorCount, ulong metadataCount) = ReadCatalogCounts(reader, options);
        Dictionary<string, GgufMetadataValue> metadata = ReadMetadata(reader, metadataCount, options);

        // Alignment must be settled before the tensor records are read, because each stored
        // relative offset is checked against it. The offset passed is where the tensor records
        // begin, since the position of the alignment key itself is not kept.
        uint alignment = ReadAlignment(metadata, offset: checked((ulong)reader.Position));
        // Records are read into pending descriptors because the data-region start that turns
        // relative offsets into absolute ones depends on where this pass ends.
        List<PendingTensorDescriptor> pendingTensors = ReadPendingTensors(reader, tensorCount, alignment, options);
        // The data region begins at the first alignment boundary at or after the end of the tensor
        // records, for example 1000 with alignment 32 gives 1024.
        ulong dataOffset = ResolveTensorDataOffset(tensorInfoEnd: checked((ulong)reader.Position), alignment);
        // The actual stream length is the upper bound every tensor's end offset must respect.
        List<GgufTensorDescriptor> tensors = MaterializeTensors(pendingTensors, dataOffset, stream.Length);
        // Overlap is checked after materializing, because it needs absolute offsets and byte
        // lengths together.
        ValidateNonOverlappingTensorRanges(tensors);

        return new GgufModel
        {
            Path = path,
            Version = version,
            ByteOrder = byteOrder,
            FileLength = stream.Length,
            Metadata = metadata,
            Tensors = tensors,
            TensorDataOffset = dataOffset,
            Alignment = alignment,
            Shard = ReadShardInfo(metadata),
            ArtifactKind = InferArtifactKind(metadata, tensors.Count),
        };
    }

    /// <summary>
    /// Reads the fixed 8-byte prefix directly from the stream, before any byte order is known:
    /// bytes 0 to 3 hold the magic and bytes 4 to 7 hold the version.
    /// </summary>
    private static (uint Version, GgufByteOrder ByteOrder) ReadHeader(
        FileStream stream,
        GgufParseOptions options)
    {
        // Checking the length first reports a short file as truncated_header with offset 0,
        // instead of the EndOfStreamException ReadExactly would raise.
        if (stream.Length < 8)
        {
            throw Format(
                "truncated_header",
                "The GGUF header requires at least 8 bytes.",
                byteOffset: 0);
        }

        Span<byte> header = stackalloc byte[8];
        ReadExactly(stream, header);
        if (!header[..4].SequenceEqual(MagicBytes))
        {
            throw Format(
                "invalid_magic",
                "The file does not start with the GGUF magic bytes.",
                byteOffset: 0);
        }

        // The same four version bytes decide the byte order and are then decoded in it. When the
        // options force an order, a file written in the other order decodes to an unsupported
        // version and fails just below.
        GgufByteOrder byteOrder = ResolveByteOrder(header[4..], options.ByteOrder);
        uint version = ReadUInt32(header[4..], byteOrder);
        // Only versions 2 and 3 are accepted; for example a little-endian file with version 1
        // fails here with offset 4.
        if (version is not (2 or 3))
        {
            throw Format(
                "unsupported_version",
                $"Unsupported GGUF version {version}.",
                byteOffset: 4);
        }

        return (version, byteOrder);
    }

    /// <summary>
    /// Both counts are read before either is checked. The error offsets 8 and 16 are where the
    /// tensor count and metadata count sit, right after the 8-byte prefix.
    /// </summary>
    private static (ulong TensorCount, ulong MetadataCount) ReadCatalogCounts(
        GgufBinaryReader reader,
        GgufParseOptions options)
    {
        ulong tensorCount = reader.ReadUInt64();
        ulong metadataCount = reader.ReadUInt64();
        if (tensorCount > options.MaxTensorCount)
        {
            throw Format(
                "tensor_count_limit",
                $"Tensor count {tensorCount} exceeds configured limit {options.MaxTensorCount}.",
                byteOffset: 8);
        }

        if (metadataCount > options.MaxMetadataCount)
        {
            throw Format(
                "metadata_count_limit",
                $"Metadata count {metadataCount} exceeds configured limit {options.MaxMetadataCount}.",
                byteOffset: 16);
        }

        return (tensorCount, metadataCount);
    }

    /// <summary>
    /// Reads exactly metadataCount key, type and value triples in order. Each key is validated for
    /// characters and uniqueness before its value is read, so a bad key is reported at the key's
    /// offset.
    /// </summary>
    private static Dictionary<string, GgufMetadataValue> ReadMetadata(
        GgufBinaryReader reader,
        ulong metadataCount,
        GgufParseOptions options)
    {
        // Capacity is capped at 65,536 so a large declared count cannot force a large up-front
        // allocation, and the checked cast cannot fail under that cap. Keys compare ordinally, so
        // case variants are distinct keys.
        Dictionary<string, GgufMetadataValue> metadata = new(
            capacity: checked((int)Math.Min(metadataCount, 65_536)),
            StringComparer.Ordinal);

        for (ulong index = 0; index < metadataCount; index++)
        {
            ulong keyOffset = checked((ulong)reader.Position);
            string key = ReadString(reader, options);
            ValidateMetadataKey(key, keyOffset);

            if (metadata.ContainsKey(key))
            {
                throw Format(
                    "duplicate_metadata_key",
                    $"Duplicate GGUF metadata key '{key}'.",
                    byteOffset: keyOffset);
            }

            ulong typeOffset = checked((ulong)reader.Position);
            // The raw 32-bit type is cast without a range check. An undefined value reaches the
            // default arm of ReadValue and is reported at typeOffset.
            GgufMetadataValueType type = (GgufMetadataValueType)reader.ReadUInt32();
            metadata.Add(key, ReadValue(reader, type, options, depth: 0, typeOffset));
        }

        return metadata;
    }

    /// <summary>
    /// Reads tensorCount records of name, dimensions, GGML type and stored offset. It rejects blank
    /// or repeated names and offsets that are not a multiple of the alignment, and computes each
    /// byte length from type and element count.
    /// </summary>
    private static List<PendingTensorDescriptor> ReadPendingTensors(
        GgufBinaryReader reader,
        ulong tensorCount,
        uint alignment,
        GgufParseOptions options)
    {
        HashSet<string> names = new(StringComparer.Ordinal);
        List<PendingTensorDescriptor> tensors = new(
            capacity: checked((int)Math.Min(tensorCount, 65_536)));

        for (ulong tensorIndex = 0; tensorIndex < tensorCount; tensorIndex++)
        {
            ulong tensorOffset = checked((ulong)reader.Position);
            string name = ReadString(reader, options);
            if (string.IsNullOrWhiteSpace(name))
            {
                throw Format(
                    "empty_tensor_name",
                    "GGUF tensor names must not be empty.",
                    byteOffset: tensorOffset);
            }

            // HashSet.Add returns false for a name already seen, so the second occurrence is the
            // one reported, at the start of its own record.
            if (!names.Add(name))
            {
                throw Format(
                    "duplicate_tensor_name",
                    $"Duplicate GGUF tensor name '{name}'.",
                    byteOffset: tensorOffset);
            }

            (ulong[] dimensions, ulong elementCount) =
                ReadTensorDimensions(reader, name, options);

            ulong typeOffset = checked((ulong)reader.Position);
            GgmlTensorType type = (GgmlTensorType)reader.ReadUInt32();

            ulong relativeOffset = checked((ulong)reader.Position);
            ulong storedRelativeOffset = reader.ReadUInt64();
            // Alignment has been checked to be at least 8, so this modulo never divides by zero.
            // For example, offset 96 passes with alignment 32 and offset 100 fails.
            if (storedRelativeOffset % alignment != 0)
            {
                throw Format(
                    "unaligned_tensor_offset",
                    $"Tensor '{name}' offset {storedRelativeOffset} is not aligned to {alignment} bytes.",
                    byteOffset: relativeOffset);
            }

            // The type offset is passed so that any type-related failure points at the type field
            // rather than at the offset field just read.
            ulong byteLength = ComputeTensorByteLength(type, elementCount, name, typeOffset);

            tensors.Add(new PendingTensorDescriptor(
                name,
                dimensions,
                type,
                elementCount,
                storedRelativeOffset,
                byteLength));
        }

        return tensors;
    }

    /// <summary>
    /// Reads a 32-bit dimension count followed by one 64-bit size per dimension, and returns the
    /// sizes together with their product.
    /// </summary>
    private static (ulong[] Dimensions, ulong ElementCount) ReadTensorDimensions(
        GgufBinaryReader reader,
        string tensorName,
        GgufParseOptions options)
    {
        // A count above int.MaxValue fails this checked cast with OverflowException, which TryRead
        // reports as integer_overflow instead of invalid_dimension_count.
        int dimensionCount = checked((int)reader.ReadUInt32());
        if (dimensionCount <= 0 || dimensionCount > options.MaxDimensionCount)
        {
            throw Format(
                "invalid_dimension_count",
                $"Tensor '{tensorName}' has invalid dimension count {dimensionCount}.",
                byteOffset: checked((ulong)reader.Position - sizeof(uint)));
        }

        ulong[] dimensions = new ulong[dimensionCount];
        ulong elementCount = 1;
        for (int dimension = 0; dimension < dimensionCount; dimension++)
        {
            ulong dimensionOffset = checked((ulong)reader.Position);
            ulong value = reader.ReadUInt64();
            // A zero size is rejected because it would make the element count zero for a tensor
            // that still has a record.
            if (value == 0)
            {
                throw Format(
                    "zero_tensor_dimension",
                    $"Tensor '{tensorName}' has a zero dimension.",
                    byteOffset: dimensionOffset);
            }

            dimensions[dimension] = value;
            try
            {
                // The running product is checked at every step, for example sizes 4096 and 32000
                // give 131,072,000. The error points at the size that first makes it overflow.
                elementCount = checked(elementCount * value);
            }
            catch (OverflowException exception)
            {
                throw Format(
                    "tensor_element_count_overflow",
                    $"Tensor '{tensorName}' element count overflows UInt64.",
                    byteOffset: dimensionOffset,
                    innerException: exception);
            }
        }

        return (dimensions, elementCount);
    }

    /// <summary>
    /// Delegates the size calculation to TensorTypeTraitsCatalog and translates its three exception
    /// kinds into format errors, each reported at the tensor's type field.
    /// </summary>
    private static ulong ComputeTensorByteLength(
        GgmlTensorType type,
        ulong elementCount,
        string tensorName,
        ulong typeOffset)
    {
        try
        {
            return TensorTypeTraitsCatalog.ComputeByteLength(type, elementCount);
        }
        catch (NotSupportedException exception)
        {
            throw Format(
                "unsupported_tensor_type",
                $"Tensor '{tensorName}' uses unsupported GGML type value {(uint)type}.",
                byteOffset: typeOffset,
                innerException: exception);
        }
        catch (ArgumentOutOfRangeException exception)
        {
            throw Format(
                "invalid_quantized_element_count",
                $"Tensor '{tensorName}' has an element count incompatible with {type}.",
                byteOffset: typeOffset,
                innerException: exception);
        }
        catch (OverflowException exception)
        {
            throw Format(
                "tensor_byte_length_overflow",
                $"Tensor '{tensorName}' byte length overflows UInt64.",
                byteOffset: typeOffset,
                innerException: exception);
        }
    }

    /// <summary>
    /// Wraps AlignTo so an overflow near the top of the 64-bit range becomes a coded format error
    /// at the end of the tensor records.
    /// </summary>
    private static ulong ResolveTensorDataOffset(ulong tensorInfoEnd, uint alignment)
    {
        try
        {
            return AlignTo(tensorInfoEnd, alignment);
        }
        catch (OverflowException exception)
        {
            throw Format(
                "tensor_data_offset_overflow",
                "The aligned tensor-data offset overflows UInt64.",
                byteOffset: tensorInfoEnd,
                innerException: exception);
        }
    }

    /// <summary>
    /// Turns pending descriptors into final ones by adding the data-region start, and keeps the
    /// input order. Every tensor must end at or before the file length.
    /// </summary>
    private static List<GgufTensorDescriptor> MaterializeTensors(
        IReadOnlyList<PendingTensorDescriptor> pendingTensors,
        ulong dataOffset,
        long fileLength)
    {
        List<GgufTensorDescriptor> tensors = new(pendingTensors.Count);
        foreach (PendingTensorDescriptor pending in pendingTensors)
        {
            ulong absoluteOffset;
            ulong endOffset;
            try
            {
                // Worked case: data offset 1024 plus relative offset 256 gives 1280, and a
                // 512-byte length ends at 1792. The file must then be at least 1792 bytes long.
                absoluteOffset = checked(dataOffset + pending.RelativeOffset);
                endOffset = checked(absoluteOffset + pending.ByteLength);
            }
            catch (OverflowException exception)
            {
                throw Format(
                    "tensor_offset_overflow",
                    $"Tensor '{pending.Name}' absolute offset or end position overflows UInt64.",
                    byteOffset: dataOffset,
                    innerException: exception);
            }

            // An end equal to the file length is allowed, so a tensor may run exactly to the last
            // byte.
            if (endOffset > checked((ulong)fileLength))
            {
                throw Format(
                    "tensor_out_of_bounds",
                    $"Tensor '{pending.Name}' exceeds GGUF file bounds.",
                    byteOffset: absoluteOffset);
            }

            tensors.Add(new GgufTensorDescriptor
            {
                Name = pending.Name,
                Dimensions = pending.Dimensions,
                GgmlType = pending.Type,
                ElementCount = pending.ElementCount,
                RelativeOffset = pending.RelativeOffset,
                AbsoluteOffset = absoluteOffset,
                ByteLength = pending.ByteLength,
            });
        }

        return tensors;
    }


    /// <summary>
    /// Attempts to parse a GGUF file without allowing parser failures to escape.
    /// </summary>
    /// <param name="path">A readable GGUF file path.</param>
    /// <param name="options">Structural limits and byte-order handling. Uses defaults when omitted.</param>
    /// <returns>A success result with the model, or a failure result with diagnostics.</returns>
    public static GgufParseResult TryRead(string path, GgufParseOptions? options = null)
    {
        // Only the exception kinds caught below become diagnostics, and any other exception type
        // still propagates to the caller. A null options argument is replaced with defaults before
        // Read sees it.
        try
        {
            return new GgufParseResult
            {
                Model = Read(path, options ?? new GgufParseOptions()),
            };
        }
        catch (GgufFormatException exception)
        {
            // Format errors keep their own code and byte offset. The broader kinds below carry no
            // offset and use fixed codes.
            return Failure(exception.Code, exception.Message, exception.ByteOffset);
        }
        catch (EndOfStreamException exception)
        {
            return Failure("unexpected_end_of_file", exception.Message, byteOffset: null);
        }
        catch (OverflowException exception)
        {
            return Failure("integer_overflow", exception.Message, byteOffset: null);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // ArgumentException also covers the blank-path check in Read, so a blank path is
            // reported as io_error.
            return Failure("io_error", exception.Message, byteOffset: null);
        }
    }

    /// <summary>
    /// A failure result holds exactly one diagnostic and leaves Model unset.
    /// </summary>
    private static GgufParseResult Failure(string code, string message, ulong? byteOffset)
    {
        return new GgufParseResult
        {
            Diagnostics =
            [
                new GgufDiagnostic
                {
                    Code = code,
                    Message = message,
                    ByteOffset = byteOffset,
                },
            ],
        };
    }

    /// <summary>
    /// Carries everything a final descriptor needs except the absolute offset, which can only be
    /// computed once the data-region start is known.
    /// </summary>
    private sealed record PendingTensorDescriptor(
        string Name,
        IReadOnlyList<ulong> Dimensions,
        GgmlTensorType Type,
        ulong ElementCount,
        ulong RelativeOffset,
        ulong ByteLength);

    /// <summary>
    /// Decodes one value of the given type, calling ReadArray for nested arrays. depth is the
    /// current array nesting level: 0 for a top-level metadata value.
    /// </summary>
    private static GgufMetadataValue ReadValue(
        GgufBinaryReader reader,
        GgufMetadataValueType type,
        GgufParseOptions options,
        int depth,
        ulong typeOffset)
    {
        try
        {
            return type switch
            {
                GgufMetadataValueType.UInt8 => GgufMetadataValue.Create(type, reader.ReadByte()),
                GgufMetadataValueType.Int8 => GgufMetadataValue.Create(type, reader.ReadSByte()),
                GgufMetadataValueType.UInt16 => GgufMetadataValue.Create(type, reader.ReadUInt16()),
                GgufMetadataValueType.Int16 => GgufMetadataValue.Create(type, reader.ReadInt16()),
                GgufMetadataValueType.UInt32 => GgufMetadataValue.Create(type, reader.ReadUInt32()),
                GgufMetadataValueType.Int32 => GgufMetadataValue.Create(type, reader.ReadInt32()),
                GgufMetadataValueType.Float32 => GgufMetadataValue.Create(type, reader.ReadSingle()),
                GgufMetadataValueType.Bool => GgufMetadataValue.Create(type, ReadBool(reader)),
                GgufMetadataValueType.String => GgufMetadataValue.Create(type, ReadString(reader, options)),
                GgufMetadataValueType.UInt64 => GgufMetadataValue.Create(type, reader.ReadUInt64()),
                GgufMetadataValueType.Int64 => GgufMetadataValue.Create(type, reader.ReadInt64()),
                GgufMetadataValueType.Float64 => GgufMetadataValue.Create(type, reader.ReadDouble()),
                GgufMetadataValueType.Array => GgufMetadataValue.Create(type, ReadArray(reader, options, depth + 1)),
                _ => throw Format(
                    "invalid_metadata_value_type",
                    $"Unsupported GGUF metadata type value {(uint)type}.",
                    byteOffset: typeOffset),
            };
        }
        catch (EndOfStreamException)
        {
            // These two catches come before the filtered one below and pass the exception on
            // unchanged.
            throw;
        }
        catch (GgufFormatException)
        {
            throw;
        }
        catch (Exception exception) when (exception is ArgumentException or OverflowException)
        {
            // Argument and overflow errors raised while building a value are reported as
            // invalid_metadata_value at the type field that selected the value.
            throw Format(
                "invalid_metadata_value",
                $"GGUF metadata value of type {type} is invalid.",
                byteOffset: typeOffset,
                innerException: exception);
        }
    }

    /// <summary>
    /// Bool is stored as a single byte, and only 0 and 1 are accepted. Any other byte, for example
    /// 2, fails at the byte's own offset.
    /// </summary>
    private static bool ReadBool(GgufBinaryReader reader)
    {
        ulong offset = checked((ulong)reader.Position);
        byte value = reader.ReadByte();
        return value switch
        {
            0 => false,
            1 => true,
            _ => throw Format(
                "invalid_bool",
                $"Invalid GGUF bool byte {value}. Expected 0 or 1.",
                byteOffset: offset),
        };
    }

    /// <summary>
    /// Reads an element type, a 64-bit length and then that many values. All elements share the
    /// type, so every element error reports the element-type offset.
    /// </summary>
    private static GgufMetadataArray ReadArray(
        GgufBinaryReader reader,
        GgufParseOptions options,
        int depth)
    {
        ulong arrayOffset = checked((ulong)reader.Position);
        // The first array level arrives with depth 1. With MaxArrayDepth 1, a top-level array is
        // accepted, but an array inside it arrives with depth 2 and fails here.
        if (depth > options.MaxArrayDepth)
        {
            throw Format(
                "array_depth_limit",
                "GGUF metadata array nesting exceeds the configured limit.",
                byteOffset: arrayOffset);
        }

        ulong typeOffset = checked((ulong)reader.Position);
        GgufMetadataValueType elementType = (GgufMetadataValueType)reader.ReadUInt32();
        // Unlike top-level values, the element type is checked against the enum before any element
        // is read, so an empty array with an undefined type still fails.
        if (!Enum.IsDefined(elementType))
        {
            throw Format(
                "invalid_array_element_type",
                $"Unsupported GGUF array element type value {(uint)elementType}.",
                byteOffset: typeOffset);
        }

        ulong lengthOffset = checked((ulong)reader.Position);
        ulong length = reader.ReadUInt64();
        if (length > options.MaxArrayLength)
        {
            throw Format(
                "array_length_limit",
                $"GGUF metadata array length {length} exceeds configured limit {options.MaxArrayLength}.",
                byteOffset: lengthOffset);
        }

        // Capacity is capped at 65,536 like the other lists, so a large declared length does not
        // force a large up-front allocation.
        List<GgufMetadataValue> items = new(
            capacity: checked((int)Math.Min(length, 65_536)));
        for (ulong index = 0; index < length; index++)
        {
            // The same depth is passed on, and ReadValue adds one only when the element type is
            // itself Array.
            items.Add(ReadValue(reader, elementType, options, depth, typeOffset));
        }

        return new GgufMetadataArray
        {
            ElementType = elementType,
            Items = items,
        };
    }

    /// <summary>
    /// Reads a 64-bit byte length, then that many bytes, and decodes them as strict UTF-8.
    /// </summary>
    private static string ReadString(GgufBinaryReader reader, GgufParseOptions options)
    {
        ulong lengthOffset = checked((ulong)reader.Position);
        ulong length = reader.ReadUInt64();
        // The length is checked against both limits before any bytes are read, so a huge declared
        // length fails without allocating. The int.MaxValue bound also makes the cast to int below
        // exact.
        if (length > (ulong)options.MaxStringBytes || length > int.MaxValue)
        {
            throw Format(
                "string_length_limit",
                $"GGUF string byte length {length} exceeds configured limit {options.MaxStringBytes}.",
                byteOffset: lengthOffset);
        }

        byte[] bytes = reader.ReadBytes((int)length);
        try
        {
            return StrictUtf8.GetString(bytes);
        }
        catch (DecoderFallbackException exception)
        {
            throw Format(
                "invalid_utf8",
                "GGUF string is not valid UTF-8.",
                byteOffset: checked(lengthOffset + sizeof(ulong)),
                innerException: exception);
        }
    }

    /// <summary>
    /// A valid key is nonblank, does not start or end with a dot and has no empty segment between
    /// dots. For example general.name passes, while general..name and .name fail.
    /// </summary>
    private static void ValidateMetadataKey(string key, ulong offset)
    {
        if (string.IsNullOrWhiteSpace(key)
            || key.StartsWith(".", StringComparison.Ordinal)
            || key.EndsWith(".", StringComparison.Ordinal)
            || key.Contains("..", StringComparison.Ordinal))
        {
            throw Format(
                "invalid_metadata_key",
                $"Invalid GGUF metadata key '{key}'.",
                byteOffset: offset);
        }

        // Every character must also be an ASCII letter, digit, hyphen, dot or underscore, so a key
        // with a space or any non-ASCII letter is rejected.
        foreach (char character in key)
        {
            if (!IsMetadataKeyChar(character))
            {
                throw Format(
                    "invalid_metadata_key",
                    $"Invalid GGUF metadata key '{key}'.",
                    byteOffset: offset);
            }
        }
    }

    private static bool IsMetadataKeyChar(char character)
    {
        bool isAsciiLetterOrDigit =
            character is >= 'a' and <= 'z'
            or >= 'A' and <= 'Z'
            or >= '0' and <= '9';
        return isAsciiLetterOrDigit || character is '-' or '.' or '_';
    }

    /// <summary>
    /// Uses 32 when general.alignment is absent. Otherwise the stored value must be a uint, a ulong
    /// that fits in 32 bits or a positive int, and any other type or range fails.
    /// </summary>
    private static uint ReadAlignment(
        IReadOnlyDictionary<string, GgufMetadataValue> metadata,
        ulong offset)
    {
        uint alignment = 32;
        if (metadata.TryGetValue("general.alignment", out GgufMetadataValue? value))
        {
            alignment = value.Value switch
            {
                uint d => d,
                ulong u when u <= uint.MaxValue => (uint)u,
                int i when i > 0 => (uint)i,
                _ => throw InvalidAlignment(offset),
            };
        }

        // A uint 0 passes the type switch and is caught here. Values must also be multiples of 8
        // and at most 1,048,576, so 48 is accepted while 12 is not.
        if (alignment == 0
            || alignment > 1_048_576
            || alignment % 8 != 0)
        {
            throw Format(
                "invalid_alignment",
                $"Invalid GGUF tensor alignment {alignment}; alignment must be a positive multiple of 8 no larger than 1 MiB.",
                byteOffset: offset);
        }

        return alignment;
    }

    /// <summary>
    /// An explicitly requested order is returned as given, without looking at the bytes. Otherwise
    /// exactly one interpretation must decode to version 2 or 3.
    /// </summary>
    private static GgufByteOrder ResolveByteOrder(
        ReadOnlySpan<byte> versionBytes,
        GgufByteOrder requested)
    {
        uint little = BinaryPrimitives.ReadUInt32LittleEndian(versionBytes);
        uint big = BinaryPrimitives.ReadUInt32BigEndian(versionBytes);
        bool littleSupported = little is 2 or 3;
        bool bigSupported = big is 2 or 3;

        if (requested == GgufByteOrder.LittleEndian)
        {
            return GgufByteOrder.LittleEndian;
        }

        if (requested == GgufByteOrder.BigEndian)
        {
            return GgufByteOrder.BigEndian;
        }

        // For example bytes 03 00 00 00 decode to 3 little-endian and 50,331,648 big-endian, so
        // little-endian is chosen. A version of 1 matches neither order and fails here.
        if (littleSupported == bigSupported)
        {
            string detail = littleSupported
                ? $"Both little-endian and big-endian interpretations look supported (little={little}, big={big})."
                : $"Neither byte-order interpretation yields a supported version (little={little}, big={big}).";

            throw Format(
                "ambiguous_byte_order",
                "Unable to determine GGUF byte order. " + detail,
                byteOffset: 4);
        }

        return littleSupported
            ? GgufByteOrder.LittleEndian
            : GgufByteOrder.BigEndian;
    }

    private static uint ReadUInt32(ReadOnlySpan<byte> bytes, GgufByteOrder byteOrder)
    {
        return byteOrder == GgufByteOrder.LittleEndian
            ? BinaryPrimitives.ReadUInt32LittleEndian(bytes)
            : BinaryPrimitives.ReadUInt32BigEndian(bytes);
    }

    /// <summary>
    /// Loops because a single Stream.Read call may return fewer bytes than requested. A return of 0
    /// means the stream ended, which becomes EndOfStreamException.
    /// </summary>
    private static void ReadExactly(Stream stream, Span<byte> destination)
    {
        int totalRead = 0;
        while (totalRead < destination.Length)
        {
            int read = stream.Read(destination[totalRead..]);
            if (read == 0)
            {
                throw new EndOfStreamException(
                    $"Unexpected end of GGUF data at byte offset {stream.Position}; expected {destination.Length - totalRead} additional byte(s).");
            }

            totalRead += read;
        }
    }

    /// <summary>
    /// Sorting by absolute offset means each tensor only has to be compared with the one just
    /// before it. The name tiebreak makes the reported pair the same on every run.
    /// </summary>
    private static void ValidateNonOverlappingTensorRanges(IReadOnlyList<GgufTensorDescriptor> tensors)
    {
        GgufTensorDescriptor? previous = null;
        foreach (GgufTensorDescriptor tensor in tensors
            .OrderBy(tensor => tensor.AbsoluteOffset)
            .ThenBy(tensor => tensor.Name, StringComparer.Ordinal))
        {
            if (previous is not null)
            {
                ulong previousEnd = checked(previous.AbsoluteOffset + previous.ByteLength);
                // A tensor that starts exactly where the previous one ends is allowed. For
                // example, A at 0 with 64 bytes and B at 32 overlap, while B at 64 does not.
                if (tensor.AbsoluteOffset < previousEnd)
                {
                    throw Format(
                        "overlapping_tensor_payload",
                        $"Tensor '{tensor.Name}' overlaps tensor '{previous.Name}' in the tensor-data region.",
                        byteOffset: tensor.AbsoluteOffset);
                }
            }

            previous = tensor;
        }
    }

    /// <summary>
    /// Rounds up to the next multiple of the alignment. For example 100 with alignment 32 has
    /// remainder 4 and becomes 128, while a value already on a boundary is returned unchanged.
    /// </summary>
    private static ulong AlignTo(ulong value, uint alignment)
    {
        ulong boundary = alignment;
        ulong remainder = value % boundary;
        return remainder == 0
            ? value
            : checked(value + (boundary - remainder));
    }

    /// <summary>
    /// Both fields are optional: a missing or unconvertible split key leaves that field null rather
    /// than failing the parse.
    /// </summary>
    private static GgufShardInfo ReadShardInfo(IReadOnlyDictionary<string, GgufMetadataValue> metadata)
    {
        int? shardCount = TryGetInt(metadata, "split.count");
        int? shardIndex = TryGetInt(metadata, "split.no");
        return new GgufShardInfo { ShardCount = shardCount, ShardIndex = shardIndex };
    }

    /// <summary>
    /// Accepts only integer types that fit in int and returns null for anything else. For example a
    /// ulong of 5,000,000,000 or a string value gives null.
    /// </summary>
    private static int? TryGetInt(IReadOnlyDictionary<string, GgufMetadataValue> metadata, string key)
    {
        if (!metadata.TryGetValue(key, out GgufMetadataValue? value))
        {
            return null;
        }

        return value.Value switch
        {
            int parsed => parsed,
            uint parsed when parsed <= int.MaxValue => (int)parsed,
            long parsed when parsed is <= int.MaxValue and >= int.MinValue => (int)parsed,
            ulong parsed when parsed <= int.MaxValue => (int)parsed,
            _ => null,
        };
    }

    /// <summary>
    /// The checks run in a fixed order and the first match wins, so a file with both a lora key and
    /// a clip. key is classed as a LoRA sidecar. The first three tests match substrings
    /// case-insensitively in any key.
    /// </summary>
    private static GgufArtifactKind InferArtifactKind(
        IReadOnlyDictionary<string, GgufMetadataValue> metadata,
        int tensorCount)
    {
        if (metadata.Keys.Any(key => key.Contains("lora", StringComparison.OrdinalIgnoreCase)))
        {
            return GgufArtifactKind.LoraSidecar;
        }

        if (metadata.Keys.Any(key => key.Contains("mmproj", StringComparison.OrdinalIgnoreCase)
            || key.StartsWith("clip.", StringComparison.OrdinalIgnoreCase)))
        {
            return GgufArtifactKind.MultimodalProjectorSidecar;
        }

        if (metadata.Keys.Any(key => key.Contains("mtp", StringComparison.OrdinalIgnoreCase)))
        {
            return GgufArtifactKind.MultiTokenPredictionSidecar;
        }

        // Vocab-only needs zero tensors plus at least one key with the exact lowercase tokenizer.
        // prefix. Anything not matched above or here falls through to BaseModel.
        if (tensorCount == 0 && metadata.Keys.Any(key => key.StartsWith("tokenizer.", StringComparison.Ordinal)))
        {
            return GgufArtifactKind.VocabOnly;
        }

        return GgufArtifactKind.BaseModel;
    }

    /// <summary>
    /// Used by ReadAlignment when general.alignment has an unsupported type or range. It shares the
    /// invalid_alignment code with the range check.
    /// </summary>
    private static GgufFormatException InvalidAlignment(ulong offset)
        => Format(
            "invalid_alignment",
            "general.alignment must be a positive integer.",
            byteOffset: offset);

    /// <summary>
    /// Single construction point for format errors, so every code, message and offset reaches
    /// callers through the same exception type.
    /// </summary>
    private static GgufFormatException Format(
        string code,
        string message,
        ulong? byteOffset,
        Exception? innerException = null)
    {
        return new GgufFormatException(code, message, byteOffset, innerException);
    }
}
