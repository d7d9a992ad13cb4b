using System;
using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Kernels.Cpu;

public sealed class ReferenceMatrixRowLayout
{
    [Display(Name = "Required Byte Count")] public long RequiredByteCount { get; init; }
}

public static class ReferenceMatrixRowDispatcher
{
    /// <summary>
    /// Sizes a row-major matrix stored as whole blocks of the given type; a row that is not a whole
    /// number of blocks, or a type without a known layout, is rejected.
    /// </summary>
    public static ReferenceMatrixRowLayout Describe(GgmlTensorType storageType, int columnCount, int rowCount)
    {
        int blockElements = TensorTypeTraitsCatalog.Get(storageType).BlockElementCount;
        MatrixKernelGuard.ValidateGeometry(rowCount, columnCount, columnMultiple: blockElements);
        int rowByteCount = checked((int)TensorTypeTraitsCatalog.ComputeByteLength(storageType, (ulong)columnCount));
        return new ReferenceMatrixRowLayout { RequiredByteCount = checked((long)rowCount * rowByteCount) };
    }
}
