/*
 * Defines the contract for a per-layer key/value attention cache addressed by layer, token
 * position and head, with a count of used positions, a configuration fingerprint, and snapshot and
 * restore of its contents. Write takes no head index, so one call supplies a whole position's key
 * and value for a layer, while GetKey and GetValue return a single head's slice.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Gguf;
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

public interface IReferenceKvCache
{
    [Display(Name = "Layer Count")]
    int LayerCount { get; }
    [Display(Name = "Context Length")]
    int ContextLength { get; }
    [Display(Name = "Key Value Head Count")]
    int KeyValueHeadCount { get; }
    [Display(Name = "Head Width")]
    int HeadWidth { get; }
    [Display(Name = "Used Token Count")]
    int UsedTokenCount { get; }
    [Display(Name = "Configuration Fingerprint")]
    string ConfigurationFingerprint { get; }
    [Display(Name = "Write Behavior")]
    ReferenceKvWriteBehavior WriteBehavior { get; }
    void Write(int layerIndex, int position, ReadOnlySpan<float> key, ReadOnlySpan<float> value);
    ReadOnlySpan<float> GetKey(int layerIndex, int position, int headIndex);
    ReadOnlySpan<float> GetValue(int layerIndex, int position, int headIndex);
    void Reset();
    ReferenceKvCacheSnapshot CreateSnapshot();
    void Restore(ReferenceKvCacheSnapshot snapshot);
}

/// <summary>
/// Has a single member, so every cache reports the same write behavior.
/// </summary>
public enum ReferenceKvWriteBehavior
{
    AppendOrOverwrite,
}
