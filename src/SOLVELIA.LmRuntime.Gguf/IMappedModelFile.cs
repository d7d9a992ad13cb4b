using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Gguf;

/// <summary>
/// Provides zero-copy access to a GGUF tensor-data region.
/// </summary>
public interface IMappedModelFile:IDisposable
{
    /// <summary>Gets the parsed artifact view.</summary>
    [Display(Name="Model")]
    GgufModel Model{get;}
    /// <summary>Gets the physical file length in bytes.</summary>
    [Display(Name="File Length")]
    long FileLength{get;}
    /// <summary>Returns the mapped bytes for a descriptor without copying.</summary>
    ReadOnlySpan<byte> GetTensorBytes(GgufTensorDescriptor tensor);
    /// <summary>Returns a read-only pinned memory wrapper for a descriptor.</summary>
    ReadOnlyMemory<byte> GetTensorMemory(GgufTensorDescriptor tensor);
    /// <summary>Returns true when the tensor exists in this mapped file.</summary>
    bool TryGetTensorMemory(string tensorName,out ReadOnlyMemory<byte> memory);
    /// <summary>Returns bounded read-only memory wrappers for a file-local byte range.</summary>
    IReadOnlyList<ReadOnlyMemory<byte>> GetMemorySegments(ulong absoluteOffset,ulong byteLength,int maximumSegmentByteCount=64*1024*1024);
}
