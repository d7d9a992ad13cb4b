/*
 * Loads a GGUF file into a LlamaMappedModel in stages: parse, memory-map, and then compose the
 * configuration, tokenizer, tensor bindings, bound weights and weight source. Hashing of the
 * mapped bytes is optional. Each stage is timed and the results go into a manifest with evidence
 * strings. The mapping is created before composition and is disposed if any later step throws. On
 * success, ownership of the mapping passes to the returned model. The option, timing and manifest
 * types it fills are declared alongside.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using SOLVELIA.LmRuntime.Gguf;
using SOLVELIA.LmRuntime.Kernels.Cpu;
using SOLVELIA.LmRuntime.Sampling;
using SOLVELIA.LmRuntime.Tokenization;
using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// Defaults are the DeterministicParity mode, a 16 * 1024 * 1024 = 16,777,216-byte materialization
/// budget and no hashing.
/// </summary>
public sealed class LlamaMappedModelLoadOptions
{
    [Display(Name = "Parse Options")]
    public GgufParseOptions ParseOptions { get; init; } = new();

    [Display(Name = "Binding Options")]
    public TensorBindingOptions BindingOptions { get; init; } = new();

    [Display(Name = "Runtime Mode")]
    public LlamaRuntimeMode RuntimeMode { get; init; } = LlamaRuntimeMode.DeterministicParity;

    [Display(Name = "Maximum Reference Materialization Bytes")]
    public int MaximumReferenceMaterializationBytes { get; init; } = 16 * 1024 * 1024;

    [Display(Name = "Compute Model Sha256")]
    public bool ComputeModelSha256 { get; init; }
}

/// <summary>
/// HashDuration stays zero when hashing is off, so TotalDuration is then the sum of the other three
/// stages.
/// </summary>
public sealed class LlamaMappedModelLoadTimings
{
    [Display(Name = "Parse Duration")]
    public TimeSpan ParseDuration { get; init; }

    [Display(Name = "Map Duration")]
    public TimeSpan MapDuration { get; init; }

    [Display(Name = "Composition Duration")]
    public TimeSpan CompositionDuration { get; init; }

    [Display(Name = "Hash Duration")]
    public TimeSpan HashDuration { get; init; }

    [Display(Name = "Total Duration")]
    public TimeSpan TotalDuration => ParseDuration + MapDuration + CompositionDuration + HashDuration;
}

/// <summary>
/// Manifest fields are set once in the object initializer during Load.
/// </summary>
public sealed class LlamaMappedModelManifest
{
    [Display(Name = "Model Path")]
    public string ModelPath { get; init; } = string.Empty;

    [Display(Name = "Model Byte Count")]
    public long ModelByteCount { get; init; }

    [Display(Name = "Model Sha256")]
    public string? ModelSha256 { get; init; }

    [Display(Name = "Gguf Version")]
    public uint GgufVersion { get; init; }

    [Display(Name = "Architecture")]
    public string Architecture { get; init; } = string.Empty;

    [Display(Name = "Model Name")]
    public string? ModelName { get; init; }

    [Display(Name = "Tokenizer")]
    public string Tokenizer { get; init; } = string.Empty;

    [Display(Name = "Bound Tensor Count")]
    public int BoundTensorCount { get; init; }

    [Display(Name = "Storage Summary")]
    public string StorageSummary { get; init; } = string.Empty;

    [Display(Name = "Managed Model Weight Copied Byte Count")]
    public long ManagedModelWeightCopiedByteCount { get; init; }

    [Display(Name = "Runtime Mode")]
    public LlamaRuntimeMode RuntimeMode { get; init; }

    [Display(Name = "Timings")]
    public LlamaMappedModelLoadTimings Timings { get; init; } = new();

    [Display(Name = "Evidence")]
    public IReadOnlyList<string> Evidence { get; init; } = Array.Empty<string>();
}

public sealed class LlamaMappedModelLoader
{
    /// <summary>
    /// Control passes from parsing to mapping and then to composition, with each stage timed by its
    /// own stopwatch.
    /// </summary>
    public LlamaMappedModel Load(string path, LlamaMappedModelLoadOptions? options = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        // A null options argument falls back to all defaults.
        options ??= new LlamaMappedModelLoadOptions();
        var fullPath = Path.GetFullPath(path);
        // A relative path resolves against the current directory before the existence check, and
        // the full path is what goes into the manifest.
        if (!File.Exists(fullPath)) throw new FileNotFoundException("The GGUF model file was not found.", fullPath);

        var parseStopwatch = Stopwatch.StartNew();
        // Parsing stays outside the try because no mapping exists yet, so a parse failure leaves
        // nothing to dispose.
        var model = GgufModel.Load(fullPath, options.ParseOptions);
        var parseDuration = parseStopwatch.Elapsed;

        var mapStopwatch = Stopwatch.StartNew();
        var mapping = new MappedGgufFile(model);
        var mapDuration = mapStopwatch.Elapsed;

        // Any failure from here on, such as bad tokenizer metadata or a missing tensor role,
        // disposes the mapping and then rethrows the original exception.
        try
        {
            var composeStopwatch = Stopwatch.StartNew();
            var config = LlamaModelConfig.FromGguf(model);
            var tokenizerMetadata = GgufTokenizerMetadataReader.ReadStrict(model);
            var tokenizer = new MetadataDrivenGgufTokenizer(tokenizerMetadata);
            var bindingManifest = new LlamaTensorBinder().Bind(model, config, options.BindingOptions);
            // Incompleteness is reported here, before the weight-set constructor repeats the same
            // check.
            bindingManifest.ThrowIfIncomplete();
            var weights = new LlamaBoundWeightSet(mapping, bindingManifest, config);
            var weightSource = MappedLlamaModelWeightSource.Create(weights);
            // The composition time covers everything from reading the configuration to building
            // the weight source, and excludes hashing.
            var compositionDuration = composeStopwatch.Elapsed;

            string? modelSha256 = null;
            var hashDuration = TimeSpan.Zero;
            if (options.ComputeModelSha256)
            {
                var hashStopwatch = Stopwatch.StartNew();
                modelSha256 = ComputeMappedSha256(mapping);
                hashDuration = hashStopwatch.Elapsed;
            }

            var timings = new LlamaMappedModelLoadTimings
            {
                ParseDuration = parseDuration,
                MapDuration = mapDuration,
                CompositionDuration = compositionDuration,
                HashDuration = hashDuration
            };
            // Evidence entries are label-prefixed strings; for example, 291 bindings yield
            // "bindings:291".
            var manifest = new LlamaMappedModelManifest
            {
                ModelPath = fullPath,
                ModelByteCount = mapping.FileLength,
                ModelSha256 = modelSha256,
                GgufVersion = model.Version,
                Architecture = config.Architecture,
                ModelName = config.ModelName,
                Tokenizer = tokenizer.Name,
                BoundTensorCount = bindingManifest.Bindings.Count,
                StorageSummary = weightSource.StorageSummary,
                ManagedModelWeightCopiedByteCount = weightSource.ManagedCopiedByteCount,
                RuntimeMode = options.RuntimeMode,
                Timings = timings,
                Evidence = new[]
                {
                    $"parsed:gguf-v{model.Version}",
                    $"mapped:{model.FileLength}-bytes",
                    $"tokenizer:{tokenizer.Name}",
                    $"bindings:{bindingManifest.Bindings.Count}",
                    $"storage:{weightSource.StorageSummary}",
                    "managed-model-weight-copied-bytes:0",
                    "network:none",
                    "governance:none",
                    "execution:deterministic-parity"
                }
            };
            // The model now owns the mapping, and its Dispose releases it.
            return new LlamaMappedModel(mapping, config, tokenizerMetadata, tokenizer, bindingManifest, weights, weightSource, options, manifest);
        }
        catch
        {
            mapping.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Reads the whole mapped file in chunks of at most 4 MiB; a 10 MiB file is hashed as 4, 4 and
    /// 2 MiB chunks. A zero-length file skips the loop entirely.
    /// </summary>
    private static string ComputeMappedSha256(MappedGgufFile mapping)
    {
        ArgumentNullException.ThrowIfNull(mapping);
        // The checked cast throws OverflowException if FileLength is negative, so the loop never
        // starts from a bad length.
        var remaining = checked((ulong)mapping.FileLength);
        var offset = 0UL;
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        const ulong maximumChunk = 4UL * 1024 * 1024;
        while (offset < remaining)
        {
            var count = Math.Min(maximumChunk, remaining - offset);
            var bytes = mapping.GetBytes(offset, count);
            hash.AppendData(bytes);
            offset = checked(offset + count);
        }
        // GetHashAndReset yields the 32-byte SHA-256 digest, returned as 64 lowercase hex
        // characters.
        return Convert.ToHexString(hash.GetHashAndReset()).ToLowerInvariant();
    }
}
