using System.Buffers;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Gguf;

public sealed class SegmentedModelFileOptions
{
    [Display(Name = "Maximum Segment Byte Count")]
    public int MaximumSegmentByteCount { get; init; } = 64 * 1024 * 1024;
}

/// <summary>
/// One disposable copy of a model byte range. Disposing returns the array to the
/// shared pool; callers must not retain its memory after disposal.
/// </summary>
public sealed class ModelFileSegment : IDisposable
{
    /// <summary>
    /// Null after disposal; it doubles as the disposed flag.
    /// </summary>
    private byte[]? _buffer;

    /// <summary>
    /// Length may be shorter than the buffer, since pooled arrays can be larger than requested.
    /// </summary>
    internal ModelFileSegment(ulong offset, byte[] buffer, int length)
    {
        Offset = offset;
        _buffer = buffer;
        Length = length;
    }

    [Display(Name = "Offset")]
    public ulong Offset { get; }

    [Display(Name = "Length")]
    public int Length { get; }

    [Display(Name = "Is Disposed")]
    public bool IsDisposed => _buffer is null;

    [Display(Name = "Memory")]
    public ReadOnlyMemory<byte> Memory
    {
        get
        {
            // The slice hides any extra pooled bytes past Length.
            byte[] buffer = _buffer ?? throw new ObjectDisposedException(nameof(ModelFileSegment));
            return buffer.AsMemory(0, Length);
        }
    }

    public void Dispose()
    {
        // Exchange makes the return happen only once, even if Dispose runs on two threads, so the
        // array never goes back to the pool twice.
        byte[]? buffer = Interlocked.Exchange(ref _buffer, null);
        if (buffer is not null)
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }
}
