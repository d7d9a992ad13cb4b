/*
 * Adapts memory-mapped tensor views into vector and matrix sources that decode values on demand
 * instead of holding a managed copy. Each constructor validates type, shape and size up front and
 * caches the derived row and block sizes. CopyTo, CopyRowTo and Multiply then slice the mapped
 * span using those sizes. F32 sources decode every float according to the view's byte order. The
 * Q8_0 and Q4_0 sources require little-endian data and pass single blocks to the CPU
 * dequantization kernels, or the whole span to their matrix-vector kernels.
 */
using System.Buffers.Binary;
using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Gguf;
using SOLVELIA.LmRuntime.Kernels.Cpu;
using SOLVELIA.LmRuntime.Tensors;


namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// Exposes a validated F32 mapped tensor as an execution vector.
/// </summary>
public sealed class MappedFloat32VectorSource : IReadOnlyVectorSource
{
    /// <summary>
    /// The view is kept for the lifetime of the source; every decode reads its span again rather
    /// than a cached copy.
    /// </summary>
    private readonly MappedTensorView _view;

    /// <summary>
    /// Initializes a vector view.
    /// </summary>
    public MappedFloat32VectorSource(MappedTensorView view)
    {
        _view = view ?? throw new ArgumentNullException(nameof(view));
        // Both the GGML descriptor type and the logical data type must be F32; a tensor that is
        // F32 in only one of them is rejected.
        if (view.Descriptor.GgmlType != GgmlTensorType.F32 || view.DataType != TensorDataType.Float32)
        {
            throw new NotSupportedException($"Tensor '{view.Descriptor.Name}' must use F32 storage for vector execution.");
        }
        // The rank must be one and the length between 1 and int.MaxValue, so the cast below cannot
        // truncate and an empty vector is never exposed.
        if (view.LogicalDimensions.Count != 1 || view.LogicalDimensions[0] == 0 || view.LogicalDimensions[0] > int.MaxValue)
        {
            throw new InvalidDataException($"Tensor '{view.Descriptor.Name}' does not expose a supported logical vector shape.");
        }

        Length = checked((int)view.LogicalDimensions[0]);
        // The expected size is computed as ulong to match the descriptor's byte length; for
        // example, 4096 elements need 16384 bytes, and any padded or short tensor is rejected.
        ulong expectedByteLength = checked((ulong)Length * sizeof(float));
        if (view.Descriptor.ByteLength != expectedByteLength)
        {
            throw new InvalidDataException($"Tensor '{view.Descriptor.Name}' byte length {view.Descriptor.ByteLength} does not match vector length {Length}.");
        }
        // Mapped vectors are built directly from their own view, so they are reported with isAlias
        // false.
        StorageDiagnostics = MappedSourceValidation.Diagnostics(view, isAlias: false);
    }

    /// <summary>Vector length.</summary>
    [Display(Name = "Length")] public int Length { get; }
    /// <summary>Logical element type.</summary>
    [Display(Name = "Data Type")] public TensorDataType DataType => TensorDataType.Float32;
    /// <summary>Storage type.</summary>
    [Display(Name = "Storage Type")] public GgmlTensorType StorageType => GgmlTensorType.F32;
    /// <summary>Storage residency diagnostics.</summary>
    [Display(Name = "Storage Diagnostics")]
    public WeightSourceStorageDiagnostics StorageDiagnostics { get; }

    /// <summary>
    /// Decodes the mapped vector into the requested destination prefix.
    /// </summary>
    public void CopyTo(Span<float> destination)
    {
        // A longer destination is accepted; only its first Length elements are written, and the
        // rest are left untouched.
        if (destination.Length < Length)
        {
            throw new ArgumentException("The destination is smaller than the vector length.", nameof(destination));
        }

        // The whole mapped span is passed because a vector is decoded in one pass; byte-order
        // handling is left to CopyFloat32.
        MappedSourceValidation.CopyFloat32(_view, _view.GetSpan(), destination[..Length]);
    }
}

/// <summary>
/// Exposes a validated F32 mapped tensor as an execution matrix.
/// </summary>
public sealed class MappedFloat32MatrixSource : IReadOnlyMatrixSource
{
    private readonly MappedTensorView _view;
    /// <summary>
    /// This is the byte width of one stored row, ColumnCount × 4, and it is used as the stride
    /// between consecutive rows.
    /// </summary>
    private readonly int _rowByteCount;

    /// <summary>
    /// Initializes a matrix view.
    /// </summary>
    public MappedFloat32MatrixSource(MappedTensorView view)
    {
        // ValidateMatrix checks the view against F32 and returns the row and column counts this
        // adapter exposes.
        _view = view ?? throw new ArgumentNullException(nameof(view));
        (RowCount, ColumnCount) = MappedSourceValidation.ValidateMatrix(view, GgmlTensorType.F32);
        // Checked arithmetic rejects a column count whose byte width would overflow int.
        _rowByteCount = checked(ColumnCount * sizeof(float));
        StorageDiagnostics = MappedSourceValidation.Diagnostics(view, isAlias: false);
    }

    /// <summary>Matrix row count.</summary>
    [Display(Name = "Row Count")] public int RowCount { get; }
    /// <summary>Matrix column count.</summary>
    [Display(Name = "Column Count")] public int ColumnCount { get; }
    /// <summary>Logical element type.</summary>
    [Display(Name = "Data Type")] public TensorDataType DataType => TensorDataType.Float32;
    /// <summary>Storage type.</summary>
    [Display(Name = "Storage Type")] public GgmlTensorType StorageType => GgmlTensorType.F32;
    /// <summary>Storage residency diagnostics.</summary>
    [Display(Name = "Storage Diagnostics")]
    public WeightSourceStorageDiagnostics StorageDiagnostics { get; }

    /// <summary>
    /// Decodes one row without retaining managed storage.
    /// </summary>
    public void CopyRowTo(int rowIndex, Span<float> destination)
    {
        // rowIndex and destination are checked before any slicing, so the byte offset below is
        // computed only for an accepted row.
        MappedSourceValidation.ValidateRowAndDestination(rowIndex, RowCount, ColumnCount, destination);
        // Rows are contiguous and row-major. Row 3 of a 4096-column matrix starts at byte 3 ×
        // 16384 = 49152 and spans 16384 bytes.
        ReadOnlySpan<byte> raw = _view.GetSpan().Slice(checked(rowIndex * _rowByteCount), _rowByteCount);
        MappedSourceValidation.CopyFloat32(_view, raw, destination[..ColumnCount]);
    }

    /// <summary>
    /// Multiplies by decoding each mapped row directly into the destination.
    /// </summary>
    public void Multiply(ReadOnlySpan<float> vector, Span<float> output)
    {
        // The buffers are checked once before the loops, which then index vector by column and
        // output by row.
        MappedSourceValidation.ValidateMultiplyBuffers(ColumnCount, RowCount, vector, output);
        // The span is fetched once and reused for every row.
        ReadOnlySpan<byte> raw = _view.GetSpan();
        for (int row = 0; row < RowCount; row++)
        {
            ReadOnlySpan<byte> rowBytes = raw.Slice(checked(row * _rowByteCount), _rowByteCount);
            // The sum accumulates in float and in column order, so results can differ slightly
            // from a double-precision or reordered sum.
            float sum = 0;
            for (int column = 0; column < ColumnCount; column++)
            {
                ReadOnlySpan<byte> encoded = rowBytes.Slice(checked(column * sizeof(float)), sizeof(float));
                // Byte order is taken from the view for each element, so big-endian mapped data is
                // decoded without first making a converted copy.
                int bits = _view.ByteOrder == GgufByteOrder.BigEndian
                    ? BinaryPrimitives.ReadInt32BigEndian(encoded)
                    : BinaryPrimitives.ReadInt32LittleEndian(encoded);
                // The 32 raw bits are reinterpreted as an IEEE 754 float, with no numeric
                // conversion.
                float value = BitConverter.Int32BitsToSingle(bits);
                sum += value * vector[column];
            }
            // Each output element is overwritten, so the caller does not need to clear output
            // first.
            output[row] = sum;
        }
    }
}

/// <summary>
/// Exposes a validated Q8_0 mapped tensor with block dequantization.
/// </summary>
public sealed class MappedQ8_0MatrixSource : IReadOnlyMatrixSource
{
    private readonly MappedTensorView _view;
    /// <summary>
    /// This is the number of quantized blocks in one row: ColumnCount divided by the block value
    /// count.
    /// </summary>
    private readonly int _blocksPerRow;
    private readonly int _rowByteCount;

    /// <summary>
    /// Initializes a Q8_0 matrix view.
    /// </summary>
    public MappedQ8_0MatrixSource(MappedTensorView view)
    {
        _view = view ?? throw new ArgumentNullException(nameof(view));
        (RowCount, ColumnCount) = MappedSourceValidation.ValidateMatrix(view, GgmlTensorType.Q8_0);
        // Quantized blocks are decoded only as little-endian, so a big-endian view is refused at
        // construction.
        MappedSourceValidation.RequireLittleEndianQuantized(view);
        // With the GGML Q8_0 layout of 32 values in 34 bytes, 4096 columns give 128 blocks and a
        // 4352-byte row stride.
        _blocksPerRow = ColumnCount / QuantizationFormatLayout.Q8_0BlockValueCount;
        _rowByteCount = checked(_blocksPerRow * QuantizationFormatLayout.Q8_0BlockByteCount);
        StorageDiagnostics = MappedSourceValidation.Diagnostics(view, isAlias: false);
    }

    /// <summary>Matrix row count.</summary>
    [Display(Name = "Row Count")] public int RowCount { get; }
    /// <summary>Matrix column count.</summary>
    [Display(Name = "Column Count")] public int ColumnCount { get; }
    /// <summary>Logical element type.</summary>
    [Display(Name = "Data Type")] public TensorDataType DataType => TensorDataType.Q8_0;
    /// <summary>Storage type.</summary>
    [Display(Name = "Storage Type")] public GgmlTensorType StorageType => GgmlTensorType.Q8_0;
    /// <summary>Storage residency diagnostics.</summary>
    [Display(Name = "Storage Diagnostics")]
    public WeightSourceStorageDiagnostics StorageDiagnostics { get; }

    /// <summary>
    /// Decodes one requested mapped row.
    /// </summary>
    public void CopyRowTo(int rowIndex, Span<float> destination)
    {
        MappedSourceValidation.ValidateRowAndDestination(rowIndex, RowCount, ColumnCount, destination);
        ReadOnlySpan<byte> raw = _view.GetSpan()
            .Slice(checked(rowIndex * _rowByteCount), _rowByteCount);
        // Block b is read at b × block byte count in the row and decoded into destination starting
        // at b × block value count. Blocks are independent of one another.
        for (int block = 0; block < _blocksPerRow; block++)
        {
            QuantizedCpuKernels.DequantizeQ8_0(
                raw.Slice(
                    checked(block * QuantizationFormatLayout.Q8_0BlockByteCount),
                    QuantizationFormatLayout.Q8_0BlockByteCount),
                destination.Slice(
                    checked(block * QuantizationFormatLayout.Q8_0BlockValueCount),
                    QuantizationFormatLayout.Q8_0BlockValueCount));
        }
    }

    /// <summary>
    /// Multiplies by dequantizing mapped rows without retaining a decoded matrix.
    /// </summary>
    public void Multiply(ReadOnlySpan<float> vector, Span<float> output)
    {
        MappedSourceValidation.ValidateMultiplyBuffers(ColumnCount, RowCount, vector, output);
        // The kernel receives the whole mapped span with the row and column counts and handles row
        // striding itself; no decoded matrix is kept.
        QuantizedCpuKernels.MatVecQ8_0(_view.GetSpan(), RowCount, ColumnCount, vector, output);
    }
}

/// <summary>
/// Exposes a validated Q4_0 mapped tensor with block dequantization.
/// </summary>
public sealed class MappedQ4_0MatrixSource : IReadOnlyMatrixSource
{
    private readonly MappedTensorView _view;
    private readonly int _blocksPerRow;
    private readonly int _rowByteCount;

    /// <summary>
    /// Initializes a Q4_0 matrix view.
    /// </summary>
    public MappedQ4_0MatrixSource(MappedTensorView view)
    {
        _view = view ?? throw new ArgumentNullException(nameof(view));
        (RowCount, ColumnCount) = MappedSourceValidation.ValidateMatrix(view, GgmlTensorType.Q4_0);
        // As with Q8_0, only little-endian quantized data is accepted.
        MappedSourceValidation.RequireLittleEndianQuantized(view);
        // With the GGML Q4_0 layout of 32 values in 18 bytes, 4096 columns give 128 blocks and a
        // 2304-byte row stride.
        _blocksPerRow = ColumnCount / QuantizationFormatLayout.Q4_0BlockValueCount;
        _rowByteCount = checked(_blocksPerRow * QuantizationFormatLayout.Q4_0BlockByteCount);
        StorageDiagnostics = MappedSourceValidation.Diagnostics(view, isAlias: false);
    }

    /// <summary>Matrix row count.</summary>
    [Display(Name = "Row Count")] public int RowCount { get; }
    /// <summary>Matrix column count.</summary>
    [Display(Name = "Column Count")] public int ColumnCount { get; }
    /// <summary>Logical element type.</summary>
    [Display(Name = "Data Type")] public TensorDataType DataType => TensorDataType.Q4_0;
    /// <summary>Storage type.</summary>
    [Display(Name = "Storage Type")] public GgmlTensorType StorageType => GgmlTensorType.Q4_0;
    /// <summary>Storage residency diagnostics.</summary>
    [Display(Name = "Storage Diagnostics")]
    public WeightSourceStorageDiagnostics StorageDiagnostics { get; }

    /// <summary>
    /// Decodes one requested mapped row.
    /// </summary>
    public void CopyRowTo(int rowIndex, Span<float> destination)
    {
        MappedSourceValidation.ValidateRowAndDestination(rowIndex, RowCount, ColumnCount, destination);
        ReadOnlySpan<byte> raw = _view.GetSpan()
            .Slice(checked(rowIndex * _rowByteCount), _rowByteCount);
        // This is the same block walk as Q8_0, using the Q4_0 block sizes for both the source and
        // the destination offsets.
        for (int block = 0; block < _blocksPerRow; block++)
        {
            QuantizedCpuKernels.DequantizeQ4_0(
                raw.Slice(
                    checked(block * QuantizationFormatLayout.Q4_0BlockByteCount),
                    QuantizationFormatLayout.Q4_0BlockByteCount),
                destination.Slice(
                    checked(block * QuantizationFormatLayout.Q4_0BlockValueCount),
                    QuantizationFormatLayout.Q4_0BlockValueCount));
        }
    }

    /// <summary>
    /// Multiplies by dequantizing mapped rows without retaining a decoded matrix.
    /// </summary>
    public void Multiply(ReadOnlySpan<float> vector, Span<float> output)
    {
        MappedSourceValidation.ValidateMultiplyBuffers(ColumnCount, RowCount, vector, output);
        // The whole mapped span goes to the Q4_0 kernel, so each call dequantizes on the fly and
        // keeps nothing decoded.
        QuantizedCpuKernels.MatVecQ4_0(_view.GetSpan(), RowCount, ColumnCount, vector, output);
    }
}
