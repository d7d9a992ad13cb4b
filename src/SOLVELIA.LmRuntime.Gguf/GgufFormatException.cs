using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Gguf;

/// <summary>Represents a GGUF layout violation that must not be reported as archive corruption.</summary>
public sealed class GgufFormatException : IOException
{
	/// <summary>Creates a GGUF format exception.</summary>
	/// <param name="code">A stable machine-readable diagnostic code.</param>
	/// <param name="message">A human-readable diagnostic description.</param>
	/// <param name="byteOffset">The absolute byte offset responsible for the diagnostic, when known.</param>
	/// <param name="innerException">The underlying exception, when one exists.</param>
	public GgufFormatException(string code, string message, ulong? byteOffset = null, Exception? innerException = null)
		: base(message, innerException)
	{
		// A blank code falls back to gguf_format_error, so consumers matching on Code never see an
		// empty or whitespace value.
		Code = string.IsNullOrWhiteSpace(code) ? "gguf_format_error" : code;
		ByteOffset = byteOffset;
	}

	/// <summary>Gets the stable machine-readable diagnostic code.</summary>
	[Display(Name = "Code")]
	public string Code { get; }

	/// <summary>Gets the absolute byte offset responsible for the diagnostic, when known.</summary>
	[Display(Name = "Byte Offset")]
	public ulong? ByteOffset { get; }
}
