using SOLVELIA.LmRuntime.Kernels.Cpu;
using SOLVELIA.LmRuntime.Sampling;
using SOLVELIA.LmRuntime.Tensors;
using SOLVELIA.LmRuntime.Tokenization;

/// <summary>
/// Declares the public Llama model runtime surface.
/// </summary>
/// <remarks>
/// This contract is part of the Llama surface.
/// </remarks>
namespace SOLVELIA.LmRuntime.Models.Llama;

public interface ILlamaSession
{
    /// <summary>
    /// Feeds one token into the session and returns an integer token result asynchronously.
    /// </summary>
    ValueTask<int> DecodeAsync(int tokenId, CancellationToken cancellationToken = default);
}

/// <summary>
/// Reasons a generation loop ends, including reaching the context capacity and cancellation.
/// </summary>
public enum LlamaGenerationStopReason
{
    MaximumTokens,
    EndOfSequence,
    StopToken,
    ContextCapacity,
    Cancelled,
}

public enum LlamaOneTokenFinishReason
{
    OneTokenCompleted,
}
