using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Gguf;

/// <summary>Represents a typed GGUF metadata value.</summary>
public sealed class GgufMetadataValue
{
	/// <summary>Gets the GGUF metadata value type.</summary>
	[Display(Name = "Type")]
	public GgufMetadataValueType Type { get; init; }

	/// <summary>Gets the decoded object representation of the metadata value.</summary>
	[Display(Name = "Value")]
	public object? Value { get; init; }

	/// <summary>Creates a typed metadata value.</summary>
	public static GgufMetadataValue Create(GgufMetadataValueType type, object? value)
		=> new() { Type = type, Value = value };

	/// <summary>Returns a compact textual representation.</summary>
	public override string ToString() => Value?.ToString() ?? string.Empty;
}

/// <summary>Represents a nested GGUF metadata array.</summary>
public sealed class GgufMetadataArray
{
	/// <summary>Gets the GGUF element type.</summary>
	[Display(Name = "Element Type")]
	public GgufMetadataValueType ElementType { get; init; }

	/// <summary>Gets decoded array elements.</summary>
	[Display(Name = "Items")]
	public IReadOnlyList<GgufMetadataValue> Items { get; init; } = Array.Empty<GgufMetadataValue>();

	/// <summary>Returns a compact textual representation.</summary>
	public override string ToString() => $"{ElementType}[{Items.Count}]";
}
