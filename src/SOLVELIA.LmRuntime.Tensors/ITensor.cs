/*
 * Minimal contract each tensor exposes: its shape and its element data type.
 */
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Tensors;

public interface ITensor
{
    [Display(Name = "Shape")]
    TensorShape Shape { get; }

    [Display(Name = "Data Type")]
    TensorDataType DataType { get; }
}
