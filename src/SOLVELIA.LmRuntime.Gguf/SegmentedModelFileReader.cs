using System;
using System.Buffers;
using System.ComponentModel.DataAnnotations;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace SOLVELIA.LmRuntime.Gguf;

/// <summary>
/// Provides explicit offset-and-length access to a large model file without memory-mapping the whole file.
/// </summary>
public sealed class SegmentedModelFileReader:IDisposable
{
    private readonly SafeFileHandle _handle;
    private readonly int _maximumSegmentByteCount;
    private bool _disposed;
    /// <summary>
    /// Initializes a segment reader for a local regular file.
    /// </summary>
    /// <param name="path">The local model-file path.</param>
    /// <param name="options">The optional segment limit configuration.</param>
    public SegmentedModelFileReader(string path,SegmentedModelFileOptions? options=null)
    {
        // Refuses 32-bit processes outright, so offsets past the signed 32-bit range are never
        // handled there.
        if(!Environment.Is64BitProcess)
            throw new PlatformNotSupportedException("Segmented model-file access requires a 64-bit process.");
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        options??=new();
        if(options.MaximumSegmentByteCount<=0)
            throw new ArgumentOutOfRangeException(nameof(options),"MaximumSegmentByteCount must be positive.");
        string full_path=Path.GetFullPath(path);
        // Shares read access only, so other writers are refused while the handle is open and the
        // cached length stays valid.
        _handle=File.OpenHandle(full_path,FileMode.Open,FileAccess.Read,FileShare.Read,FileOptions.RandomAccess);
        long file_length=RandomAccess.GetLength(_handle);
        // Reads the length once; a file that later shrinks is caught by the zero-byte read check,
        // not by the range check.
        Length=checked((ulong)file_length);
        _maximumSegmentByteCount=options.MaximumSegmentByteCount;
    }
    /// <summary>Gets the file length, in bytes.</summary>
    [Display(Name="Length")]
    public ulong Length{get;}
    /// <summary>Gets the maximum number of bytes this reader can return in one segment.</summary>
    [Display(Name="Maximum Segment Byte Count")]
    public int MaximumSegmentByteCount=>_maximumSegmentByteCount;
    /// <summary>Gets a value indicating whether the reader has been disposed.</summary>
    [Display(Name="Is Disposed")]
    public bool IsDisposed=>_disposed;
    /// <summary>
    /// Reads exactly <paramref name="destination"/>.Length bytes beginning at <paramref name="offset"/>.
    /// </summary>
    public void ReadExactly(ulong offset,Span<byte> destination)
    {
        ThrowIfDisposed();
        ValidateRange(offset,destination.Length);
        long absolute_offset=checked((long)offset);
        int total=0;
        // RandomAccess.Read may return fewer bytes than asked for, so keep reading until the span
        // is full.
        while(total<destination.Length)
        {
            int read=RandomAccess.Read(_handle,destination[total..],checked(absolute_offset+total));
            // A zero-byte read means end of file, so throwing here keeps the loop from spinning
            // forever.
            if(read==0)
                throw new EndOfStreamException("The model file ended before the requested segment was complete.");
            total+=read;
        }
    }
    /// <summary>
    /// Reads a bounded segment into an owned pooled buffer.
    /// </summary>
    public ModelFileSegment ReadSegment(ulong offset,int length)
    {
        ThrowIfDisposed();
        if(length<=0||length>_maximumSegmentByteCount)
            throw new ArgumentOutOfRangeException(nameof(length),$"Segment length must be between 1 and {_maximumSegmentByteCount} bytes.");
        ValidateRange(offset,length);
        // The pool may return a larger array, so only the first length bytes are read and handed
        // out.
        byte[] buffer=ArrayPool<byte>.Shared.Rent(length);
        try
        {
            ReadExactly(offset,buffer.AsSpan(0,length));
            return new(offset,buffer,length);
        }
        catch
        {
            // On failure the segment never takes ownership, so the buffer goes back to the pool
            // here.
            ArrayPool<byte>.Shared.Return(buffer);
            throw;
        }
    }
    /// <inheritdoc/>
    public void Dispose()
    {
        if(_disposed)
            return;
        _disposed=true;
        _handle.Dispose();
    }
    private void ValidateRange(ulong offset,int length)
    {
        if(length<0)
            throw new ArgumentOutOfRangeException(nameof(length));
        ulong ulength=checked((ulong)length);
        // Compares against the remaining bytes rather than adding offset and length, so the check
        // cannot overflow; for example, offset 90 with length 20 on a 100-byte file fails because
        // 20 is greater than 10.
        if(offset>Length||ulength>Length-offset)
            throw new ArgumentOutOfRangeException(nameof(offset),"The requested segment exceeds the model-file bounds.");
        // The OS API takes a signed offset, so an offset past long.MaxValue is reported as
        // unsupported.
        if(offset>long.MaxValue)
            throw new PlatformNotSupportedException("The requested file offset exceeds the signed offset supported by the current OS API.");
    }
    private void ThrowIfDisposed()=>
        ObjectDisposedException.ThrowIf(_disposed,this);
}
