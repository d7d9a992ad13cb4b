/*
 * Shared checks and decoding for memory-mapped tensor views. A matrix tensor must match the
 * expected GGML type, be two-dimensional with nonzero extents that fit in int, and have a byte
 * length equal to what the row dispatcher requires for that shape. Further guards cover row copies
 * and matrix-vector buffers, and quantized reads demand little-endian files. Float32 data is
 * decoded element by element in the file's byte order, and the diagnostics describe mapped storage
 * with no managed copy.
 */
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using SOLVELIA.LmRuntime.Gguf;
using SOLVELIA.LmRuntime.Kernels.Cpu;
using SOLVELIA.LmRuntime.Tensors;

/// <summary>
/// Provides internal mapped source validation.
/// </summary>
/// <remarks>
/// This type is part of the Llama surface.
/// </remarks>
namespace SOLVELIA.LmRuntime.Models.Llama;

internal static class MappedSourceValidation
{
    internal static (int RowCount, int ColumnCount) ValidateMatrix(MappedTensorView view, GgmlTensorType expectedType)
    {
        if (view.Descriptor.GgmlType != expectedType) throw new NotSupportedException($"Tensor '{view.Descriptor.Name}' must use {expectedType} storage.");
        // Rejecting extents above int.MaxValue here means the checked casts that follow can never
        // overflow.
        if (view.LogicalDimensions.Count != 2 || view.LogicalDimensions[0] == 0 || view.LogicalDimensions[1] == 0 || view.LogicalDimensions[0] > int.MaxValue || view.LogicalDimensions[1] > int.MaxValue) throw new InvalidDataException($"Tensor '{view.Descriptor.Name}' does not expose a supported logical matrix shape.");
        var rowCount = checked((int)view.LogicalDimensions[0]);
        var columnCount = checked((int)view.LogicalDimensions[1]);
        // The binder lists logical dimensions rows first (output width, input width), so a tensor
        // stored as 4096 by 32000 has the logical shape 32000 by 4096: 32000 rows of 4096 values.
        var storage = ReferenceMatrixRowDispatcher.Describe(expectedType, columnCount, rowCount);
        // The match must be exact, so a tensor with even one extra or missing byte fails rather
        // than being read partially.
        if (view.Descriptor.ByteLength != checked((ulong)storage.RequiredByteCount)) throw new InvalidDataException($"Tensor '{view.Descriptor.Name}' byte length {view.Descriptor.ByteLength} does not match required matrix storage {storage.RequiredByteCount}.");
        return (rowCount, columnCount);
    }

    internal static void ValidateRowAndDestination(int rowIndex, int rowCount, int columnCount, Span<float> destination)
    {
        // Casting to uint turns a negative index into a huge value, so -1 becomes 4294967295 and
        // fails the same single comparison as an index past the end.
        if ((uint)rowIndex >= (uint)rowCount) throw new ArgumentOutOfRangeException(nameof(rowIndex));
        if (destination.Length < columnCount) throw new ArgumentException("The destination is smaller than the matrix column count.", nameof(destination));
    }

    internal static void ValidateMultiplyBuffers(int columnCount, int rowCount, ReadOnlySpan<float> vector, Span<float> output)
    {
        if (vector.Length < columnCount) throw new ArgumentException("The input vector is smaller than the matrix column count.", nameof(vector));
        if (output.Length < rowCount) throw new ArgumentException("The output buffer is smaller than the matrix row count.", nameof(output));
        // Any shared memory between the two spans is rejected, including a partial overlap, not
        // just identical spans.
        if (vector.Overlaps(output)) throw new ArgumentException("Input and output buffers must not overlap for reference matrix multiplication.", nameof(output));
    }

    internal static void RequireLittleEndianQuantized(MappedTensorView view)
    { if (view.ByteOrder != GgufByteOrder.LittleEndian) throw new NotSupportedException($"Mapped {view.Descriptor.GgmlType} reference execution currently requires little-endian GGUF storage."); }

    internal static void CopyFloat32(MappedTensorView view, ReadOnlySpan<byte> bytes, Span<float> destination)
    {
        // Exactly four bytes per float are required; element 3, for example, is read from bytes 12
        // to 15.
        if (bytes.Length != checked(destination.Length * 4)) throw new ArgumentException("Float32 byte length does not match the destination length.", nameof(bytes));
        for (var i = 0; i < destination.Length; i++)
        {
            var span = bytes.Slice(checked(i * 4), 4);
            // Any byte order other than BigEndian is read as little-endian.
            var raw = view.ByteOrder == GgufByteOrder.BigEndian ? BinaryPrimitives.ReadInt32BigEndian(span) : BinaryPrimitives.ReadInt32LittleEndian(span);
            destination[i] = BitConverter.Int32BitsToSingle(raw);
        }
    }

    /// <summary>
    /// Only isAlias varies; the view is always reported as memory-mapped with zero managed bytes
    /// copied.
    /// </summary>
    internal static WeightSourceStorageDiagnostics Diagnostics(MappedTensorView view, bool isAlias) => new() { TensorName = view.Descriptor.Name, StorageType = view.Descriptor.GgmlType, DataType = view.DataType, ByteLength = view.Descriptor.ByteLength, ManagedCopiedByteCount = 0, IsMemoryMapped = true, IsAlias = isAlias };
}
