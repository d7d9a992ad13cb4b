using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Abstractions;
using SOLVELIA.LmRuntime.Gguf;
using SOLVELIA.LmRuntime.Kernels.Cpu;
using SOLVELIA.LmRuntime.Sampling;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>Represents single mapped tensor view bound to its semantic role.</summary>
public sealed class LlamaBoundTensor
{
    /// <summary>The value of this property.</summary>
    [Display(Name = "Role")] public LlamaTensorRole Role { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Block Index")] public int? BlockIndex { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "View")] public MappedTensorView View { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Storage Mode")] public LlamaWeightStorageMode StorageMode { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Binding")] public TensorBindingEntry Binding { get; init; } = new();
}

/// <summary>Tensor views of one transformer block.</summary>
public sealed class LlamaBoundLayerWeightSet
{
    /// <summary>The value of this property.</summary>
    [Display(Name = "Block Index")] public int BlockIndex { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Attention Norm")] public LlamaBoundTensor AttentionNorm { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Attention Query")] public LlamaBoundTensor AttentionQuery { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Attention Key")] public LlamaBoundTensor AttentionKey { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Attention Value")] public LlamaBoundTensor AttentionValue { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Attention Output")] public LlamaBoundTensor AttentionOutput { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Feed Forward Norm")] public LlamaBoundTensor FeedForwardNorm { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Feed Forward Gate")] public LlamaBoundTensor FeedForwardGate { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Feed Forward Up")] public LlamaBoundTensor FeedForwardUp { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Feed Forward Down")] public LlamaBoundTensor FeedForwardDown { get; init; }
}

/// <summary>Provenance for one eager reference materialization decision.</summary>
public sealed class LlamaReferenceMaterializationRecord
{
    /// <summary>The value of this property.</summary>
    [Display(Name = "Role")] public LlamaTensorRole Role { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Block Index")] public int? BlockIndex { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Tensor Name")] public string TensorName { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Copied Byte Count")] public int CopiedByteCount { get; init; }
    /// <summary>The value of this property.</summary>
    [Display(Name = "Storage Mode")] public LlamaWeightStorageMode StorageMode { get; init; }
}

/// <summary>Dense weights plus explicit provenance for each copied tensor.</summary>
public sealed class LlamaReferenceWeightMaterialization
{
    /// <summary>The value of this property.</summary>
    [Display(Name = "Weights")] public LlamaReferenceModelWeights Weights { get; init; } = new();
    /// <summary>The value of this property.</summary>
    [Display(Name = "Records")] public IReadOnlyList<LlamaReferenceMaterializationRecord> Records { get; init; } =
        Array.Empty<LlamaReferenceMaterializationRecord>();
    /// <summary>Gets the total copied byte count.</summary>
    [Display(Name = "Total Copied Byte Count")] public int TotalCopiedByteCount => Records.Sum(record => record.CopiedByteCount);
}
