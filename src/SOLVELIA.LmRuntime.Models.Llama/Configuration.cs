using SOLVELIA.LmRuntime.Tokenization;

/// <summary>
/// Declares the public Llama model runtime surface.
/// </summary>
/// <remarks>
/// This contract is part of the Llama surface.
/// </remarks>
namespace SOLVELIA.LmRuntime.Models.Llama;

public enum LlamaRuntimeMode
{
    DeterministicParity,
    Defensive,
}

/// <summary>
/// Mapped reads from the file, Alias reuses another tensor, and CopiedForReference holds a managed
/// copy.
/// </summary>
public enum LlamaWeightStorageMode
{
    Mapped,
    Alias,
    CopiedForReference,
}
