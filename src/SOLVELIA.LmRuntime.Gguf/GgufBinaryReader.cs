/*
 * Decodes fixed-width primitives from a readable stream in a byte order fixed at construction.
 * Every multi-byte read fills a small stack buffer through ReadExactly and then decodes it with
 * BinaryPrimitives. Floating-point reads reuse the integer readers, so they follow the same byte
 * order. Running out of data raises EndOfStreamException with the current position and the
 * shortfall. Disposing closes the stream unless leaveOpen was set.
 */
using System.Buffers.Binary;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Gguf;

internal sealed class GgufBinaryReader : IDisposable
{
	private readonly Stream _stream;
	private readonly bool _leaveOpen;

	public GgufBinaryReader(Stream stream, GgufByteOrder byteOrder, bool leaveOpen)
	{
		_stream = stream ?? throw new ArgumentNullException(nameof(stream));
		if (!stream.CanRead)
		{
			throw new ArgumentException("The GGUF stream must be readable.", nameof(stream));
		}
		// The readers treat every value other than LittleEndian as big-endian, so an unresolved
		// order is rejected here instead of being decoded as big-endian.
		if (byteOrder == GgufByteOrder.Unknown)
		{
			throw new ArgumentOutOfRangeException(nameof(byteOrder), "Byte order must be resolved before primitive parsing begins.");
		}
		ByteOrder = byteOrder;
		_leaveOpen = leaveOpen;
	}

	[Display(Name = "Byte Order")]
	public GgufByteOrder ByteOrder { get; }

	[Display(Name = "Position")]
	public long Position => _stream.Position;

	/// <summary>
	/// Position and Length are read straight from the underlying stream; this reader keeps no
	/// position of its own.
	/// </summary>
	[Display(Name = "Length")]
	public long Length => _stream.Length;

	public byte ReadByte()
	{
		int value = _stream.ReadByte();
		if (value < 0)
		{
			throw EndOfStream(1);
		}
		return (byte)value;
	}

	/// <summary>
	/// The cast reinterprets the bits, so byte 0xFF becomes -1.
	/// </summary>
	public sbyte ReadSByte() => unchecked((sbyte)ReadByte());

	public ushort ReadUInt16()
	{
		Span<byte> bytes = stackalloc byte[2];
		ReadExactly(bytes);
		// For bytes 0x01 0x02, little-endian gives 0x0201 = 513 and big-endian gives 0x0102 = 258.
		return ByteOrder == GgufByteOrder.LittleEndian
			? BinaryPrimitives.ReadUInt16LittleEndian(bytes)
			: BinaryPrimitives.ReadUInt16BigEndian(bytes);
	}

	public short ReadInt16()
	{
		Span<byte> bytes = stackalloc byte[2];
		ReadExactly(bytes);
		return ByteOrder == GgufByteOrder.LittleEndian
			? BinaryPrimitives.ReadInt16LittleEndian(bytes)
			: BinaryPrimitives.ReadInt16BigEndian(bytes);
	}

	public uint ReadUInt32()
	{
		Span<byte> bytes = stackalloc byte[4];
		ReadExactly(bytes);
		return ByteOrder == GgufByteOrder.LittleEndian
			? BinaryPrimitives.ReadUInt32LittleEndian(bytes)
			: BinaryPrimitives.ReadUInt32BigEndian(bytes);
	}

	public int ReadInt32()
	{
		Span<byte> bytes = stackalloc byte[4];
		ReadExactly(bytes);
		return ByteOrder == GgufByteOrder.LittleEndian
			? BinaryPrimitives.ReadInt32LittleEndian(bytes)
			: BinaryPrimitives.ReadInt32BigEndian(bytes);
	}

	public ulong ReadUInt64()
	{
		Span<byte> bytes = stackalloc byte[8];
		ReadExactly(bytes);
		return ByteOrder == GgufByteOrder.LittleEndian
			? BinaryPrimitives.ReadUInt64LittleEndian(bytes)
			: BinaryPrimitives.ReadUInt64BigEndian(bytes);
	}

	public long ReadInt64()
	{
		Span<byte> bytes = stackalloc byte[8];
		ReadExactly(bytes);
		return ByteOrder == GgufByteOrder.LittleEndian
			? BinaryPrimitives.ReadInt64LittleEndian(bytes)
			: BinaryPrimitives.ReadInt64BigEndian(bytes);
	}

	/// <summary>
	/// The raw bits are reinterpreted, not converted numerically. For example, bits 0x3F800000
	/// yield 1.0f.
	/// </summary>
	public float ReadSingle() => BitConverter.Int32BitsToSingle(ReadInt32());

	public double ReadDouble() => BitConverter.Int64BitsToDouble(ReadInt64());

	public byte[] ReadBytes(int length)
	{
		if (length < 0)
		{
			throw new ArgumentOutOfRangeException(nameof(length));
		}
		// Leaving the array uninitialized is fine because ReadExactly either fills every byte or
		// throws. A length of 0 returns an empty array without touching the stream.
		byte[] bytes = GC.AllocateUninitializedArray<byte>(length);
		ReadExactly(bytes);
		return bytes;
	}

	public void ReadExactly(Span<byte> destination)
	{
		int total = 0;
		// Stream.Read may return fewer bytes than asked, so the loop resumes at offset total until
		// the span is full.
		while (total < destination.Length)
		{
			int read = _stream.Read(destination[total..]);
			// A zero-byte read means end of stream, and the loop would otherwise spin forever.
			if (read == 0)
			{
				// The exception reports the bytes still missing. For example, an 8-byte read that
				// got 3 bytes and then 0 reports 5.
				throw EndOfStream(destination.Length - total);
			}
			total += read;
		}
	}

	public void Dispose()
	{
		// With leaveOpen set, the caller keeps ownership of the stream and must dispose it.
		if (!_leaveOpen)
		{
			_stream.Dispose();
		}
	}

	private EndOfStreamException EndOfStream(int expectedRemaining)
		=> new($"Unexpected end of GGUF data at byte offset {_stream.Position}; expected {expectedRemaining} additional byte(s).");
}
