/*
 * Wraps memory-mapped GGUF tensor views as weight sources that decode into float spans on demand.
 * Each constructor checks the view's storage type and shape once and precomputes the row byte
 * stride. CopyTo, CopyRowTo and Multiply then slice the mapped bytes at those strides. F16 and
 * BF16 data go through the shared scalar helpers, which follow the view's byte order and reject
 * non-finite values. Q4_K and Q6_K data go to the K-quantized CPU kernels once little-endian
 * storage has been required. The factory picks a vector source from the view's storage type.
 */
using System.Buffers.Binary;
using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Gguf;
using SOLVELIA.LmRuntime.Kernels.Cpu;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// Presents a one-dimensional BF16 tensor as Length floats and decodes it again on every CopyTo
/// call.
/// </summary>
public sealed class MappedBFloat16VectorSource : IReadOnlyVectorSource
{
    private readonly MappedTensorView _view;
    /// <summary>
    /// Length is set only after ValidateVector confirms BF16 storage, a single non-zero dimension
    /// and exactly two bytes per element.
    /// </summary>
    public MappedBFloat16VectorSource(MappedTensorView view) { _view=view??throw new ArgumentNullException(nameof(view)); Length=MappedScalarSourceValidation.ValidateVector(view,GgmlTensorType.BF16); StorageDiagnostics=MappedSourceValidation.Diagnostics(view,false); }
    [Display(Name="Length")] public int Length { get; }
    [Display(Name="Data Type")] public TensorDataType DataType => TensorDataType.BFloat16;
    [Display(Name="Storage Type")] public GgmlTensorType StorageType => GgmlTensorType.BF16;
    [Display(Name="Storage Diagnostics")] public WeightSourceStorageDiagnostics StorageDiagnostics { get; }
    /// <summary>
    /// A destination longer than Length is allowed: only its first Length slots are written, and
    /// the rest keep their contents.
    /// </summary>
    public void CopyTo(Span<float> destination) { MappedScalarSourceValidation.ValidateVectorDestination(Length,destination); MappedScalarSourceValidation.CopyHalf(_view.GetSpan(),destination.Slice(0,Length),_view.ByteOrder,true); }
}

/// <summary>
/// F16 matrix stored row by row at two bytes per element, so row r starts at byte r times
/// _rowByteCount.
/// </summary>
public sealed class MappedFloat16MatrixSource : IReadOnlyMatrixSource
{
    private readonly MappedTensorView _view;
    private readonly int _rowByteCount;
    /// <summary>
    /// The checked multiply throws OverflowException instead of wrapping; with 4096 columns the
    /// stride is 8192 bytes, which puts row 3 at byte 24576.
    /// </summary>
    public MappedFloat16MatrixSource(MappedTensorView view) { _view=view??throw new ArgumentNullException(nameof(view)); (RowCount,ColumnCount)=MappedSourceValidation.ValidateMatrix(view,GgmlTensorType.F16); _rowByteCount=checked(ColumnCount*2); StorageDiagnostics=MappedSourceValidation.Diagnostics(view,false); }
    [Display(Name="Row Count")] public int RowCount { get; }
    [Display(Name="Column Count")] public int ColumnCount { get; }
    [Display(Name="Data Type")] public TensorDataType DataType => TensorDataType.Float16;
    [Display(Name="Storage Type")] public GgmlTensorType StorageType => GgmlTensorType.F16;
    [Display(Name="Storage Diagnostics")] public WeightSourceStorageDiagnostics StorageDiagnostics { get; }
    /// <summary>
    /// The destination is cut to ColumnCount so its length matches the row's byte count, which
    /// CopyHalf requires exactly.
    /// </summary>
    public void CopyRowTo(int rowIndex,Span<float> destination) { MappedSourceValidation.ValidateRowAndDestination(rowIndex,RowCount,ColumnCount,destination); MappedScalarSourceValidation.CopyHalf(_view.GetSpan().Slice(checked(rowIndex*_rowByteCount),_rowByteCount),destination.Slice(0,ColumnCount),_view.ByteOrder,false); }
    /// <summary>
    /// Passing false makes the shared loop decode IEEE half-precision values; the BF16 class below
    /// differs only by passing true.
    /// </summary>
    public void Multiply(ReadOnlySpan<float> vector,Span<float> output) { MappedSourceValidation.ValidateMultiplyBuffers(ColumnCount,RowCount,vector,output); MappedScalarSourceValidation.MatVecHalf(_view.GetSpan(),RowCount,ColumnCount,vector,output,_view.ByteOrder,false); }
}

/// <summary>
/// Same layout and checks as the F16 matrix, but each two-byte value is the upper half of a float32
/// bit pattern.
/// </summary>
public sealed class MappedBFloat16MatrixSource : IReadOnlyMatrixSource
{
    private readonly MappedTensorView _view;
    private readonly int _rowByteCount;
    public MappedBFloat16MatrixSource(MappedTensorView view) { _view=view??throw new ArgumentNullException(nameof(view)); (RowCount,ColumnCount)=MappedSourceValidation.ValidateMatrix(view,GgmlTensorType.BF16); _rowByteCount=checked(ColumnCount*2); StorageDiagnostics=MappedSourceValidation.Diagnostics(view,false); }
    [Display(Name="Row Count")] public int RowCount { get; }
    [Display(Name="Column Count")] public int ColumnCount { get; }
    [Display(Name="Data Type")] public TensorDataType DataType => TensorDataType.BFloat16;
    [Display(Name="Storage Type")] public GgmlTensorType StorageType => GgmlTensorType.BF16;
    [Display(Name="Storage Diagnostics")] public WeightSourceStorageDiagnostics StorageDiagnostics { get; }
    public void CopyRowTo(int rowIndex,Span<float> destination) { MappedSourceValidation.ValidateRowAndDestination(rowIndex,RowCount,ColumnCount,destination); MappedScalarSourceValidation.CopyHalf(_view.GetSpan().Slice(checked(rowIndex*_rowByteCount),_rowByteCount),destination.Slice(0,ColumnCount),_view.ByteOrder,true); }
    public void Multiply(ReadOnlySpan<float> vector,Span<float> output) { MappedSourceValidation.ValidateMultiplyBuffers(ColumnCount,RowCount,vector,output); MappedScalarSourceValidation.MatVecHalf(_view.GetSpan(),RowCount,ColumnCount,vector,output,_view.ByteOrder,true); }
}

/// <summary>
/// Q4_K matrix whose rows are runs of fixed-size quantized blocks, each decoding to
/// BlockElementCount floats.
/// </summary>
public sealed class MappedQ4_KMatrixSource : IReadOnlyMatrixSource
{
    private readonly MappedTensorView _view; private readonly int _blocksPerRow; private readonly int _rowByteCount;
    /// <summary>
    /// The quantized kernels take no byte-order argument, so the view must be little-endian. The
    /// integer division counts whole blocks per row, and the row stride is that count times the
    /// Q4_K block size.
    /// </summary>
    public MappedQ4_KMatrixSource(MappedTensorView view) { _view=view??throw new ArgumentNullException(nameof(view)); (RowCount,ColumnCount)=MappedSourceValidation.ValidateMatrix(view,GgmlTensorType.Q4_K); MappedSourceValidation.RequireLittleEndianQuantized(view); _blocksPerRow=ColumnCount/KQuantizedCpuKernels.BlockElementCount; _rowByteCount=checked(_blocksPerRow*KQuantizedCpuKernels.Q4KBlockByteCount); StorageDiagnostics=MappedSourceValidation.Diagnostics(view,false); }
    [Display(Name="Row Count")] public int RowCount { get; }
    [Display(Name="Column Count")] public int ColumnCount { get; }
    [Display(Name="Data Type")] public TensorDataType DataType => TensorDataType.Q4_K;
    [Display(Name="Storage Type")] public GgmlTensorType StorageType => GgmlTensorType.Q4_K;
    [Display(Name="Storage Diagnostics")] public WeightSourceStorageDiagnostics StorageDiagnostics { get; }
    /// <summary>
    /// Block b is read at b times the block byte size and written to destination elements starting
    /// at b times BlockElementCount, so the row is filled block by block in order.
    /// </summary>
    public void CopyRowTo(int rowIndex,Span<float> destination) { MappedSourceValidation.ValidateRowAndDestination(rowIndex,RowCount,ColumnCount,destination); ReadOnlySpan<byte> row=_view.GetSpan().Slice(checked(rowIndex*_rowByteCount),_rowByteCount); for(int column=0;column<_blocksPerRow;column++) checked { KQuantizedCpuKernels.DequantizeQ4_K(row.Slice(column*KQuantizedCpuKernels.Q4KBlockByteCount,KQuantizedCpuKernels.Q4KBlockByteCount),destination.Slice(column*KQuantizedCpuKernels.BlockElementCount,KQuantizedCpuKernels.BlockElementCount)); } }
    /// <summary>
    /// Only the buffer lengths are checked here; the whole mapped span goes straight to the Q4_K
    /// kernel.
    /// </summary>
    public void Multiply(ReadOnlySpan<float> vector,Span<float> output) { MappedSourceValidation.ValidateMultiplyBuffers(ColumnCount,RowCount,vector,output); KQuantizedCpuKernels.MatVecQ4_K(_view.GetSpan(),RowCount,ColumnCount,vector,output); }
}

/// <summary>
/// Mirrors the Q4_K source; the stride and kernels differ only through the Q6_K block size and
/// decoders.
/// </summary>
public sealed class MappedQ6_KMatrixSource : IReadOnlyMatrixSource
{
    private readonly MappedTensorView _view; private readonly int _blocksPerRow; private readonly int _rowByteCount;
    public MappedQ6_KMatrixSource(MappedTensorView view) { _view=view??throw new ArgumentNullException(nameof(view)); (RowCount,ColumnCount)=MappedSourceValidation.ValidateMatrix(view,GgmlTensorType.Q6_K); MappedSourceValidation.RequireLittleEndianQuantized(view); _blocksPerRow=ColumnCount/KQuantizedCpuKernels.BlockElementCount; _rowByteCount=checked(_blocksPerRow*KQuantizedCpuKernels.Q6KBlockByteCount); StorageDiagnostics=MappedSourceValidation.Diagnostics(view,false); }
    [Display(Name="Row Count")] public int RowCount { get; }
    [Display(Name="Column Count")] public int ColumnCount { get; }
    [Display(Name="Data Type")] public TensorDataType DataType => TensorDataType.Q6_K;
    [Display(Name="Storage Type")] public GgmlTensorType StorageType => GgmlTensorType.Q6_K;
    [Display(Name="Storage Diagnostics")] public WeightSourceStorageDiagnostics StorageDiagnostics { get; }
    public void CopyRowTo(int rowIndex,Span<float> destination) { MappedSourceValidation.ValidateRowAndDestination(rowIndex,RowCount,ColumnCount,destination); ReadOnlySpan<byte> row=_view.GetSpan().Slice(checked(rowIndex*_rowByteCount),_rowByteCount); for(int column=0;column<_blocksPerRow;column++) checked { KQuantizedCpuKernels.DequantizeQ6_K(row.Slice(column*KQuantizedCpuKernels.Q6KBlockByteCount,KQuantizedCpuKernels.Q6KBlockByteCount),destination.Slice(column*KQuantizedCpuKernels.BlockElementCount,KQuantizedCpuKernels.BlockElementCount)); } }
    public void Multiply(ReadOnlySpan<float> vector,Span<float> output) { MappedSourceValidation.ValidateMultiplyBuffers(ColumnCount,RowCount,vector,output); KQuantizedCpuKernels.MatVecQ6_K(_view.GetSpan(),RowCount,ColumnCount,vector,output); }
}

public static class MappedVectorSourceFactory
{
    /// <summary>
    /// Quantized and all other storage types throw NotSupportedException, so this factory cannot
    /// build a vector from quantized data.
    /// </summary>
    public static IReadOnlyVectorSource Create(MappedTensorView view)
    {
        ArgumentNullException.ThrowIfNull(view);
        return view.Descriptor.GgmlType switch
        {
            GgmlTensorType.F32=>new MappedFloat32VectorSource(view),
            GgmlTensorType.F16=>new MappedFloat16VectorSource(view),
            GgmlTensorType.BF16=>new MappedBFloat16VectorSource(view),
            _=>throw new NotSupportedException($"Mapped vector storage {view.Descriptor.GgmlType} is not supported by the reference runtime.")
        };
    }
}

/// <summary>
/// Shared checks and decoding loops for the two-byte float formats used by the vector and matrix
/// sources above.
/// </summary>
internal static class MappedScalarSourceValidation
{
    /// <summary>
    /// The shape is checked before the int cast. A 4096-element vector must take exactly 8192
    /// bytes, while zero, multi-dimensional or over-int lengths throw InvalidDataException.
    /// </summary>
    internal static int ValidateVector(MappedTensorView view,GgmlTensorType expectedType)
    {
        if(view.Descriptor.GgmlType!=expectedType) throw new NotSupportedException($"Tensor '{view.Descriptor.Name}' must use {expectedType} storage.");
        if(view.LogicalDimensions.Count!=1 || view.LogicalDimensions[0]==0 || view.LogicalDimensions[0]>int.MaxValue) throw new InvalidDataException($"Tensor '{view.Descriptor.Name}' does not expose a supported logical vector shape.");
        int length=checked((int)view.LogicalDimensions[0]);
        ulong expected=checked((ulong)length*2UL); if(view.Descriptor.ByteLength!=expected) throw new InvalidDataException($"Tensor '{view.Descriptor.Name}' byte length {view.Descriptor.ByteLength} does not match vector length {length}.");
        return length;
    }

    /// <summary>
    /// Only a too-short destination is rejected; a longer one passes, and callers slice it down to
    /// the vector length.
    /// </summary>
    internal static void ValidateVectorDestination(int length,Span<float> destination) { if(destination.Length<length) throw new ArgumentException("The destination is smaller than the vector length.",nameof(destination)); }

    /// <summary>
    /// Each pair of bytes is read in the view's byte order. For BF16 the raw value becomes the high
    /// 16 bits of a float32, so 0x3F80 decodes to 1.0. For F16 it is read as a Half, so 0x3C00 also
    /// gives 1.0. An infinity or NaN throws and leaves the earlier elements already written.
    /// </summary>
    internal static void CopyHalf(ReadOnlySpan<byte> bytes,Span<float> destination,GgufByteOrder byteOrder,bool isBFloat16)
    {
        if(bytes.Length!=checked(destination.Length*2)) throw new ArgumentException("Half-precision byte length does not match the destination length.",nameof(bytes));
        for(int i=0;i<destination.Length;i++)
        {
            ReadOnlySpan<byte> encoded=bytes.Slice(checked(i*2),2);
            ushort raw=byteOrder==GgufByteOrder.BigEndian?BinaryPrimitives.ReadUInt16BigEndian(encoded):BinaryPrimitives.ReadUInt16LittleEndian(encoded);
            float value=isBFloat16?BitConverter.Int32BitsToSingle((int)((uint)raw<<16)):(float)BitConverter.UInt16BitsToHalf(raw);
            if(!float.IsFinite(value)) throw new InvalidDataException($"Tensor half-precision value at logical index {i} is non-finite.");
            destination[i]=value;
        }
    }

    /// <summary>
    /// output[row] is the dot product of decoded row row with vector, summed in float in column
    /// order. Lengths are not checked here, so callers validate the buffers first; a matrix span
    /// shorter than rowCount rows makes Slice throw.
    /// </summary>
    internal static void MatVecHalf(ReadOnlySpan<byte> matrix,int rowCount,int columnCount,ReadOnlySpan<float> vector,Span<float> output,GgufByteOrder byteOrder,bool isBFloat16)
    {
        int rowByteCount=checked(columnCount*2);
        for(int row=0;row<rowCount;row++)
        {
            ReadOnlySpan<byte> rowBytes=matrix.Slice(checked(row*rowByteCount),rowByteCount); float sum=0F;
            for(int column=0;column<columnCount;column++)
            {
                ReadOnlySpan<byte> encoded=rowBytes.Slice(checked(column*2),2);
                ushort raw=byteOrder==GgufByteOrder.BigEndian?BinaryPrimitives.ReadUInt16BigEndian(encoded):BinaryPrimitives.ReadUInt16LittleEndian(encoded);
                float value=isBFloat16?BitConverter.Int32BitsToSingle((int)((uint)raw<<16)):(float)BitConverter.UInt16BitsToHalf(raw);
                if(!float.IsFinite(value)) throw new InvalidDataException($"Tensor half-precision value at row {row}, column {column} is non-finite.");
                sum+=value*vector[column];
            }
            output[row]=sum;
        }
    }
}
