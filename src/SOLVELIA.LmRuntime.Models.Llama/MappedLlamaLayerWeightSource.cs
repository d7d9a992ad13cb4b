/*
 * Wraps the nine tensors of one bound transformer layer in read-only sources, choosing each
 * concrete source from the tensor's stored type through the mapped vector and matrix factories.
 * The constructor does no shape checking of its own. Per-tensor checks happen inside the created
 * sources, and cross-tensor consistency is left to LlamaWeightSourceValidator.
 */
using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Gguf;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>Adapts one bound transformer layer to source-neutral tensor views.</summary>
public sealed class MappedLlamaLayerWeightSource : ILlamaLayerWeightSource
{
    /// <summary>Creates source views without copying mapped storage.</summary>
    public MappedLlamaLayerWeightSource(LlamaBoundLayerWeightSet weights)
    {
        // A null weight set fails here; a null individual binding would instead fail when its View
        // is read.
        ArgumentNullException.ThrowIfNull(weights);
        // The two norms go through the vector factory and the seven projections through the matrix
        // factory, so a tensor whose stored type has no adapter is rejected during construction.
        AttentionNorm = MappedVectorSourceFactory.Create(weights.AttentionNorm.View);
        AttentionQuery = MappedMatrixSourceFactory.Create(weights.AttentionQuery.View);
        AttentionKey = MappedMatrixSourceFactory.Create(weights.AttentionKey.View);
        AttentionValue = MappedMatrixSourceFactory.Create(weights.AttentionValue.View);
        AttentionOutput = MappedMatrixSourceFactory.Create(weights.AttentionOutput.View);
        FeedForwardNorm = MappedVectorSourceFactory.Create(weights.FeedForwardNorm.View);
        FeedForwardGate = MappedMatrixSourceFactory.Create(weights.FeedForwardGate.View);
        FeedForwardUp = MappedMatrixSourceFactory.Create(weights.FeedForwardUp.View);
        FeedForwardDown = MappedMatrixSourceFactory.Create(weights.FeedForwardDown.View);
    }

    /// <summary>
    /// Each property is assigned once in the constructor, so every read returns the same source
    /// instance.
    /// </summary>
    [Display(Name = "Attention Norm")] public IReadOnlyVectorSource AttentionNorm { get; }
    [Display(Name = "Attention Query")] public IReadOnlyMatrixSource AttentionQuery { get; }
    [Display(Name = "Attention Key")] public IReadOnlyMatrixSource AttentionKey { get; }
    [Display(Name = "Attention Value")] public IReadOnlyMatrixSource AttentionValue { get; }
    [Display(Name = "Attention Output")] public IReadOnlyMatrixSource AttentionOutput { get; }
    [Display(Name = "Feed Forward Norm")] public IReadOnlyVectorSource FeedForwardNorm { get; }
    [Display(Name = "Feed Forward Gate")] public IReadOnlyMatrixSource FeedForwardGate { get; }
    [Display(Name = "Feed Forward Up")] public IReadOnlyMatrixSource FeedForwardUp { get; }
    [Display(Name = "Feed Forward Down")] public IReadOnlyMatrixSource FeedForwardDown { get; }
}
