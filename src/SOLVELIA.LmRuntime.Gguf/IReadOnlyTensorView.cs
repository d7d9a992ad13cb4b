using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Gguf;

/// <summary>
/// Provides a tensor byte view with an explicitly declared data type and interpretation.
/// </summary>
public interface IReadOnlyTensorView
{
    /// <summary>Gets the underlying descriptor.</summary>
    [Display(Name="Descriptor")]
    GgufTensorDescriptor Descriptor{get;}
    /// <summary>Gets the storage dimensions in GGUF order.</summary>
    [Display(Name="Storage Dimensions")]
    IReadOnlyList<ulong> StorageDimensions{get;}
    /// <summary>Gets logical dimensions after layout-specific unpacking.</summary>
    [Display(Name="Logical Dimensions")]
    IReadOnlyList<ulong> LogicalDimensions{get;}
    /// <summary>Gets the declared decoded element type.</summary>
    [Display(Name="Data Type")]
    TensorDataType DataType{get;}
    /// <summary>Gets the explicit source byte-order interpretation.</summary>
    [Display(Name="Byte Order")]
    GgufByteOrder ByteOrder{get;}
    /// <summary>Gets whether unmanaged views have been disposed.</summary>
    [Display(Name="Is Disposed")]
    bool IsDisposed{get;}
    /// <summary>Returns the raw read-only memory without interpreting sign or exponent fields.</summary>
    ReadOnlyMemory<byte> GetMemory();
    /// <summary>Returns the raw read-only span without interpreting sign or exponent fields.</summary>
    ReadOnlySpan<byte> GetSpan();
}
