/*
 * Serves a parsed GGUF catalog over a read-only memory mapping of the same file, handing out
 * spans, memory views, copies and typed readers that address payloads by absolute file offset.
 * MappedGgufFile opens the file, confirms its length still equals the parsed length, maps it and
 * keeps one raw pointer for its lifetime. Every read path goes through ValidateRange, and every
 * path taking a tensor descriptor first goes through ValidateCatalogTensor. The ReadOnlyMemory it
 * hands out is backed by a private MemoryManager that reads through the owner, so it stops working
 * once the owner is disposed. MappedTensorView and Float32TensorReader sit on top, the reader
 * decoding F32 values in the file's byte order.
 */
using System.Buffers;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.IO.MemoryMappedFiles;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Gguf;

public sealed class MappedGgufFile : IMappedModelFile, IDisposable
{
    private readonly FileStream _sourceStream;
    private readonly MemoryMappedFile _mappedFile;
    private readonly MemoryMappedViewAccessor _accessor;
    /// <summary>
    /// Points at file offset 0 of the view. It is set once in the constructor and cleared in
    /// Dispose after the pointer reference is released.
    /// </summary>
    private unsafe byte* _pointer;
    private bool _disposed;

    /// <summary>
    /// Parses the catalog first and then maps the file; null options fall back to default parse
    /// options.
    /// </summary>
    public MappedGgufFile(string path, GgufParseOptions? options = null)
        : this(GgufModel.Load(
            path,
            options ?? new GgufParseOptions()))
    {
    }

    public unsafe MappedGgufFile(GgufModel model)
    {
        if (!Environment.Is64BitProcess)
        {
            throw new PlatformNotSupportedException(
                "GGUF memory mapping requires a 64-bit process so validated UInt64 offsets can be represented safely.");
        }

        Model = model ?? throw new ArgumentNullException(nameof(model));
        ArgumentException.ThrowIfNullOrWhiteSpace(model.Path);
        FileLength = model.FileLength;
        if (IntPtr.Size != sizeof(long) && FileLength > int.MaxValue)
        {
            throw new PlatformNotSupportedException(
                "GGUF mappings larger than Int32.MaxValue require a 64-bit process.");
        }

        // FileShare.Read lets other readers open the file but refuses writers while this stream is
        // held. The stream stays open for the mapping's lifetime through leaveOpen.
        _sourceStream = File.Open(
            model.Path,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read);
        // The nested try blocks undo acquisitions in reverse order. A failure in a later step
        // disposes the accessor, then the mapping, then the stream, and rethrows.
        try
        {
            // The file may have been resized since GgufModel parsed it, and catalog offsets only
            // describe this file if the length is unchanged.
            if (_sourceStream.Length != FileLength)
            {
                throw new InvalidDataException(
                    "The GGUF file length changed after its catalog was parsed.");
            }

            // Capacity 0 sizes the mapping to the file's current length.
            _mappedFile = MemoryMappedFile.CreateFromFile(
                _sourceStream,
                mapName: null,
                capacity: 0,
                MemoryMappedFileAccess.Read,
                HandleInheritability.None,
                leaveOpen: true);
            try
            {
                _accessor = _mappedFile.CreateViewAccessor(
                    0,
                    0,
                    MemoryMappedFileAccess.Read);
                bool pointerAcquired = false;
                try
                {
                    // A Read view exposes the complete mapping. Rejecting a
                    // shorter Capacity also avoids a zero-byte empty mapping.
                    if (_sourceStream.Length != FileLength || _accessor.Capacity < FileLength)
                    {
                        throw new InvalidDataException(
                            "The mapped GGUF file no longer covers the parsed catalog length.");
                    }

                    byte* sourcePointer = null;
                    // AcquirePointer adds a reference on the view handle; pointerAcquired records
                    // that so the catch block releases exactly the reference taken.
                    _accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref sourcePointer);
                    pointerAcquired = true;
                    if (sourcePointer is null)
                    {
                        throw new InvalidOperationException(
                            "The operating system returned a null memory-mapped view pointer.");
                    }

                    // AcquirePointer yields the start of the mapped view, and adding PointerOffset
                    // moves to the byte the view was requested at, offset 0. As a result, _pointer
                    // plus an absolute file offset addresses that file byte.
                    _pointer = sourcePointer + checked((nint)_accessor.PointerOffset);
                }
                catch
                {
                    if (pointerAcquired)
                    {
                        _accessor.SafeMemoryMappedViewHandle.ReleasePointer();
                    }
                    _accessor.Dispose();
                    throw;
                }
            }
            catch
            {
                _mappedFile.Dispose();
                throw;
            }
        }
        catch
        {
            _sourceStream.Dispose();
            throw;
        }
    }

    [Display(Name = "Model")]
    public GgufModel Model { get; }

    [Display(Name = "File Length")]
    public long FileLength { get; }

    [Display(Name = "Is Disposed")]
    public bool IsDisposed => _disposed;

    public ReadOnlySpan<byte> GetTensorBytes(GgufTensorDescriptor tensor)
    {
        GgufTensorDescriptor catalogTensor = ValidateCatalogTensor(tensor);
        // Reads use the catalog's own descriptor, so the caller's copy only has to match it.
        // GetBytes then rejects payloads over Int32.MaxValue bytes.
        return GetBytes(catalogTensor.AbsoluteOffset, catalogTensor.ByteLength);
    }

    public ReadOnlyMemory<byte> GetTensorMemory(GgufTensorDescriptor tensor)
    {
        GgufTensorDescriptor catalogTensor = ValidateCatalogTensor(tensor);
        // The range is validated before the size check, so a tensor lying outside the mapped file
        // reports that problem first.
        ValidateRange(catalogTensor.AbsoluteOffset, catalogTensor.ByteLength);
        if (catalogTensor.ByteLength > int.MaxValue)
        {
            throw new ArgumentOutOfRangeException(
                nameof(tensor),
                "Tensor is too large for one ReadOnlyMemory<byte> view.");
        }

        // The returned memory is not a copy; each access to its span is produced from the mapping
        // through the owner.
        return new MappedTensorMemoryManager(
            this,
            catalogTensor.AbsoluteOffset,
            checked((int)catalogTensor.ByteLength)).Memory;
    }

    public bool TryGetTensorMemory(string tensorName, out ReadOnlyMemory<byte> memory)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(tensorName);
        ObjectDisposedException.ThrowIf(_disposed, this);
        // A name missing from the catalog returns false with empty memory instead of throwing. A
        // found descriptor still passes through the full checks in GetTensorMemory.
        if (Model.TryGetTensor(tensorName, out GgufTensorDescriptor? descriptor)
            && descriptor is not null)
        {
            memory = GetTensorMemory(descriptor);
            return true;
        }
        memory = ReadOnlyMemory<byte>.Empty;
        return false;
    }

    /// <summary>
    /// Splits a validated byte range into one or more read-only memory views.
    /// </summary>
    public IReadOnlyList<ReadOnlyMemory<byte>> GetMemorySegments(
        ulong absoluteOffset,
        ulong byteLength,
        int maximumSegmentByteCount = 64 * 1024 * 1024)
    {
        if (maximumSegmentByteCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maximumSegmentByteCount));
        }
        // A zero-length range is valid at any offset up to FileLength and yields no segments.
        ValidateRange(absoluteOffset, byteLength);
        if (byteLength == 0)
        {
            return Array.Empty<ReadOnlyMemory<byte>>();
        }

        // Ceiling division: 150 MiB with the default 64 MiB limit gives (150 + 63) / 64 = 3
        // segments.
        ulong segmentCountUnsigned = checked((byteLength + (ulong)maximumSegmentByteCount - 1UL)
            / (ulong)maximumSegmentByteCount);
        if (segmentCountUnsigned > int.MaxValue)
        {
            throw new ArgumentOutOfRangeException(
                nameof(byteLength),
                "The requested range would require too many managed segment descriptors.");
        }
        var segments = new ReadOnlyMemory<byte>[checked((int)segmentCountUnsigned)];
        ulong cursor = absoluteOffset;
        ulong remaining = byteLength;
        for (int index = 0; index < segments.Length; index++)
        {
            // Every segment but the last is full-sized and the last takes what remains, so the 150
            // MiB example splits into 64, 64 and 22 MiB.
            int segmentLength = checked((int)Math.Min((ulong)maximumSegmentByteCount, remaining));
            var manager = new MappedTensorMemoryManager(this, cursor, segmentLength);
            segments[index] = manager.Memory;
            cursor = checked(cursor + (ulong)segmentLength);
            remaining -= (ulong)segmentLength;
        }
        return segments;
    }

    public ReadOnlySpan<byte> GetBytes(ulong absoluteOffset, ulong byteLength)
    {
        ValidateRange(absoluteOffset, byteLength);
        // Span lengths are Int32, so larger ranges that pass validation can only be read through
        // GetMemorySegments or several smaller calls.
        if (byteLength > int.MaxValue)
        {
            throw new ArgumentOutOfRangeException(
                nameof(byteLength),
                "The requested range is too large for one ReadOnlySpan<byte> view.");
        }
        return GetSpanCore(absoluteOffset, checked((int)byteLength));
    }

    public void CopyBytes(ulong absoluteOffset, Span<byte> destination)
    {
        // The destination length defines the range. An empty destination copies nothing but still
        // has its offset checked.
        ValidateRange(absoluteOffset, checked((ulong)destination.Length));
        GetSpanCore(absoluteOffset, destination.Length).CopyTo(destination);
    }

    public void CopyTensorBytes(GgufTensorDescriptor tensor, Span<byte> destination)
    {
        GgufTensorDescriptor catalogTensor = ValidateCatalogTensor(tensor);
        // The ByteLength test comes first so the checked cast never sees a value beyond Int32,
        // which would raise OverflowException instead of ArgumentException.
        if (catalogTensor.ByteLength > int.MaxValue
            || destination.Length != checked((int)catalogTensor.ByteLength))
        {
            throw new ArgumentException(
                "The destination must exactly match a tensor payload representable by one Span<byte>.",
                nameof(destination));
        }
        CopyBytes(catalogTensor.AbsoluteOffset, destination);
    }

    public MappedTensorView CreateTensorView(
        GgufTensorDescriptor tensor,
        IReadOnlyList<ulong>? logicalDimensions = null)
    {
        GgufTensorDescriptor catalogTensor = ValidateCatalogTensor(tensor);
        // Without explicit logical dimensions the view reverses the stored order, so storage
        // [4096, 32000] becomes logical [32000, 4096].
        return new(this, catalogTensor, logicalDimensions ?? catalogTensor.Dimensions.Reverse().ToArray());
    }

    public unsafe void Dispose()
    {
        // Calls after the first return without doing anything.
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        // The pointer reference is released before the accessor is disposed, and the resources
        // then go in reverse order of acquisition.
        if (_pointer is not null)
        {
            _accessor.SafeMemoryMappedViewHandle.ReleasePointer();
            _pointer = null;
        }
        _accessor.Dispose();
        _mappedFile.Dispose();
        _sourceStream.Dispose();
    }

    internal unsafe Span<byte> GetSpanCore(ulong absoluteOffset, int byteLength)
    {
        // Re-validating here makes every span requested through MappedTensorMemoryManager throw
        // ObjectDisposedException once the owner is disposed.
        ValidateRange(absoluteOffset, checked((ulong)byteLength));
        nint relativeOffset = checked((nint)absoluteOffset);
        return new Span<byte>(_pointer + relativeOffset, byteLength);
    }

    internal unsafe void* GetPointerCore(ulong absoluteOffset, int elementIndex, int length)
    {
        // elementIndex may equal length, giving a one-past-end pointer: with length 8, index 8
        // passes and index 9 throws. The unsigned cast also rejects negative indexes.
        if ((uint)elementIndex > (uint)length)
        {
            throw new ArgumentOutOfRangeException(nameof(elementIndex));
        }
        ValidateRange(absoluteOffset, checked((ulong)length));
        nint relativeOffset = checked((nint)(absoluteOffset + (ulong)elementIndex));
        return _pointer + relativeOffset;
    }

    /// <summary>
    /// The descriptor must match the catalog entry of the same name in both offsets, length,
    /// element count, type and dimensions. The catalog instance is returned so all later reads use
    /// the model's own values.
    /// </summary>
    private GgufTensorDescriptor ValidateCatalogTensor(GgufTensorDescriptor tensor)
    {
        ArgumentNullException.ThrowIfNull(tensor);
        ObjectDisposedException.ThrowIf(_disposed, this);
        if (!Model.TryGetTensor(tensor.Name, out GgufTensorDescriptor? catalogTensor)
            || catalogTensor is null
            || catalogTensor.AbsoluteOffset != tensor.AbsoluteOffset
            || catalogTensor.RelativeOffset != tensor.RelativeOffset
            || catalogTensor.ByteLength != tensor.ByteLength
            || catalogTensor.ElementCount != tensor.ElementCount
            || catalogTensor.GgmlType != tensor.GgmlType
            || !catalogTensor.Dimensions.SequenceEqual(tensor.Dimensions))
        {
            throw new ArgumentException(
                "The tensor descriptor does not belong to this mapped GGUF catalog.",
                nameof(tensor));
        }
        return catalogTensor;
    }

    /// <summary>
    /// The offset may equal FileLength only for a zero-length range. With FileLength 100, offset 90
    /// and length 20 give end 110 and throw. A sum that overflows UInt64 is reported as
    /// ArgumentOutOfRangeException rather than OverflowException.
    /// </summary>
    private void ValidateRange(ulong absoluteOffset, ulong byteLength)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        ulong length = checked((ulong)FileLength);
        if (absoluteOffset > length)
        {
            throw new ArgumentOutOfRangeException(
                nameof(absoluteOffset),
                "The requested offset is outside the mapped file.");
        }
        ulong end;
        try
        {
            end = checked(absoluteOffset + byteLength);
        }
        catch (OverflowException exception)
        {
            throw new ArgumentOutOfRangeException(
                nameof(byteLength),
                byteLength,
                $"The requested range overflows UInt64: {exception.Message}");
        }
        if (end > length)
        {
            throw new ArgumentOutOfRangeException(
                nameof(byteLength),
                "The requested range exceeds the mapped file.");
        }
    }

    /// <summary>
    /// Backs the ReadOnlyMemory instances handed out. It holds only an offset and an Int32 length
    /// and reads through the owner, so it neither copies nor owns any bytes.
    /// </summary>
    private sealed class MappedTensorMemoryManager : MemoryManager<byte>
    {
        private readonly MappedGgufFile _owner;
        private readonly ulong _absoluteOffset;
        private readonly int _length;

        public MappedTensorMemoryManager(
            MappedGgufFile owner,
            ulong absoluteOffset,
            int length)
        {
            _owner = owner;
            _absoluteOffset = absoluteOffset;
            _length = length;
        }

        public override Span<byte> GetSpan()
        {
            return _owner.GetSpanCore(_absoluteOffset, _length);
        }

        /// <summary>
        /// No GC pinning is involved because the bytes are a native mapped view the GC does not
        /// move. The handle carries no GCHandle, and Unpin and Dispose have nothing to release.
        /// </summary>
        public override unsafe MemoryHandle Pin(int elementIndex = 0)
        {
            void* pointer = _owner.GetPointerCore(
                _absoluteOffset,
                elementIndex,
                _length);
            return new MemoryHandle(pointer, default, this);
        }

        public override void Unpin()
        {
        }

        protected override void Dispose(bool disposing)
        {
        }
    }
}

/// <summary>
/// Pairs one catalog tensor with its mapped memory and element type. The memory is obtained once at
/// construction, and both accessors throw once the owning file is disposed.
/// </summary>
public sealed class MappedTensorView : IReadOnlyTensorView
{
    private readonly MappedGgufFile _owner;
    private readonly ReadOnlyMemory<byte> _memory;

    public MappedTensorView(
        MappedGgufFile owner,
        GgufTensorDescriptor descriptor,
        IReadOnlyList<ulong> logicalDimensions)
    {
        _owner = owner ?? throw new ArgumentNullException(nameof(owner));
        Descriptor = descriptor ?? throw new ArgumentNullException(nameof(descriptor));
        ArgumentNullException.ThrowIfNull(logicalDimensions);
        // Both dimension lists are copied into new arrays, so later changes to the caller's lists
        // do not show through.
        StorageDimensions = descriptor.Dimensions.ToArray();
        LogicalDimensions = logicalDimensions.ToArray();
        // The GGML storage type is mapped to the runtime data type. ByteOrder comes from the model
        // so readers can decode multi-byte values.
        DataType = TensorTypeTraitsCatalog.Get(descriptor.GgmlType).DataType;
        ByteOrder = owner.Model.ByteOrder;
        // GetTensorMemory rechecks the descriptor against the owner's catalog, so a descriptor
        // from another model makes construction throw.
        _memory = owner.GetTensorMemory(descriptor);
    }

    [Display(Name = "Descriptor")]
    public GgufTensorDescriptor Descriptor { get; }

    [Display(Name = "Storage Dimensions")]
    public IReadOnlyList<ulong> StorageDimensions { get; }

    [Display(Name = "Logical Dimensions")]
    public IReadOnlyList<ulong> LogicalDimensions { get; }

    [Display(Name = "Data Type")]
    public TensorDataType DataType { get; }

    [Display(Name = "Byte Order")]
    public GgufByteOrder ByteOrder { get; }

    [Display(Name = "Is Disposed")]
    public bool IsDisposed => _owner.IsDisposed;

    public ReadOnlyMemory<byte> GetMemory()
    {
        ObjectDisposedException.ThrowIf(_owner.IsDisposed, _owner);
        return _memory;
    }

    public ReadOnlySpan<byte> GetSpan()
    {
        ObjectDisposedException.ThrowIf(_owner.IsDisposed, _owner);
        return _memory.Span;
    }
}

/// <summary>
/// Reads an F32 payload through <see cref="BitConverter.Int32BitsToSingle"/>
/// in the byte order of the GGUF.
/// </summary>
public sealed class Float32TensorReader
{
    private readonly IReadOnlyTensorView _view;

    /// <summary>
    /// All payload checks happen once here, so ReadElement and CopyTo can slice without
    /// re-checking. The checks require the F32 type, an element count that fits Int32, exactly four
    /// bytes per element and a four-byte-aligned offset.
    /// </summary>
    public Float32TensorReader(IReadOnlyTensorView view)
    {
        _view = view ?? throw new ArgumentNullException(nameof(view));
        if (view.DataType != TensorDataType.Float32
            || view.Descriptor.GgmlType != GgmlTensorType.F32)
        {
            throw new NotSupportedException(
                $"Tensor '{view.Descriptor.Name}' is {view.Descriptor.GgmlType}; this reader accepts F32 only.");
        }
        if (view.Descriptor.ElementCount > int.MaxValue)
        {
            throw new NotSupportedException(
                $"Tensor '{view.Descriptor.Name}' is too large for one managed reference materialization.");
        }
        if (view.Descriptor.ByteLength % sizeof(float) != 0)
        {
            throw new InvalidDataException(
                $"Tensor '{view.Descriptor.Name}' byte length {view.Descriptor.ByteLength} is not divisible by four.");
        }
        // The checked multiplication makes an element count whose byte size overflows UInt64 throw
        // OverflowException.
        ulong expectedBytes = checked(view.Descriptor.ElementCount * sizeof(float));
        if (view.Descriptor.ByteLength != expectedBytes)
        {
            throw new InvalidDataException(
                $"Tensor '{view.Descriptor.Name}' byte length {view.Descriptor.ByteLength} does not match {view.Descriptor.ElementCount} float32 elements.");
        }
        if (view.Descriptor.AbsoluteOffset % sizeof(float) != 0)
        {
            throw new InvalidDataException(
                $"Tensor '{view.Descriptor.Name}' absolute offset {view.Descriptor.AbsoluteOffset} is not float32 aligned.");
        }
    }

    [Display(Name = "Element Count")]
    public int ElementCount => checked((int)_view.Descriptor.ElementCount);

    public float ReadElement(int index)
    {
        if ((uint)index >= (uint)ElementCount)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }
        // Element 3 occupies bytes 12 to 15. Little-endian bytes 00 00 80 3F give bits 0x3F800000,
        // which Int32BitsToSingle turns into 1.0.
        ReadOnlySpan<byte> span = _view.GetSpan().Slice(checked(index * sizeof(float)), sizeof(float));
        int bits = _view.ByteOrder == GgufByteOrder.BigEndian
            ? System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(span)
            : System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(span);
        return BitConverter.Int32BitsToSingle(bits);
    }

    public void CopyTo(Span<float> destination)
    {
        // A larger destination is accepted, and entries past ElementCount are left unchanged.
        if (destination.Length < ElementCount)
        {
            throw new ArgumentException(
                "The destination is smaller than the tensor element count.",
                nameof(destination));
        }
        // The span is fetched once and sliced per element, and each element is decoded with the
        // same byte-order rule as ReadElement.
        ReadOnlySpan<byte> raw = _view.GetSpan();
        for (int index = 0; index < ElementCount; index++)
        {
            ReadOnlySpan<byte> value = raw.Slice(checked(index * sizeof(float)), sizeof(float));
            int bits = _view.ByteOrder == GgufByteOrder.BigEndian
                ? System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(value)
                : System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(value);
            destination[index] = BitConverter.Int32BitsToSingle(bits);
        }
    }

    public float[] ToArray()
    {
        float[] result = new float[ElementCount];
        CopyTo(result);
        return result;
    }
}
