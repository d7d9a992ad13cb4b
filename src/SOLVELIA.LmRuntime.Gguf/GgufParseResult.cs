using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Gguf;

/// <summary>Contains diagnostics accumulated while reading a GGUF container.</summary>
public sealed class GgufParseResult
{
	/// <summary>Gets the completely parsed model when no fail-fast condition occurs.</summary>
	[Display(Name = "Model")]
	public GgufModel? Model { get; init; }

	/// <summary>Gets a value indicating whether parsing completed without diagnostics.</summary>
	[Display(Name = "Succeeded")]
	public bool Succeeded => Model is not null && Diagnostics.Count == 0;

	/// <summary>Gets parser diagnostics.</summary>
	[Display(Name = "Diagnostics")]
	public IReadOnlyList<GgufDiagnostic> Diagnostics { get; init; } = Array.Empty<GgufDiagnostic>();
}
