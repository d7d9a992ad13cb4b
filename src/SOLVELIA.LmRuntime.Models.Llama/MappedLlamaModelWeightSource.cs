/*
 * Builds a model-wide weight source from a bound weight set by wrapping the global tensors and
 * each layer in mapped sources, and records storage diagnostics once at construction. When the
 * output binding is an alias, the output projection reuses the token-embedding source object. That
 * projection is also left out of the diagnostics, so shared storage is not counted twice.
 * ManagedCopiedByteCount and StorageSummary are recomputed from the cached diagnostics on every
 * read.
 */
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>Adapts audited direct-reference tensors without copying mapped storage types.</summary>
public sealed class MappedLlamaModelWeightSource : ILlamaModelWeightSource
{
    /// <summary>Creates an adapter from mapped tensor views.</summary>
    public static MappedLlamaModelWeightSource Create(LlamaBoundWeightSet weights) => new(weights);

    /// <summary>Creates a source adapter after model validation.</summary>
    public MappedLlamaModelWeightSource(LlamaBoundWeightSet weights)
    {
        ArgumentNullException.ThrowIfNull(weights);
        TokenEmbeddings = MappedMatrixSourceFactory.Create(weights.TokenEmbeddings.View);
        OutputNorm = MappedVectorSourceFactory.Create(weights.OutputNorm.View);
        // IsAlias marks an output tensor bound to the token embeddings; in that case no separate
        // output view is wrapped.
        UsesTiedOutputProjection = weights.Output.Binding.IsAlias;
        OutputProjection = UsesTiedOutputProjection
            ? TokenEmbeddings
            : MappedMatrixSourceFactory.Create(weights.Output.View);
        // Layers keep the order of weights.Layers, which is the block order
        // LlamaWeightSourceValidator checks by index.
        Layers = weights.Layers.Select(layer => new MappedLlamaLayerWeightSource(layer)).ToArray();
        // This must run last, because EnumerateDiagnostics reads every property assigned above.
        // ToArray fixes the list so later reads do not enumerate again.
        StorageDiagnostics = EnumerateDiagnostics().ToArray();
    }

    [Display(Name = "Token Embeddings")] public IReadOnlyMatrixSource TokenEmbeddings { get; }
    [Display(Name = "Layers")] public IReadOnlyList<ILlamaLayerWeightSource> Layers { get; }
    [Display(Name = "Output Norm")] public IReadOnlyVectorSource OutputNorm { get; }
    [Display(Name = "Output Projection")] public IReadOnlyMatrixSource OutputProjection { get; }
    [Display(Name = "Uses Tied Output Projection")] public bool UsesTiedOutputProjection { get; }
    [Display(Name = "Storage Diagnostics")] public IReadOnlyList<WeightSourceStorageDiagnostics> StorageDiagnostics { get; }
    [Display(Name = "Managed Copied Byte Count")] public long ManagedCopiedByteCount => StorageDiagnostics.Sum(diagnostic => diagnostic.ManagedCopiedByteCount);
    [Display(Name = "Storage Summary")] public string StorageSummary => WeightSourceSummary.Create(StorageDiagnostics);

    private System.Collections.Generic.IEnumerable<WeightSourceStorageDiagnostics> EnumerateDiagnostics()
    {
        // The order is embeddings, output norm, the optional output projection, then nine entries
        // per layer. A tied model with 32 layers therefore yields 2 + 9 × 32 = 290 entries.
        yield return TokenEmbeddings.StorageDiagnostics;
        yield return OutputNorm.StorageDiagnostics;
        if (!UsesTiedOutputProjection) yield return OutputProjection.StorageDiagnostics;
        foreach (ILlamaLayerWeightSource layer in Layers)
        {
            yield return layer.AttentionNorm.StorageDiagnostics;
            yield return layer.AttentionQuery.StorageDiagnostics;
            yield return layer.AttentionKey.StorageDiagnostics;
            yield return layer.AttentionValue.StorageDiagnostics;
            yield return layer.AttentionOutput.StorageDiagnostics;
            yield return layer.FeedForwardNorm.StorageDiagnostics;
            yield return layer.FeedForwardGate.StorageDiagnostics;
            yield return layer.FeedForwardUp.StorageDiagnostics;
            yield return layer.FeedForwardDown.StorageDiagnostics;
        }
    }
}
