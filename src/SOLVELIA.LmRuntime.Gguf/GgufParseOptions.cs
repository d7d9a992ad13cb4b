using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Gguf;

/// <summary>Controls deterministic GGUF parsing limits and byte-order selection.</summary>
public sealed class GgufParseOptions
{
	/// <summary>Gets the maximum accepted tensor count.</summary>
	[Display(Name = "Max Tensor Count")]
	public ulong MaxTensorCount { get; init; } = 1_000_000;

	/// <summary>Gets the maximum accepted metadata pair count.</summary>
	[Display(Name = "Max Metadata Count")]
	public ulong MaxMetadataCount { get; init; } = 1_000_000;

	/// <summary>Gets the maximum accepted tensor dimensions.</summary>
	[Display(Name = "Max Dimension Count")]
	public int MaxDimensionCount { get; init; } = 8;

	/// <summary>Gets the maximum accepted single-string byte length.</summary>
	[Display(Name = "Max String Bytes")]
	public int MaxStringBytes { get; init; } = 16 * 1024 * 1024;

	/// <summary>Gets the maximum accepted array length.</summary>
	[Display(Name = "Max Array Length")]
	public ulong MaxArrayLength { get; init; } = 4_000_000;

	/// <summary>Gets the maximum nested array depth.</summary>
	[Display(Name = "Max Array Depth")]
	public int MaxArrayDepth { get; init; } = 4;

	/// <summary>Gets the explicitly requested byte order.</summary>
	[Display(Name = "Byte Order")]
	public GgufByteOrder ByteOrder { get; init; } = GgufByteOrder.Unknown;
}
