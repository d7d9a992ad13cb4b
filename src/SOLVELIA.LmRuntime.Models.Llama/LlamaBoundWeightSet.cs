/*
 * Builds a lookup of mapped tensor views keyed by semantic role and optional block index from a
 * binding manifest, and rejects duplicate keys. It then resolves the three global tensors and
 * every per-block layer tensor through that lookup, so a missing role fails in the constructor
 * rather than later. It can also copy every F32 weight into managed arrays under a cumulative byte
 * budget for a reference path, recording one entry per copied tensor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using SOLVELIA.LmRuntime.Gguf;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Models.Llama;

public sealed class LlamaBoundWeightSet
{
    /// <summary>
    /// Key is the role plus the block index; a null block index marks a global tensor such as the
    /// token embedding, output norm or output.
    /// </summary>
    private readonly IReadOnlyDictionary<(LlamaTensorRole Role, int? BlockIndex), LlamaBoundTensor> _bindings;

    public LlamaBoundWeightSet(MappedGgufFile mapping, TensorBindingManifest manifest, LlamaModelConfig config)
    {
        Mapping = mapping ?? throw new ArgumentNullException(nameof(mapping));
        Manifest = manifest ?? throw new ArgumentNullException(nameof(manifest));
        Configuration = config ?? throw new ArgumentNullException(nameof(config));

        // The manifest's own completeness check runs before any tensor view is created over the
        // mapping.
        manifest.ThrowIfIncomplete();

        var byKey = new Dictionary<(LlamaTensorRole Role, int? BlockIndex), LlamaBoundTensor>();
        foreach (var binding in manifest.Bindings)
        {
            var key = (binding.Requirement.Role, binding.Requirement.BlockIndex);
            // A role bound twice for the same block throws instead of overwriting the first
            // binding; the message prints "global" when the block index is null.
            if (byKey.ContainsKey(key))
            {
                throw new InvalidDataException(
                    $"Binding manifest contains duplicate semantic role {key.Role} for block {key.BlockIndex?.ToString() ?? "global"}.");
            }

            // Each binding gets a view over the mapped file; alias bindings are tagged Alias and
            // all others Mapped, so later code can tell shared storage apart.
            var view = mapping.CreateTensorView(binding.Descriptor, binding.LogicalDimensions);
            byKey.Add(key, new LlamaBoundTensor
            {
                Role = binding.Requirement.Role,
                BlockIndex = binding.Requirement.BlockIndex,
                Binding = binding,
                View = view,
                StorageMode = binding.IsAlias ? LlamaWeightStorageMode.Alias : LlamaWeightStorageMode.Mapped
            });
        }

        _bindings = byKey;
        // Bindings keeps every bound tensor, including any whose role is not one of the named
        // properties below.
        Bindings = byKey.Values.ToArray();

        // Required throws KeyNotFoundException, so a manifest without any of these three global
        // roles aborts construction.
        TokenEmbeddings = Required(LlamaTensorRole.TokenEmbedding, null);
        OutputNorm = Required(LlamaTensorRole.OutputNorm, null);
        Output = Required(LlamaTensorRole.Output, null);
        // ToArray resolves all layers eagerly; with BlockCount 2, blocks 0 and 1 each look up nine
        // roles, 18 lookups in all, and any gap throws here.
        Layers = Enumerable.Range(0, config.BlockCount).Select(block => new LlamaBoundLayerWeightSet
        {
            BlockIndex = block,
            AttentionNorm = Required(LlamaTensorRole.AttentionNorm, block),
            AttentionQuery = Required(LlamaTensorRole.AttentionQuery, block),
            AttentionKey = Required(LlamaTensorRole.AttentionKey, block),
            AttentionValue = Required(LlamaTensorRole.AttentionValue, block),
            AttentionOutput = Required(LlamaTensorRole.AttentionOutput, block),
            FeedForwardNorm = Required(LlamaTensorRole.FeedForwardNorm, block),
            FeedForwardGate = Required(LlamaTensorRole.FeedForwardGate, block),
            FeedForwardUp = Required(LlamaTensorRole.FeedForwardUp, block),
            FeedForwardDown = Required(LlamaTensorRole.FeedForwardDown, block)
        }).ToArray();
    }

    [Display(Name = "Mapping")]
    public MappedGgufFile Mapping { get; }

    [Display(Name = "Configuration")]
    public LlamaModelConfig Configuration { get; }

    [Display(Name = "Manifest")]
    public TensorBindingManifest Manifest { get; }

    [Display(Name = "Bindings")]
    public IReadOnlyList<LlamaBoundTensor> Bindings { get; }

    [Display(Name = "Token Embeddings")]
    public LlamaBoundTensor TokenEmbeddings { get; }

    [Display(Name = "Output Norm")]
    public LlamaBoundTensor OutputNorm { get; }

    [Display(Name = "Output")]
    public LlamaBoundTensor Output { get; }

    [Display(Name = "Layers")]
    public IReadOnlyList<LlamaBoundLayerWeightSet> Layers { get; }

    /// <summary>
    /// Public lookup with the same rule as the constructor: an absent role and block pair throws
    /// KeyNotFoundException rather than returning null.
    /// </summary>
    public LlamaBoundTensor Get(LlamaTensorRole role, int? blockIndex = null)
        => Required(role, blockIndex);

    /// <summary>
    /// Copies in a fixed order: token embeddings, output norm, output (unless aliased), then the
    /// nine tensors of each layer in block order. The result is checked against the configuration
    /// before it is returned.
    /// </summary>
    public LlamaReferenceWeightMaterialization MaterializeFloat32ReferenceWeights(int maximumCopiedBytes)
    {
        // A zero or negative budget is rejected before anything is copied.
        if (maximumCopiedBytes <= 0) throw new ArgumentOutOfRangeException(nameof(maximumCopiedBytes));
        var records = new List<LlamaReferenceMaterializationRecord>();
        var copiedBytes = 0;
        // The local function shares copiedBytes and records with the enclosing method, so the
        // budget is a running total across every call. It throws on a non-F32 tensor.
        float[] Copy(LlamaBoundTensor tensor)
        {
            if (tensor.View.Descriptor.GgmlType != GgmlTensorType.F32)
                throw new NotSupportedException($"Reference materialization currently requires F32 tensor '{tensor.Binding.Requirement.Name}', but found {tensor.View.Descriptor.GgmlType}.");
            // A tensor longer than int.MaxValue bytes throws OverflowException from the checked
            // cast.
            var byteCount = checked((int)tensor.View.Descriptor.ByteLength);
            // The total is raised before reading, so the budget check comes before the copy; with
            // a 16 MiB budget, tensors of 10 MiB then 8 MiB reach 18 MiB and the second one
            // throws.
            copiedBytes = checked(copiedBytes + byteCount);
            if (copiedBytes > maximumCopiedBytes)
                throw new NotSupportedException($"Reference materialization copy budget {maximumCopiedBytes} bytes was exceeded by tensor '{tensor.Binding.Requirement.Name}'.");
            var values = new Float32TensorReader(tensor.View).ToArray();
            records.Add(new LlamaReferenceMaterializationRecord
            {
                TensorName = tensor.Binding.Requirement.Name,
                Role = tensor.Role,
                BlockIndex = tensor.BlockIndex,
                CopiedByteCount = byteCount,
                StorageMode = LlamaWeightStorageMode.CopiedForReference
            });
            return values;
        }
        var tokenEmbeddings = Copy(TokenEmbeddings);
        var outputNorm = Copy(OutputNorm);
        // An aliased output projection becomes an empty array: it is not read, not charged to the
        // budget and gets no record.
        var outputProjection = Output.Binding.IsAlias ? Array.Empty<float>() : Copy(Output);
        var layers = new List<LlamaReferenceLayerWeights>(Layers.Count);
        foreach (var layer in Layers)
        {
            layers.Add(new LlamaReferenceLayerWeights
            {
                AttentionNorm = Copy(layer.AttentionNorm),
                AttentionQuery = Copy(layer.AttentionQuery),
                AttentionKey = Copy(layer.AttentionKey),
                AttentionValue = Copy(layer.AttentionValue),
                AttentionOutput = Copy(layer.AttentionOutput),
                FeedForwardNorm = Copy(layer.FeedForwardNorm),
                FeedForwardGate = Copy(layer.FeedForwardGate),
                FeedForwardUp = Copy(layer.FeedForwardUp),
                FeedForwardDown = Copy(layer.FeedForwardDown)
            });
        }
        var weights = new LlamaReferenceModelWeights { TokenEmbeddings = tokenEmbeddings, OutputNorm = outputNorm, OutputProjection = outputProjection, Layers = layers };
        weights.Validate(Configuration);
        return new LlamaReferenceWeightMaterialization { Weights = weights, Records = records };
    }

    /// <summary>
    /// Shared lookup for the constructor and Get; the message names the role and the block, or
    /// "global".
    /// </summary>
    private LlamaBoundTensor Required(LlamaTensorRole role, int? blockIndex)
    {
        if (!_bindings.TryGetValue((role, blockIndex), out var tensor))
        {
            throw new KeyNotFoundException(
                $"Binding manifest does not contain semantic role {role} for block {blockIndex?.ToString() ?? "global"}.");
        }

        return tensor;
    }

}
