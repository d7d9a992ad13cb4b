/*
 * Presents a memory-mapped F16 tensor as a read-only float vector source. The constructor rejects
 * a null view, takes Length from the F16 vector validation helper and computes the storage
 * diagnostics once. CopyTo checks the destination, then converts the mapped half-precision data
 * into the first Length floats using the byte order of the view.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Gguf;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Models.Llama;

public sealed class MappedFloat16VectorSource : IReadOnlyVectorSource
{
    private readonly MappedTensorView _view;

    public MappedFloat16VectorSource(MappedTensorView view)
    {
        _view = view ?? throw new ArgumentNullException(nameof(view));
        Length = MappedScalarSourceValidation.ValidateVector(view, GgmlTensorType.F16);
        StorageDiagnostics = MappedSourceValidation.Diagnostics(view, false);
    }

    [Display(Name = "Length")]
    public int Length { get; }

    [Display(Name = "Data Type")]
    public TensorDataType DataType => TensorDataType.Float16;

    [Display(Name = "Storage Type")]
    public GgmlTensorType StorageType => GgmlTensorType.F16;

    [Display(Name = "Storage Diagnostics")]
    public WeightSourceStorageDiagnostics StorageDiagnostics { get; }

    public void CopyTo(Span<float> destination)
    {
        MappedScalarSourceValidation.ValidateVectorDestination(Length, destination);
        // Only the first Length slots are written, so any extra space in the destination is left
        // as it was.
        MappedScalarSourceValidation.CopyHalf(
            _view.GetSpan(),
            destination[..Length],
            _view.ByteOrder,
            isBFloat16: false);
    }
}
