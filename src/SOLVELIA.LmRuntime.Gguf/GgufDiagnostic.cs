using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Gguf;

/// <summary>Represents a GGUF diagnostic suitable for inventory output.</summary>
public sealed class GgufDiagnostic
{
	/// <summary>Gets the stable diagnostic code.</summary>
	[Display(Name = "Code")]
	public string Code { get; init; } = string.Empty;

	/// <summary>Gets the diagnostic message.</summary>
	[Display(Name = "Message")]
	public string Message { get; init; } = string.Empty;

	/// <summary>Gets the absolute byte offset associated with the diagnostic, when known.</summary>
	[Display(Name = "Byte Offset")]
	public ulong? ByteOffset { get; init; }
}
