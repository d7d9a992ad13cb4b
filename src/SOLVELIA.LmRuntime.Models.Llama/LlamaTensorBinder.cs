/*
 * Binds the tensors a LLaMA configuration needs to descriptors in a parsed GGUF model.
 * LlamaRequiredTensorRegistry turns the config into named requirements with expected ranks and
 * shapes. The binder looks each one up in a name catalog of the model and checks rank, shape,
 * element type, byte length and file bounds. Failures are collected as diagnostics rather than
 * thrown, and a tensor is bound only if it raised none. The manifest is complete only when no
 * diagnostic exists, and ThrowIfIncomplete turns an incomplete manifest into a
 * TensorBindingException. A missing output projection may be bound as an alias of the token
 * embedding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using SOLVELIA.LmRuntime.Gguf;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// Every option defaults to on. The rank, type and element-count checks run whatever these flags
/// say.
/// </summary>
public sealed class TensorBindingOptions
{
    [Display(Name = "Allow Tied Output Projection")]
    public bool AllowTiedOutputProjection { get; init; } = true;

    [Display(Name = "Validate Semantic Shapes")]
    public bool ValidateSemanticShapes { get; init; } = true;

    [Display(Name = "Validate Byte Lengths")]
    public bool ValidateByteLengths { get; init; } = true;

    [Display(Name = "Validate File Bounds")]
    public bool ValidateFileBounds { get; init; } = true;
}

/// <summary>
/// Storage dimensions are in GGUF order, with the input width first, and logical dimensions are the
/// reverse. Both lists are empty when any width derived from the config is not positive, and that
/// disables the shape check for this tensor.
/// </summary>
public sealed class LlamaTensorRequirement
{
    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name = "Role")]
    public LlamaTensorRole Role { get; init; }

    [Display(Name = "Expected Rank")]
    public int ExpectedRank { get; init; }

    [Display(Name = "Expected Storage Dimensions")]
    public IReadOnlyList<ulong> ExpectedStorageDimensions { get; init; } = Array.Empty<ulong>();

    [Display(Name = "Expected Logical Dimensions")]
    public IReadOnlyList<ulong> ExpectedLogicalDimensions { get; init; } = Array.Empty<ulong>();

    [Display(Name = "Block Index")]
    public int? BlockIndex { get; init; }

    [Display(Name = "Is Optional")]
    public bool IsOptional { get; init; }
}

/// <summary>
/// Created only for a tensor whose checks added no diagnostic. ByteLength is the length computed
/// from the type and element count whenever that could be computed.
/// </summary>
public sealed class TensorBindingEntry
{
    [Display(Name = "Requirement")]
    public LlamaTensorRequirement Requirement { get; init; } = new();

    [Display(Name = "Descriptor")]
    public GgufTensorDescriptor Descriptor { get; init; } = new();

    [Display(Name = "Source Tensor Name")]
    public string SourceTensorName { get; init; } = string.Empty;

    [Display(Name = "Logical Dimensions")]
    public IReadOnlyList<ulong> LogicalDimensions { get; init; } = Array.Empty<ulong>();

    [Display(Name = "Byte Length")]
    public ulong ByteLength { get; init; }

    [Display(Name = "Absolute Offset")]
    public ulong AbsoluteOffset { get; init; }

    [Display(Name = "Data Type")]
    public TensorDataType DataType { get; init; }

    [Display(Name = "Storage Kind")]
    public TensorBindingStorageKind StorageKind { get; init; }

    [Display(Name = "Ownership")]
    public TensorBindingOwnership Ownership { get; init; }

    [Display(Name = "Is Alias")]
    public bool IsAlias { get; init; }
}

public sealed class TensorBindingDiagnostic
{
    [Display(Name = "Code")]
    public string Code { get; init; } = string.Empty;

    [Display(Name = "Tensor Name")]
    public string TensorName { get; init; } = string.Empty;

    [Display(Name = "Block Index")]
    public int? BlockIndex { get; init; }

    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;
}

public sealed class TensorBindingManifest
{
    [Display(Name = "Bindings")]
    public IReadOnlyList<TensorBindingEntry> Bindings { get; init; } =
        Array.Empty<TensorBindingEntry>();

    [Display(Name = "Diagnostics")]
    public IReadOnlyList<TensorBindingDiagnostic> Diagnostics { get; init; } =
        Array.Empty<TensorBindingDiagnostic>();

    /// <summary>
    /// Any diagnostic makes the manifest incomplete, including a duplicate name in the catalog,
    /// even if every requirement was bound.
    /// </summary>
    [Display(Name = "Is Complete")]
    public bool IsComplete => Diagnostics.Count == 0;

    /// <summary>
    /// Global tensors carry a null block index, so they are looked up with null. The first entry
    /// with a matching role and block wins.
    /// </summary>
    public bool TryGetBinding(
        LlamaTensorRole role,
        int? blockIndex,
        [NotNullWhen(true)] out TensorBindingEntry? entry)
    {
        entry = Bindings.FirstOrDefault(candidate =>
            candidate.Requirement.Role == role &&
            candidate.Requirement.BlockIndex == blockIndex);
        return entry is not null;
    }

    public void ThrowIfIncomplete()
    {
        if (!IsComplete)
        {
            throw new TensorBindingException(this);
        }
    }
}

public sealed class TensorBindingException : IOException
{
    public TensorBindingException(TensorBindingManifest manifest)
        : base(BuildMessage(manifest))
    {
        Manifest = manifest ?? throw new ArgumentNullException(nameof(manifest));
    }

    [Display(Name = "Manifest")]
    public TensorBindingManifest Manifest { get; }

    /// <summary>
    /// Lists each diagnostic as code and tensor name, for example "LLaMA tensor binding failed with
    /// 2 diagnostic(s): missing_tensor:output_norm.weight; invalid_shape:blk.0.attn_q.weight".
    /// </summary>
    private static string BuildMessage(TensorBindingManifest manifest)
    {
        ArgumentNullException.ThrowIfNull(manifest);
        return $"LLaMA tensor binding failed with {manifest.Diagnostics.Count} diagnostic(s): " +
            string.Join("; ", manifest.Diagnostics.Select(diagnostic =>
                diagnostic.Code + ":" + diagnostic.TensorName));
    }
}

public static class LlamaRequiredTensorRegistry
{
    /// <summary>
    /// Three global tensors come first, followed by nine per block in a fixed order, so a config
    /// with 2 blocks yields 3 + 18 = 21 requirements. Negative config sizes are clamped to zero,
    /// and a zero width leaves the expected shapes of the affected tensors empty.
    /// </summary>
    public static IReadOnlyList<LlamaTensorRequirement> Build(LlamaModelConfig config)
    {
        ArgumentNullException.ThrowIfNull(config);

        var embedding = Math.Max(0, config.EmbeddingLength);
        var vocabulary = Math.Max(0, config.VocabularySize);
        var feedForward = Math.Max(0, config.FeedForwardLength);
        // The embedding must split evenly across heads. For example, 4096 over 32 heads gives a
        // head size of 128, while 4096 over 30 heads gives 0 and leaves the key and value shapes
        // unchecked.
        var headSize = config.AttentionHeadCount > 0 && embedding > 0 && embedding % config.AttentionHeadCount == 0
            ? embedding / config.AttentionHeadCount
            : 0;
        // With a head size of 128 and 8 key/value heads, the key and value width is 1024. The
        // checked multiply throws OverflowException instead of wrapping.
        var keyValueWidth = headSize > 0 && config.AttentionKeyValueHeadCount > 0
            ? checked(headSize * config.AttentionKeyValueHeadCount)
            : 0;

        // The output projection is optional so that the binder can fall back to the token
        // embedding, which has the same expected shape.
        var requirements = new List<LlamaTensorRequirement>
        {
            Matrix("token_embd.weight", LlamaTensorRole.TokenEmbedding, embedding, vocabulary),
            Vector("output_norm.weight", LlamaTensorRole.OutputNorm, embedding),
            Matrix("output.weight", LlamaTensorRole.Output, embedding, vocabulary, isOptional: true)
        };

        // A zero or negative block count adds no per-block requirements.
        for (var block = 0; block < config.BlockCount; block++)
        {
            requirements.Add(Vector($"blk.{block}.attn_norm.weight", LlamaTensorRole.AttentionNorm, embedding, block));
            requirements.Add(Matrix($"blk.{block}.attn_q.weight", LlamaTensorRole.AttentionQuery, embedding, embedding, block));
            requirements.Add(Matrix($"blk.{block}.attn_k.weight", LlamaTensorRole.AttentionKey, embedding, keyValueWidth, block));
            requirements.Add(Matrix($"blk.{block}.attn_v.weight", LlamaTensorRole.AttentionValue, embedding, keyValueWidth, block));
            requirements.Add(Matrix($"blk.{block}.attn_output.weight", LlamaTensorRole.AttentionOutput, embedding, embedding, block));
            requirements.Add(Vector($"blk.{block}.ffn_norm.weight", LlamaTensorRole.FeedForwardNorm, embedding, block));
            requirements.Add(Matrix($"blk.{block}.ffn_gate.weight", LlamaTensorRole.FeedForwardGate, embedding, feedForward, block));
            requirements.Add(Matrix($"blk.{block}.ffn_up.weight", LlamaTensorRole.FeedForwardUp, embedding, feedForward, block));
            requirements.Add(Matrix($"blk.{block}.ffn_down.weight", LlamaTensorRole.FeedForwardDown, feedForward, embedding, block));
        }

        return requirements;
    }

    private static LlamaTensorRequirement Vector(
        string name,
        LlamaTensorRole role,
        int width,
        int? block = null) => new()
    {
        Name = name,
        Role = role,
        ExpectedRank = 1,
        ExpectedStorageDimensions = PositiveDimensions(width),
        ExpectedLogicalDimensions = PositiveDimensions(width),
        BlockIndex = block
    };

    /// <summary>
    /// Storage order lists the input width, then the output width, and logical order is the
    /// reverse. For example, ffn_down with feed-forward 11008 and embedding 4096 is stored as
    /// [11008,4096] and is logically [4096,11008].
    /// </summary>
    private static LlamaTensorRequirement Matrix(
        string name,
        LlamaTensorRole role,
        int inputWidth,
        int outputWidth,
        int? block = null,
        bool isOptional = false) => new()
    {
        Name = name,
        Role = role,
        ExpectedRank = 2,
        ExpectedStorageDimensions = PositiveDimensions(inputWidth, outputWidth),
        ExpectedLogicalDimensions = PositiveDimensions(outputWidth, inputWidth),
        BlockIndex = block,
        IsOptional = isOptional
    };

    /// <summary>
    /// Either all dimensions are positive or nothing is returned. A single non-positive width gives
    /// an empty list, so BindDescriptor skips the shape check and uses the reversed file dimensions
    /// as the logical shape.
    /// </summary>
    private static IReadOnlyList<ulong> PositiveDimensions(params int[] dimensions) =>
        dimensions.All(dimension => dimension > 0)
            ? dimensions.Select(dimension => checked((ulong)dimension)).ToArray()
            : Array.Empty<ulong>();
}

public sealed class LlamaTensorBinder
{
    public TensorBindingManifest Bind(
        GgufModel model,
        LlamaModelConfig config) =>
        Bind(model, config, new TensorBindingOptions());

    public TensorBindingManifest Bind(
        GgufModel model,
        LlamaModelConfig config,
        TensorBindingOptions options)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(config);
        ArgumentNullException.ThrowIfNull(options);

        var bindings = new List<TensorBindingEntry>();
        var diagnostics = new List<TensorBindingDiagnostic>();
        // The catalog is built first, so duplicate names are reported even when no requirement
        // refers to them.
        var catalog = BuildTensorCatalog(model, diagnostics);
        foreach (var requirement in LlamaRequiredTensorRegistry.Build(config))
        {
            if (!catalog.TryGetValue(requirement.Name, out var descriptor))
            {
                // The output projection is bound as an alias of the token embedding only when the
                // requirement is optional, the config and the options both allow tying, and the
                // embedding exists. The alias is still checked against the output requirement.
                if (requirement.Role == LlamaTensorRole.Output &&
                    requirement.IsOptional &&
                    config.SupportsTiedOutputProjection &&
                    options.AllowTiedOutputProjection &&
                    catalog.TryGetValue("token_embd.weight", out var tokenEmbedding))
                {
                    BindDescriptor(requirement, tokenEmbedding, options, model, diagnostics, bindings, isAlias: true);
                    continue;
                }

                // Without tying, even the optional output tensor is reported as missing.
                diagnostics.Add(Diagnostic(
                    "missing_tensor",
                    requirement,
                    $"Required tensor '{requirement.Name}' is missing."));
                continue;
            }

            BindDescriptor(requirement, descriptor, options, model, diagnostics, bindings, isAlias: false);
        }

        return new TensorBindingManifest
        {
            Bindings = bindings,
            Diagnostics = diagnostics
        };
    }

    /// <summary>
    /// Names are matched ordinally. The first descriptor with a given name is kept, and each later
    /// one adds a duplicate_tensor diagnostic.
    /// </summary>
    private static Dictionary<string, GgufTensorDescriptor> BuildTensorCatalog(
        GgufModel model,
        ICollection<TensorBindingDiagnostic> diagnostics)
    {
        var catalog = new Dictionary<string, GgufTensorDescriptor>(StringComparer.Ordinal);
        foreach (var descriptor in model.Tensors)
        {
            if (!catalog.TryAdd(descriptor.Name, descriptor))
            {
                diagnostics.Add(new TensorBindingDiagnostic
                {
                    Code = "duplicate_tensor",
                    TensorName = descriptor.Name,
                    Message = $"Tensor '{descriptor.Name}' appears more than once in the parsed catalog."
                });
            }
        }

        return catalog;
    }

    /// <summary>
    /// Runs every check and records each failure, so one tensor can produce several diagnostics. It
    /// adds a binding only when none of the checks failed.
    /// </summary>
    private static void BindDescriptor(
        LlamaTensorRequirement requirement,
        GgufTensorDescriptor descriptor,
        TensorBindingOptions options,
        GgufModel model,
        ICollection<TensorBindingDiagnostic> diagnostics,
        ICollection<TensorBindingEntry> bindings,
        bool isAlias)
    {
        // Counting from here separates this tensor's failures from the ones already in the shared
        // list.
        var preDescriptorDiagnosticCount = diagnostics.Count;
        if (descriptor.Dimensions.Count != requirement.ExpectedRank)
        {
            diagnostics.Add(Diagnostic(
                "invalid_rank",
                requirement,
                $"Tensor '{descriptor.Name}' rank {descriptor.Dimensions.Count} does not match expected rank {requirement.ExpectedRank}."));
        }

        // The shape check is skipped when the requirement has no expected shape, but the rank
        // check above still applies.
        if (options.ValidateSemanticShapes &&
            requirement.ExpectedStorageDimensions.Count > 0 &&
            !descriptor.Dimensions.SequenceEqual(requirement.ExpectedStorageDimensions))
        {
            diagnostics.Add(Diagnostic(
                "invalid_shape",
                requirement,
                $"Tensor '{descriptor.Name}' storage shape [{string.Join(",", descriptor.Dimensions)}] " +
                $"does not match expected GGUF shape [{string.Join(",", requirement.ExpectedStorageDimensions)}]."));
        }

        // Traits stay null for an unsupported type, and the diagnostic recorded here later stops
        // the binding.
        TensorTypeTraits? traits = null;
        try
        {
            traits = TensorTypeTraitsCatalog.Get(descriptor.GgmlType);
        }
        catch (NotSupportedException)
        {
            diagnostics.Add(Diagnostic(
                "unsupported_type",
                requirement,
                $"Tensor '{descriptor.Name}' uses unsupported type {descriptor.GgmlType}."));
        }

        var elementCount = TryComputeElementCount(descriptor.Dimensions, out var elementCountOverflowed);
        if (elementCountOverflowed)
        {
            diagnostics.Add(Diagnostic(
                "element_count_overflow",
                requirement,
                $"Tensor '{descriptor.Name}' dimensions overflow the supported element-count range."));
        }

        // The length starts as the one recorded in the file, so the bounds check still has a value
        // when the type is unsupported or the element count overflowed. Otherwise it is replaced
        // by the computed length.
        var byteLength = descriptor.ByteLength;
        if (traits is not null && !elementCountOverflowed)
        {
            try
            {
                byteLength = TensorTypeTraitsCatalog.ComputeByteLength(descriptor.GgmlType, elementCount);
                // A recorded length of zero is not compared against the computed one.
                if (options.ValidateByteLengths && descriptor.ByteLength != 0 && descriptor.ByteLength != byteLength)
                {
                    diagnostics.Add(Diagnostic(
                        "invalid_byte_length",
                        requirement,
                        $"Tensor '{descriptor.Name}' byte length {descriptor.ByteLength} does not match expected length {byteLength} for {descriptor.GgmlType}."));
                }
            }
            catch (ArgumentOutOfRangeException exception)
            {
                // The message thrown by the catalog is passed on unchanged.
                diagnostics.Add(Diagnostic("invalid_quantized_layout", requirement, exception.Message));
            }
            catch (OverflowException)
            {
                diagnostics.Add(Diagnostic(
                    "byte_length_overflow",
                    requirement,
                    $"Tensor '{descriptor.Name}' byte length overflowed."));
            }
        }

        // A file length of zero skips the bounds check.
        if (options.ValidateFileBounds && model.FileLength > 0)
        {
            try
            {
                // Checked addition turns a wrapped offset plus length into a diagnostic instead of
                // a small end value that would slip past the comparison.
                var endOffset = checked(descriptor.AbsoluteOffset + byteLength);
                if (endOffset > checked((ulong)model.FileLength))
                {
                    diagnostics.Add(Diagnostic(
                        "tensor_out_of_bounds",
                        requirement,
                        $"Tensor '{descriptor.Name}' ends at byte {endOffset}, beyond file length {model.FileLength}."));
                }
            }
            catch (OverflowException)
            {
                diagnostics.Add(Diagnostic(
                    "tensor_offset_overflow",
                    requirement,
                    $"Tensor '{descriptor.Name}' offset and length overflowed."));
            }
        }

        // Any new diagnostic means the tensor stays unbound. This also guarantees that traits is
        // non-null below, because an unsupported type always adds one.
        if (diagnostics.Count != preDescriptorDiagnosticCount)
        {
            return;
        }

        // Without an expected logical shape, the file dimensions are reversed into logical order.
        // Aliases are marked as borrowed aliases rather than storage mapped directly from the
        // file.
        bindings.Add(new TensorBindingEntry
        {
            Requirement = requirement,
            Descriptor = descriptor,
            SourceTensorName = descriptor.Name,
            LogicalDimensions = requirement.ExpectedLogicalDimensions.Count > 0
                ? requirement.ExpectedLogicalDimensions
                : descriptor.Dimensions.Reverse().ToArray(),
            ByteLength = byteLength,
            AbsoluteOffset = descriptor.AbsoluteOffset,
            DataType = traits!.DataType,
            StorageKind = isAlias
                ? TensorBindingStorageKind.Alias
                : TensorBindingStorageKind.MemoryMappedFile,
            Ownership = isAlias
                ? TensorBindingOwnership.BorrowedAlias
                : TensorBindingOwnership.BorrowedModelStorage,
            IsAlias = isAlias
        });
    }

    /// <summary>
    /// Returns 0 rather than 1 for no dimensions. For example, [4096,32000] gives 131,072,000, and
    /// any overflow returns 0 with the flag set.
    /// </summary>
    private static ulong TryComputeElementCount(IReadOnlyList<ulong> dimensions, out bool overflow)
    {
        overflow = false;
        if (dimensions.Count == 0)
        {
            return 0;
        }

        ulong result = 1;
        try
        {
            foreach (var dimension in dimensions)
            {
                result = checked(result * dimension);
            }
        }
        catch (OverflowException)
        {
            overflow = true;
            return 0;
        }

        return result;
    }

    /// <summary>
    /// The tensor name comes from the requirement, so a diagnostic for an aliased output reports
    /// output.weight even though the data is token_embd.weight.
    /// </summary>
    private static TensorBindingDiagnostic Diagnostic(
        string code,
        LlamaTensorRequirement requirement,
        string message) => new()
    {
        Code = code,
        TensorName = requirement.Name,
        BlockIndex = requirement.BlockIndex,
        Message = message
    };
}
