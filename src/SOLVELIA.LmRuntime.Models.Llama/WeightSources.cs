/*
 * Defines read-only access to model weights. A matrix source copies single rows or multiplies a
 * vector, a vector source copies itself whole, and both report their data type, GGML storage type
 * and storage diagnostics. Layer and model interfaces group these sources into the attention and
 * feed-forward weights of each layer, plus the embeddings, output norm and output projection. The
 * enums name each tensor role and how a bound tensor is owned and stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Gguf;
using SOLVELIA.LmRuntime.Kernels.Cpu;
using SOLVELIA.LmRuntime.Tensors;

/// <summary>
/// Declares the public Llama model runtime surface.
/// </summary>
/// <remarks>
/// This contract is part of the Llama surface.
/// </remarks>
namespace SOLVELIA.LmRuntime.Models.Llama;

public interface IReadOnlyMatrixSource
{
    [Display(Name = "Row Count")]
    int RowCount { get; }
    [Display(Name = "Column Count")]
    int ColumnCount { get; }
    [Display(Name = "Data Type")]
    TensorDataType DataType { get; }
    [Display(Name = "Storage Type")]
    GgmlTensorType StorageType { get; }
    [Display(Name = "Storage Diagnostics")]
    WeightSourceStorageDiagnostics StorageDiagnostics { get; }
    /// <summary>
    /// MappedSourceValidation.ValidateRowAndDestination checks these arguments: rowIndex must lie
    /// in 0 to RowCount - 1, and destination must hold at least ColumnCount floats.
    /// </summary>
    void CopyRowTo(int rowIndex, Span<float> destination);
    /// <summary>
    /// MappedSourceValidation.ValidateMultiplyBuffers requires vector to hold at least ColumnCount
    /// values and output at least RowCount, and the two spans must not overlap.
    /// </summary>
    void Multiply(ReadOnlySpan<float> vector, Span<float> output);
}

public interface IReadOnlyVectorSource
{
    [Display(Name = "Length")]
    int Length { get; }
    [Display(Name = "Data Type")]
    TensorDataType DataType { get; }
    [Display(Name = "Storage Type")]
    GgmlTensorType StorageType { get; }
    [Display(Name = "Storage Diagnostics")]
    WeightSourceStorageDiagnostics StorageDiagnostics { get; }
    void CopyTo(Span<float> destination);
}

public interface ILlamaLayerWeightSource
{
    [Display(Name = "Attention Norm")]
    IReadOnlyVectorSource AttentionNorm { get; }
    [Display(Name = "Attention Query")]
    IReadOnlyMatrixSource AttentionQuery { get; }
    [Display(Name = "Attention Key")]
    IReadOnlyMatrixSource AttentionKey { get; }
    [Display(Name = "Attention Value")]
    IReadOnlyMatrixSource AttentionValue { get; }
    [Display(Name = "Attention Output")]
    IReadOnlyMatrixSource AttentionOutput { get; }
    [Display(Name = "Feed Forward Norm")]
    IReadOnlyVectorSource FeedForwardNorm { get; }
    [Display(Name = "Feed Forward Gate")]
    IReadOnlyMatrixSource FeedForwardGate { get; }
    [Display(Name = "Feed Forward Up")]
    IReadOnlyMatrixSource FeedForwardUp { get; }
    [Display(Name = "Feed Forward Down")]
    IReadOnlyMatrixSource FeedForwardDown { get; }
}

public interface ILlamaModelWeightSource
{
    [Display(Name = "Token Embeddings")]
    IReadOnlyMatrixSource TokenEmbeddings { get; }
    [Display(Name = "Layers")]
    IReadOnlyList<ILlamaLayerWeightSource> Layers { get; }
    [Display(Name = "Output Norm")]
    IReadOnlyVectorSource OutputNorm { get; }
    [Display(Name = "Output Projection")]
    IReadOnlyMatrixSource OutputProjection { get; }
    [Display(Name = "Uses Tied Output Projection")]
    bool UsesTiedOutputProjection { get; }
    [Display(Name = "Storage Diagnostics")]
    IReadOnlyList<WeightSourceStorageDiagnostics> StorageDiagnostics { get; }
    [Display(Name = "Storage Summary")]
    string StorageSummary { get; }
    /// <summary>
    /// Per-tensor diagnostics built by MappedSourceValidation.Diagnostics report zero copied bytes
    /// for mapped views.
    /// </summary>
    [Display(Name = "Managed Copied Byte Count")]
    long ManagedCopiedByteCount { get; }
}

/// <summary>
/// The first three roles are model-wide; the remaining nine match, name for name, the nine
/// properties of ILlamaLayerWeightSource.
/// </summary>
public enum LlamaTensorRole
{
    TokenEmbedding,
    OutputNorm,
    Output,
    AttentionNorm,
    AttentionQuery,
    AttentionKey,
    AttentionValue,
    AttentionOutput,
    FeedForwardNorm,
    FeedForwardGate,
    FeedForwardUp,
    FeedForwardDown,
}

public enum TensorBindingOwnership
{
    BorrowedModelStorage,
    BorrowedAlias,
}

public enum TensorBindingStorageKind
{
    MemoryMappedFile,
    Alias,
}
