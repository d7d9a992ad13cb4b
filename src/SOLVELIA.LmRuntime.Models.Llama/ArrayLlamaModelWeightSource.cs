using System.ComponentModel.DataAnnotations;
namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// Exposes owned reference storage through the model-agnostic source interface.
/// </summary>
public sealed class ArrayLlamaModelWeightSource : ILlamaModelWeightSource
{
    /// <summary>
    /// Creates an adapter from audited owned reference storage.
    /// </summary>
    public static ArrayLlamaModelWeightSource Create(
        LlamaModelConfig config,
        LlamaReferenceModelWeights weights) =>
        new(config, weights);

    /// <summary>Initializes an owned reference-storage adapter.</summary>
    public ArrayLlamaModelWeightSource(LlamaModelConfig config, LlamaReferenceModelWeights weights)
    {
        ArgumentNullException.ThrowIfNull(config);
        ArgumentNullException.ThrowIfNull(weights);
        // Validation runs before any source is built, so the array-backed sources below can assume
        // lengths that already match the configuration.
        weights.Validate(config);

        TokenEmbeddings = new ArrayMatrixSource(
            "token_embd.weight",
            weights.TokenEmbeddings,
            config.VocabularySize,
            config.EmbeddingLength);
        OutputNorm = new ArrayVectorSource(
            "output_norm.weight",
            weights.OutputNorm);
        // An empty output projection array means the output is tied to the token embeddings, so
        // both properties then hold the same source instance.
        UsesTiedOutputProjection = weights.OutputProjection.Length == 0;
        OutputProjection = UsesTiedOutputProjection
            ? TokenEmbeddings
            : new ArrayMatrixSource(
                "output.weight",
                weights.OutputProjection,
                config.VocabularySize,
                config.EmbeddingLength);
        // The layer index is passed through so each layer's sources can carry per-block tensor
        // names in diagnostics and errors.
        Layers = weights.Layers
            .Select((layer, index) => new ArrayLlamaLayerWeightSource(index, layer, config))
            .ToArray();
        // Diagnostics are captured once here, so later reads of the summary and copied byte count
        // never re-walk the sources.
        StorageDiagnostics = EnumerateDiagnostics().ToArray();
    }

    /// <summary>Returns the shared token-embedding source.</summary>
    [Display(Name = "Token Embeddings")] public IReadOnlyMatrixSource TokenEmbeddings { get; }
    /// <summary>Returns the ordered transformer layer sources.</summary>
    [Display(Name = "Layers")] public IReadOnlyList<ILlamaLayerWeightSource> Layers { get; }
    /// <summary>Returns the final normalization vector.</summary>
    [Display(Name = "Output Norm")] public IReadOnlyVectorSource OutputNorm { get; }
    /// <summary>Returns the final output projection source.</summary>
    [Display(Name = "Output Projection")] public IReadOnlyMatrixSource OutputProjection { get; }
    /// <summary>Indicates whether output reuses token embeddings.</summary>
    [Display(Name = "Uses Tied Output Projection")] public bool UsesTiedOutputProjection { get; }
    /// <summary>Storage diagnostics for every exposed source.</summary>
    [Display(Name = "Storage Diagnostics")]
    public IReadOnlyList<WeightSourceStorageDiagnostics> StorageDiagnostics { get; }
    /// <summary>Returns managed copied bytes owned by all sources.</summary>
    [Display(Name = "Managed Copied Byte Count")]
    public long ManagedCopiedByteCount => StorageDiagnostics.Sum(diagnostic => diagnostic.ManagedCopiedByteCount);
    /// <summary>Returns dominant source storage types.</summary>
    [Display(Name = "Storage Summary")]
    public string StorageSummary => WeightSourceSummary.Create(StorageDiagnostics);

    /// <summary>
    /// Returns diagnostics in a bounded pipeline-stage order.
    /// </summary>
    private System.Collections.Generic.IEnumerable<WeightSourceStorageDiagnostics> EnumerateDiagnostics()
    {
        yield return TokenEmbeddings.StorageDiagnostics;
        yield return OutputNorm.StorageDiagnostics;
        // A tied projection shares the token-embedding source, so listing it again would count its
        // storage twice in the summary and copied byte totals.
        if (!UsesTiedOutputProjection)
        {
            yield return OutputProjection.StorageDiagnostics;
        }

        // Each layer yields exactly nine entries in a fixed order, so a layer's diagnostics always
        // start at index 2 or 3 plus nine times its position.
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
