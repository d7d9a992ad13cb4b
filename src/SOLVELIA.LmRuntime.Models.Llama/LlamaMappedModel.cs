/*
 * Holds a mapped GGUF file together with the configuration, tokenizer, bindings, bound weights and
 * weight source built at load time. It hands out reference sessions either over the mapped weight
 * source or over F32 copies that are materialized lazily. Materialization runs at most once under
 * the budget from the load options, and later calls reuse it. Disposing releases the mapping and
 * blocks further session creation. The file also defines the options, timings and result shapes
 * for a single greedy token step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SOLVELIA.LmRuntime.Gguf;
using SOLVELIA.LmRuntime.Kernels.Cpu;
using SOLVELIA.LmRuntime.Sampling;
using SOLVELIA.LmRuntime.Tokenization;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Models.Llama;

public sealed class LlamaMappedModel : IDisposable
{
    /// <summary>
    /// ExecutionAndPublication lets one caller run the materialization while concurrent callers
    /// wait; if the factory throws, Lazy caches that exception and rethrows it on every later Value
    /// access.
    /// </summary>
    private readonly Lazy<LlamaReferenceWeightMaterialization> _referenceWeights;
    private bool _disposed;

    /// <summary>
    /// Arguments are stored without null checks; the loader is expected to pass fully built parts.
    /// </summary>
    internal LlamaMappedModel(
        MappedGgufFile mapping,
        LlamaModelConfig config,
        GgufTokenizerMetadata tokenizerMetadata,
        MetadataDrivenGgufTokenizer tokenizer,
        TensorBindingManifest bindingManifest,
        LlamaBoundWeightSet weights,
        MappedLlamaModelWeightSource weightSource,
        LlamaMappedModelLoadOptions options,
        LlamaMappedModelManifest manifest)
    {
        Mapping = mapping;
        Configuration = config;
        TokenizerMetadata = tokenizerMetadata;
        Tokenizer = tokenizer;
        BindingManifest = bindingManifest;
        Weights = weights;
        WeightSource = weightSource;
        Options = options;
        Manifest = manifest;
        // The factory captures options, so the byte budget is the one in force when the model was
        // built.
        _referenceWeights = new Lazy<LlamaReferenceWeightMaterialization>(() => Weights.MaterializeFloat32ReferenceWeights(options.MaximumReferenceMaterializationBytes), LazyThreadSafetyMode.ExecutionAndPublication);
    }

    [Display(Name = "Mapping")]
    public MappedGgufFile Mapping { get; }

    [Display(Name = "Configuration")]
    public LlamaModelConfig Configuration { get; }

    [Display(Name = "Tokenizer Metadata")]
    public GgufTokenizerMetadata TokenizerMetadata { get; }

    [Display(Name = "Tokenizer")]
    public MetadataDrivenGgufTokenizer Tokenizer { get; }

    [Display(Name = "Binding Manifest")]
    public TensorBindingManifest BindingManifest { get; }

    [Display(Name = "Weights")]
    public LlamaBoundWeightSet Weights { get; }

    [Display(Name = "Weight Source")]
    public MappedLlamaModelWeightSource WeightSource { get; }

    [Display(Name = "Options")]
    public LlamaMappedModelLoadOptions Options { get; }

    [Display(Name = "Manifest")]
    public LlamaMappedModelManifest Manifest { get; }

    [Display(Name = "Is Disposed")]
    public bool IsDisposed => _disposed;

    public LlamaMappedReferenceSession CreateReferenceSession()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        // This session reads weights through the mapped weight source, so it does not trigger
        // materialization.
        var session = new LlamaReferenceSession(Configuration, WeightSource, Tokenizer);
        return new LlamaMappedReferenceSession(this, session);
    }

    public LlamaMappedReferenceSession CreateMaterializedReferenceSession()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        // The first call runs materialization and can throw NotSupportedException for a non-F32
        // tensor or an exceeded budget.
        var session = new LlamaReferenceSession(Configuration, _referenceWeights.Value.Weights, Tokenizer);
        return new LlamaMappedReferenceSession(this, session);
    }

    public LlamaReferenceWeightMaterialization GetReferenceMaterialization()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        return _referenceWeights.Value;
    }

    /// <summary>
    /// Repeated calls are no-ops; only the mapping is released, and sessions created earlier are
    /// not tracked here.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        Mapping.Dispose();
    }
}

/// <summary>
/// By default the session is reset and special tokens are added, while special-token parsing and
/// tokenizer tracing are off.
/// </summary>
public sealed class LlamaOneTokenOptions
{
    [Display(Name = "Reset Session")]
    public bool ResetSession { get; init; } = true;

    [Display(Name = "Parse Special Tokens")]
    public bool ParseSpecialTokens { get; init; }

    [Display(Name = "Add Special Tokens")]
    public bool AddSpecialTokens { get; init; } = true;

    [Display(Name = "Emit Tokenizer Trace")]
    public bool EmitTokenizerTrace { get; init; }
}

/// <summary>
/// TotalDuration is recomputed from the three stage durations on each read and is not stored.
/// </summary>
public sealed class LlamaOneTokenTimings
{
    [Display(Name = "Tokenization Duration")]
    public TimeSpan TokenizationDuration { get; init; }

    [Display(Name = "Prefill Duration")]
    public TimeSpan PrefillDuration { get; init; }

    [Display(Name = "Selection Duration")]
    public TimeSpan SelectionDuration { get; init; }

    [Display(Name = "Total Duration")]
    public TimeSpan TotalDuration => TokenizationDuration + PrefillDuration + SelectionDuration;
}

/// <summary>
/// Strings default to empty and lists to empty arrays, so only ModelSha256 and ModelName can be
/// null when left unset.
/// </summary>
public sealed class LlamaMappedGreedyTokenResult
{
    [Display(Name = "Model Path")]
    public string ModelPath { get; init; } = string.Empty;

    [Display(Name = "Model Sha256")]
    public string? ModelSha256 { get; init; }

    [Display(Name = "Architecture")]
    public string Architecture { get; init; } = string.Empty;

    [Display(Name = "Model Name")]
    public string? ModelName { get; init; }

    [Display(Name = "Prompt")]
    public string Prompt { get; init; } = string.Empty;

    [Display(Name = "Prompt Tokens")]
    public IReadOnlyList<int> PromptTokenIds { get; init; } = Array.Empty<int>();

    [Display(Name = "Tokenizer Trace")]
    public IReadOnlyList<string> TokenizerTrace { get; init; } = Array.Empty<string>();

    [Display(Name = "Token")]
    public int TokenId { get; init; }

    [Display(Name = "Token Text")]
    public string TokenText { get; init; } = string.Empty;

    [Display(Name = "Selected Logit")]
    public float SelectedLogit { get; init; }

    [Display(Name = "Logits")]
    public IReadOnlyList<float> Logits { get; init; } = Array.Empty<float>();

    [Display(Name = "Storage Summary")]
    public string StorageSummary { get; init; } = string.Empty;

    [Display(Name = "Managed Model Weight Copied Byte Count")]
    public long ManagedModelWeightCopiedByteCount { get; init; }

    [Display(Name = "Managed Allocated Byte Count")]
    public long ManagedAllocatedByteCount { get; init; }

    [Display(Name = "Position")]
    public int Position { get; init; }

    [Display(Name = "Key Value Cache Token Count")]
    public int KeyValueCacheTokenCount { get; init; }

    [Display(Name = "Finish Reason")]
    public LlamaOneTokenFinishReason FinishReason { get; init; }

    [Display(Name = "Runtime Mode")]
    public LlamaRuntimeMode RuntimeMode { get; init; }

    [Display(Name = "Timings")]
    public LlamaOneTokenTimings Timings { get; init; } = new();

    [Display(Name = "Evidence")]
    public IReadOnlyList<string> Evidence { get; init; } = Array.Empty<string>();
}
