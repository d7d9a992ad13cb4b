/*
 * Runs a dense single-sequence LLaMA-style decoder one token at a time, keeping each layer's keys
 * and values in a KV cache so every step attends over all earlier positions. RunStep is the core:
 * it embeds a token, passes it through each layer's attention and feed-forward sublayers with
 * residual adds, normalizes, projects to logits, then records the token and advances the position.
 * Prefill, DecodeOneGreedy and GenerateGreedy build on RunStep. CaptureState and RestoreState copy
 * and validate the position, token history, last logits and cache. All scratch vectors are sized
 * once in the constructor and reused, so every call on a session shares these buffers and its
 * position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using SOLVELIA.LmRuntime.Kernels.Cpu;
using SOLVELIA.LmRuntime.Sampling;
using SOLVELIA.LmRuntime.Tensors;
using SOLVELIA.LmRuntime.Tokenization;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// Source-agnostic reference `LLaMA` execution session over one dense `FP32` weight snapshot.
/// </summary>
public sealed class LlamaReferenceSession
{
    private readonly LlamaModelConfig _config;
    private readonly ILlamaModelWeightSource _weights;
    private readonly IGgufTokenizer? _tokenizer;
    private readonly ReferenceKvCache _kvCache;

    /// <summary>
    /// Scratch vectors are overwritten on each layer or step, so their contents only mean something
    /// inside the step that filled them.
    /// </summary>
    private readonly float[] _hidden;
    private readonly float[] _normalized;
    /// <summary>
    /// This one buffer receives the attention, feed-forward and output norm weights in turn, before
    /// each RmsNorm call.
    /// </summary>
    private readonly float[] _normalizationWeights;
    private readonly float[] _query;
    private readonly float[] _key;
    private readonly float[] _value;
    private readonly float[] _attention;
    private readonly float[] _projection;
    private readonly float[] _feedForwardNormalized;
    private readonly float[] _gate;
    private readonly float[] _up;
    private readonly float[] _activated;
    private readonly float[] _feedForwardOutput;
    private readonly float[] _finalNormalized;
    /// <summary>
    /// Sized to ContextLength because a single step attends over at most ContextLength positions.
    /// </summary>
    private readonly float[] _scores;
    /// <summary>
    /// Holds the logits of the most recently evaluated token, and greedy selection and
    /// CopyLastLogitsTo read them from here.
    /// </summary>
    private readonly float[] _logits;
    /// <summary>
    /// Token ids in evaluation order. Only the first _position entries are meaningful.
    /// </summary>
    private readonly int[] _tokenHistory;
    /// <summary>
    /// A reused one-element input for tokenizer decoding in SelectGreedyToken.
    /// </summary>
    private readonly int[] _singleToken = new int[1];
    /// <summary>
    /// Index of the next token to evaluate, which equals the number of tokens already run.
    /// </summary>
    private int _position;

    /// <summary>
    /// Wraps the flat reference weight arrays in an array-backed weight source and delegates to the
    /// main constructor.
    /// </summary>
    public LlamaReferenceSession(
        LlamaModelConfig config,
        LlamaReferenceModelWeights weights,
        IGgufTokenizer? tokenizer = null)
        : this(
            config,
            ArrayLlamaModelWeightSource.Create(config, weights),
            tokenizer)
    {
    }

    public LlamaReferenceSession(
        LlamaModelConfig config,
        ILlamaModelWeightSource weights,
        IGgufTokenizer? tokenizer = null)
    {
        _config = config ?? throw new System.ArgumentNullException(nameof(config));
        _weights = weights ?? throw new System.ArgumentNullException(nameof(weights));
        _tokenizer = tokenizer;
        // Weights are checked against the config before any buffer is sized from it.
        LlamaWeightSourceValidator.Validate(_config, _weights);

        var embeddingLength = _config.EmbeddingLength;
        var headSize = embeddingLength / _config.AttentionHeadCount;
        // Key and value vectors span only the key/value heads. Example: embedding 4 with 2 query
        // heads and 1 key/value head gives head size 2 and key length 2. The checked multiply
        // throws on overflow instead of wrapping.
        var keyValueLength = checked(_config.AttentionKeyValueHeadCount * headSize);
        _hidden = new float[embeddingLength];
        _normalized = new float[embeddingLength];
        _normalizationWeights = new float[embeddingLength];
        _query = new float[embeddingLength];
        _key = new float[keyValueLength];
        _value = new float[keyValueLength];
        _attention = new float[embeddingLength];
        _projection = new float[embeddingLength];
        _feedForwardNormalized = new float[embeddingLength];
        _gate = new float[_config.FeedForwardLength];
        _up = new float[_config.FeedForwardLength];
        _activated = new float[_config.FeedForwardLength];
        _feedForwardOutput = new float[embeddingLength];
        _finalNormalized = new float[embeddingLength];
        _scores = new float[_config.ContextLength];
        _logits = new float[_config.VocabularySize];
        _tokenHistory = new int[_config.ContextLength];
        _kvCache = new ReferenceKvCache(
            _config.BlockCount,
            _config.ContextLength,
            _config.AttentionKeyValueHeadCount,
            headSize,
            ReferenceKvCacheFingerprint.Create(_config));
    }

    [Display(Name = "Position")]
    public int Position => _position;

    [Display(Name = "Key Value Cache")]
    public IReferenceKvCache KvCache => _kvCache;

    [Display(Name = "Weight Source")]
    public ILlamaModelWeightSource WeightSource => _weights;

    [Display(Name = "Vocabulary Size")]
    public int VocabularySize => _config.VocabularySize;

    [Display(Name = "Context Capacity")]
    public int ContextCapacity => _config.ContextLength;

    /// <summary>
    /// Returns the session to an empty context and zeroes the history and logits as well as the
    /// position and cache.
    /// </summary>
    public void Reset()
    {
        _position = 0;
        _kvCache.Reset();
        System.Array.Clear(_tokenHistory);
        System.Array.Clear(_logits);
    }

    /// <summary>
    /// Captures bounded mutable generation state using ordinary CLR allocation. This copy is not a deterministic
    /// native-memory profiling operation. Snapshot this session only while no token step or generation call is in
    /// progress; this type does not provide internal synchronization around snapshot-and-restore operations.
    /// </summary>
    public LlamaReferenceSessionSnapshot CaptureState()
    {
        // Only the used prefix of the token history is copied, while the full logits array and a
        // cache snapshot are taken as they are.
        return new LlamaReferenceSessionSnapshot
        {
            Position = _position,
            TokenHistory = _tokenHistory.AsSpan(0, _position).ToArray(),
            LastLogits = _logits.ToArray(),
            KeyValueCache = _kvCache.CreateSnapshot(),
        };
    }

    /// <summary>
    /// Restores a previously captured reference-session snapshot. Callers must provide the same mutation
    /// synchronization here that they already require for generation; concurrent snapshot and restore operations are
    /// outside the contract of this session. This method does not provide atomic rollback for unrelated instances
    /// and does not perform deterministic native-memory profiling.
    /// </summary>
    public void RestoreState(LlamaReferenceSessionSnapshot snapshot)
    {
        // Every check runs before any session field changes, so a rejected snapshot leaves the
        // session as it was.
        System.ArgumentNullException.ThrowIfNull(snapshot);
        System.ArgumentNullException.ThrowIfNull(snapshot.TokenHistory);
        System.ArgumentNullException.ThrowIfNull(snapshot.LastLogits);
        System.ArgumentNullException.ThrowIfNull(snapshot.KeyValueCache);
        if (snapshot.SchemaVersion != 1)
        {
            throw new System.ArgumentException(
                $"Unsupported reference session snapshot version {snapshot.SchemaVersion}.",
                nameof(snapshot));
        }

        // The position must lie in 0..ContextLength and equal the history length. A snapshot taken
        // with a full context (Position == ContextLength) is accepted.
        if (snapshot.Position < 0 ||
            snapshot.Position > _config.ContextLength ||
            snapshot.Position != snapshot.TokenHistory.Count)
        {
            throw new System.ArgumentException(
                "Reference session position and token history are incompatible with the configured context.",
                nameof(snapshot));
        }
        if (snapshot.LastLogits.Count != _config.VocabularySize)
        {
            throw new System.ArgumentException(
                "Reference session logits do not match the configured vocabulary.",
                nameof(snapshot));
        }
        for (var index = 0; index < snapshot.TokenHistory.Count; index++)
        {
            var tokenId = snapshot.TokenHistory[index];
            // The unsigned cast rejects both negative ids and ids of at least VocabularySize in
            // one comparison.
            if ((uint)tokenId >= (uint)_config.VocabularySize)
            {
                throw new System.ArgumentException(
                    $"Reference session token history contains out-of-range token {tokenId} at index {index}.",
                    nameof(snapshot));
            }
        }

        for (var index = 0; index < snapshot.LastLogits.Count; index++)
        {
            if (!float.IsFinite(snapshot.LastLogits[index]))
            {
                throw new System.ArgumentException(
                    $"Reference session logits contain a non-finite value at index {index}.",
                    nameof(snapshot));
            }
        }

        // The cache is restored first. If it rejects the snapshot, the position, history and
        // logits still hold their old values.
        _kvCache.Restore(snapshot.KeyValueCache);
        // Clearing first drops history entries beyond the restored position that a longer context
        // left behind.
        System.Array.Clear(_tokenHistory);
        for (var index = 0; index < snapshot.TokenHistory.Count; index++)
        {
            _tokenHistory[index] = snapshot.TokenHistory[index];
        }

        for (var index = 0; index < snapshot.LastLogits.Count; index++)
        {
            _logits[index] = snapshot.LastLogits[index];
        }

        // The position is written last, after the history and logits already match it.
        _position = snapshot.Position;
    }

    /// <summary>
    /// Evaluates one decoder token and writes the logits produced for the following token position.
    /// </summary>
    public void RunStep(int tokenId, System.Span<float> logits)
    {
        // All preconditions are checked before any buffer or the cache is touched.
        if ((uint)tokenId >= (uint)_config.VocabularySize)
        {
            throw new System.ArgumentOutOfRangeException(nameof(tokenId));
        }
        if (_position >= _config.ContextLength)
        {
            throw new System.ArgumentOutOfRangeException(
                nameof(tokenId),
                "The reference session context window is full.");
        }
        if (logits.Length < _config.VocabularySize)
        {
            throw new System.ArgumentException(
                "The logits destination is smaller than the vocabulary size.",
                nameof(logits));
        }

        // The residual stream starts from the token's embedding row.
        _weights.TokenEmbeddings.CopyRowTo(tokenId, _hidden);
        for (var layerIndex = 0; layerIndex < _weights.Layers.Count; layerIndex++)
        {
            // Each layer reads and overwrites _hidden and writes this token's key and value into
            // the cache at the current position.
            RunLayer(layerIndex, _weights.Layers[layerIndex]);
        }

        // The output norm weights are staged into the shared buffer before the final
        // normalization.
        _weights.OutputNorm.CopyTo(_normalizationWeights);
        ReferenceCpuKernels.RmsNorm(
            _hidden,
            _normalizationWeights,
            _finalNormalized,
            _config.RmsNormEpsilon);
        _weights.OutputProjection.Multiply(_finalNormalized, _logits);
        // The session keeps its own copy in _logits, which later greedy selection reads even when
        // the caller passed a different span.
        _logits.AsSpan().CopyTo(logits);
        // The position advances only after the whole pass, so every layer in this step used the
        // same position for RoPE and for its cache slot.
        _tokenHistory[_position] = tokenId;
        _position++;
    }

    /// <summary>
    /// Prefills the complete prompt and selects exactly one greedy output token.
    /// </summary>
    /// <param name="promptTokenIds">Complete token sequence including any `BOS` token required by the model.</param>
    public LlamaGreedyTokenResult DecodeOneGreedy(IReadOnlyList<int> promptTokenIds, bool resetSession = true)
    {
        // Prefill leaves the last prompt token's logits in _logits for SelectGreedyToken to read.
        // The chosen token is neither evaluated nor appended.
        Prefill(promptTokenIds, resetSession);
        return SelectGreedyToken(promptTokenIds.Count);
    }

    /// <summary>
    /// Evaluates a non-empty prompt without selecting or appending an output token.
    /// </summary>
    public void Prefill(IReadOnlyList<int> promptTokenIds, bool resetSession = true)
    {
        System.ArgumentNullException.ThrowIfNull(promptTokenIds);
        if (promptTokenIds.Count == 0)
        {
            throw new System.ArgumentException("At least one prompt token is required.", nameof(promptTokenIds));
        }

        // With resetSession false, the prompt continues the existing context and counts toward the
        // same context limit.
        if (resetSession)
        {
            Reset();
        }
        for (var index = 0; index < promptTokenIds.Count; index++)
        {
            // Each step writes into _logits directly, so after the loop it holds the logits for
            // the last prompt token.
            RunStep(promptTokenIds[index], _logits);
        }
    }

    public void CopyLastLogitsTo(System.Span<float> destination)
    {
        // Refuses to return logits when no step has produced them, for example right after Reset.
        if (_position == 0)
        {
            throw new System.InvalidOperationException("No token has been evaluated by this session.");
        }
        if (destination.Length < _config.VocabularySize)
        {
            throw new System.ArgumentException(
                "The destination is smaller than the vocabulary size.",
                nameof(destination));
        }
        _logits.AsSpan().CopyTo(destination);
    }

    /// <summary>
    /// Generates a bounded greedy continuation after prompt prefill. The required logits destination receives the
    /// final model evaluation, including the evaluation that selected a stopping token when that token remains in
    /// the evaluated context window.
    /// </summary>
    public LlamaGreedyGenerationResult GenerateGreedy(
        IReadOnlyList<int> promptTokenIds,
        System.Span<int> generatedTokenIds,
        System.Span<float> finalLogits,
        LlamaGreedyGenerationOptions options,
        CancellationToken cancellationToken = default)
    {
        return GenerateGreedy(
            promptTokenIds,
            generatedTokenIds,
            finalLogits,
            options,
            tokenObserver: null,
            cancellationToken);
    }

    /// <summary>
    /// Generates a bounded greedy continuation after prompt prefill and reports each selected token as soon as it is
    /// appended. The observer is intentionally specialized rather than generic so the hot loop does not need an
    /// additional allocation or interface dispatch. Final logits have the same contract as the non-observer method.
    /// </summary>
    public LlamaGreedyGenerationResult GenerateGreedy(
        IReadOnlyList<int> promptTokenIds,
        System.Span<int> generatedTokenIds,
        System.Span<float> finalLogits,
        LlamaGreedyGenerationOptions options,
        System.Action<LlamaGeneratedToken>? tokenObserver,
        CancellationToken cancellationToken = default)
    {
        System.ArgumentNullException.ThrowIfNull(promptTokenIds);
        System.ArgumentNullException.ThrowIfNull(options);
        System.ArgumentNullException.ThrowIfNull(options.StopTokenIds);
        // The destinations are checked up front so that the loop can write into them without any
        // size failures.
        if (options.MaximumTokens <= 0)
        {
            throw new System.ArgumentOutOfRangeException(
                nameof(options),
                "MaximumTokens must be positive.");
        }
        if (generatedTokenIds.Length < options.MaximumTokens)
        {
            throw new System.ArgumentException(
                "The generated-token destination is smaller than MaximumTokens.",
                nameof(generatedTokenIds));
        }
        if (finalLogits.Length < _config.VocabularySize)
        {
            throw new System.ArgumentException(
                "The final-logits destination is smaller than the vocabulary size.",
                nameof(finalLogits));
        }

        // Callers may prefill incrementally through Prefill when they need scheduler interleaving. The continuation
        // overload deliberately does not rerun a previously prefilled prompt; it decodes from the retained cache and
        // returns logits for the final position already evaluated.
        if (promptTokenIds.Count == 0)
        {
            // An empty prompt continues from retained state, which needs at least one evaluated
            // token and no reset.
            if (options.ResetSession || _position == 0)
            {
                throw new System.InvalidOperationException(
                    "Continuation generation requires a non-empty prompt unless a previously evaluated session state is retained.");
            }
        }
        else
        {
            Prefill(promptTokenIds, options.ResetSession);
        }

        var generatedCount = 0;
        // Stays negative infinity if cancellation ends the loop before any token is selected.
        var lastSelectedLogit = float.NegativeInfinity;
        var stopReason = LlamaGenerationStopReason.MaximumTokens;
        while (generatedCount < options.MaximumTokens)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                stopReason = LlamaGenerationStopReason.Cancelled;
                break;
            }

            // Each pass selects from the logits of the latest evaluated token: the last prompt
            // token first, then each token fed back.
            var selected = GreedySampler.Select(_logits);
            lastSelectedLogit = _logits[selected];
            var generationIndex = generatedCount;
            // The token is stored and reported before the stop checks, so an end-of-sequence or
            // stop token appears in the output and counts toward GeneratedTokenCount.
            generatedTokenIds[generatedCount++] = selected;
            tokenObserver?.Invoke(new LlamaGeneratedToken(
                generationIndex,
                selected,
                lastSelectedLogit));
            // The stop checks run in a fixed order, so a token that is both the end-of-sequence id
            // and in StopTokenIds reports EndOfSequence.
            if (options.EndOfSequenceTokenId == selected)
            {
                stopReason = LlamaGenerationStopReason.EndOfSequence;
                break;
            }
            if (ContainsStopToken(options.StopTokenIds, selected))
            {
                stopReason = LlamaGenerationStopReason.StopToken;
                break;
            }
            // Ending here skips evaluating the last selected token. Example: a reset session with
            // a prompt of length P, MaximumTokens 3 and no stop tokens selects three tokens but
            // runs only two more steps, ending at Position P + 2.
            if (generatedCount >= options.MaximumTokens)
            {
                stopReason = LlamaGenerationStopReason.MaximumTokens;
                break;
            }
            // When the window is full, the selected token is still returned but cannot be
            // evaluated, so the loop stops before RunStep would throw.
            if (_position >= _config.ContextLength)
            {
                stopReason = LlamaGenerationStopReason.ContextCapacity;
                break;
            }
            if (cancellationToken.IsCancellationRequested)
            {
                stopReason = LlamaGenerationStopReason.Cancelled;
                break;
            }
            // Feeds the selected token back in, which refreshes _logits for the next selection.
            RunStep(selected, _logits);
        }

        // finalLogits therefore holds the logits that selected the last returned token, not the
        // logits that evaluating it would give.
        _logits.AsSpan().CopyTo(finalLogits);
        return new LlamaGreedyGenerationResult
        {
            PromptTokenCount = promptTokenIds.Count,
            GeneratedTokenCount = generatedCount,
            StopReason = stopReason,
            Position = _position,
            FinalSelectedLogit = lastSelectedLogit,
        };
    }

    /// <summary>
    /// A linear scan, so an empty stop list never matches.
    /// </summary>
    private static bool ContainsStopToken(IReadOnlyList<int> stopTokenIds, int tokenId)
    {
        for (var index = 0; index < stopTokenIds.Count; index++)
        {
            if (stopTokenIds[index] == tokenId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Selects one greedy output token and decodes ordinary token text without augmenting special-token descriptions.
    /// The prompt count is validated but kept caller-owned so it cannot accidentally become a memory-scaled session cost.
    /// </summary>
    public LlamaGreedyTokenResult SelectGreedyToken(int promptTokenCount)
    {
        if (_position == 0)
        {
            throw new System.InvalidOperationException("No token has been evaluated by this session.");
        }
        // The prompt count must fit within the evaluated positions. It is only echoed into the
        // result, never stored.
        if (promptTokenCount <= 0 || promptTokenCount > _position)
        {
            throw new System.ArgumentOutOfRangeException(nameof(promptTokenCount));
        }

        // Picks from the last step's logits without running the model or changing the position.
        var tokenId = GreedySampler.Select(_logits);
        _singleToken[0] = tokenId;
        // Without a tokenizer the text is empty. With one, special tokens are kept and rendered as
        // text instead of being removed.
        var tokenText = _tokenizer is null
            ? string.Empty
            : _tokenizer.Decode(
                _singleToken,
                new DetokenizationOptions
                {
                    RemoveSpecialTokens = false,
                    UnparseSpecialTokens = true,
                    CleanSpaces = false,
                });
        // Position reports the index of the last evaluated token, for example 1 after a two-token
        // prompt.
        return new LlamaGreedyTokenResult
        {
            TokenId = tokenId,
            TokenText = tokenText,
            PromptTokenCount = promptTokenCount,
            Position = _position - 1,
            SelectedLogit = _logits[tokenId],
        };
    }

    private void RunLayer(int layerIndex, ILlamaLayerWeightSource layer)
    {
        var headSize = _config.EmbeddingLength / _config.AttentionHeadCount;

        // Attention sublayer: every head first computes its own scores, probabilities, and value sum. Only the
        // completed head vector crosses the output-projection boundary.
        layer.AttentionNorm.CopyTo(_normalizationWeights);
        ReferenceCpuKernels.RmsNorm(_hidden, _normalizationWeights, _normalized, _config.RmsNormEpsilon);
        layer.AttentionQuery.Multiply(_normalized, _query);
        layer.AttentionKey.Multiply(_normalized, _key);
        layer.AttentionValue.Multiply(_normalized, _value);
        ApplyRopeToHeads(_query, _config.AttentionHeadCount, headSize);
        // Only the key heads are rotated along with the queries, and the values stay unrotated.
        ApplyRopeToHeads(_key, _config.AttentionKeyValueHeadCount, headSize);
        // The key and value are cached before attention, so the current token attends to itself.
        _kvCache.Write(layerIndex, _position, _key, _value);
        ComputeGroupedQueryAttention(layerIndex, headSize);
        layer.AttentionOutput.Multiply(_attention, _projection);
        // Residual add: the attention result is added onto the stream rather than replacing it.
        AddInPlace(_hidden, _projection);

        // Feed-forward sublayer.
        layer.FeedForwardNorm.CopyTo(_normalizationWeights);
        ReferenceCpuKernels.RmsNorm(
            _hidden,
            _normalizationWeights,
            _feedForwardNormalized,
            _config.RmsNormEpsilon);
        layer.FeedForwardGate.Multiply(_feedForwardNormalized, _gate);
        layer.FeedForwardUp.Multiply(_feedForwardNormalized, _up);
        // The gated activation of the two projections feeds the down projection, whose output is
        // added back below.
        LlamaSwiGluReference.Apply(_gate, _up, _activated);
        layer.FeedForwardDown.Multiply(_activated, _feedForwardOutput);
        AddInPlace(_hidden, _feedForwardOutput);
    }

    private void ComputeGroupedQueryAttention(int layerIndex, int headSize)
    {
        _attention.AsSpan().Clear();
        // Covers positions 0.._position inclusive, which makes attention causal because later
        // slots have not been written yet.
        var tokenCount = _position + 1;
        var scale = MathF.Sqrt(headSize);

        for (var queryHead = 0; queryHead < _config.AttentionHeadCount; queryHead++)
        {
            // Several query heads may share one cached key/value head. With the fixture's 2 query
            // heads and 1 key/value head, both read head 0.
            var keyValueHead = GroupedQueryAttentionMap.MapHead(
                queryHead,
                _config.AttentionHeadCount,
                _config.AttentionKeyValueHeadCount);
            var query = _query.AsSpan(queryHead * headSize, headSize);
            // Reuses the front of the shared score buffer for each query head in turn.
            var scores = _scores.AsSpan(0, tokenCount);
            for (var token = 0; token < tokenCount; token++)
            {
                scores[token] = VectorMath.Dot(query, _kvCache.GetKey(layerIndex, token, keyValueHead)) / scale;
            }

            // Turns the scaled dot products into weights for the value sum.
            ReferenceCpuKernels.Softmax(scores);
            var destination = _attention.AsSpan(queryHead * headSize, headSize);
            destination.Clear();
            for (var token = 0; token < tokenCount; token++)
            {
                var value = _kvCache.GetValue(layerIndex, token, keyValueHead);
                var probability = scores[token];
                for (var index = 0; index < headSize; index++)
                {
                    destination[index] += probability * value[index];
                }
            }
        }
    }

    private void ApplyRopeToHeads(float[] vector, int headCount, int headSize)
    {
        // RoPE covers at most one head and an even count. Example: a count of 5 with head size 4
        // is cut to 4, and 3 becomes 2. A count of zero means no rotation.
        var ropeDimensions = System.Math.Min(_config.RopeDimensionCount, headSize);
        ropeDimensions -= ropeDimensions % 2;
        if (ropeDimensions <= 0)
        {
            return;
        }

        for (var head = 0; head < headCount; head++)
        {
            ApplyRope(
                vector.AsSpan(head * headSize, headSize),
                ropeDimensions,
                _position,
                _config.RopeFrequencyBase);
        }
    }

    private static void ApplyRope(
        System.Span<float> values,
        int ropeDimensions,
        int position,
        float frequencyBase)
    {
        for (var index = 0; index < ropeDimensions; index += 2)
        {
            // Each adjacent pair (index, index+1) is rotated by the angle
            // position·base^(−index/ropeDimensions). With 2 dimensions the only pair's angle
            // equals the position, and position 0 leaves the values unchanged.
            var inverseFrequency = 1f / MathF.Pow(frequencyBase, index / (float)ropeDimensions);
            var angle = position * inverseFrequency;
            var cosine = MathF.Cos(angle);
            var sine = MathF.Sin(angle);
            var first = values[index];
            var second = values[index + 1];
            // A 2D rotation. Both originals are read first so that the second output uses the
            // unrotated first value.
            values[index] = first * cosine - second * sine;
            values[index + 1] = first * sine + second * cosine;
        }
    }

    private static void AddInPlace(System.Span<float> destination, System.ReadOnlySpan<float> source)
    {
        // A mismatch throws rather than adding only the shared prefix.
        if (destination.Length != source.Length)
        {
            throw new System.ArgumentException("Residual vectors must have equal lengths.", nameof(source));
        }

        for (var index = 0; index < destination.Length; index++)
        {
            destination[index] += source[index];
        }
    }
}

/// <summary>
/// Small deterministic source bundle for plan validation and repeatable unit tests.
/// An optional tokenizer may be supplied without reading a complete model file.
/// </summary>
public sealed class LlamaReferenceFixture
{
    [Display(Name = "Configuration")]
    public LlamaModelConfig Configuration { get; init; } = new();

    [Display(Name = "Weights")]
    public LlamaReferenceModelWeights Weights { get; init; } = new();

    [Display(Name = "Prompt Tokens")]
    public IReadOnlyList<int> PromptTokenIds { get; init; } = System.Array.Empty<int>();

    [Display(Name = "Tokenizer")]
    public IGgufTokenizer? Tokenizer { get; init; }

    public LlamaReferenceSession CreateSession()
    {
        return new LlamaReferenceSession(Configuration, Weights, Tokenizer);
    }
}

public static class LlamaReferenceFixtureFactory
{
    /// <summary>
    /// Builds a tiny model whose numbers are all written inline, so every call returns the same
    /// values.
    /// </summary>
    public static LlamaReferenceFixture CreateDeterministic()
    {
        // Embedding 4 with 2 query heads gives head size 2. One key/value head makes the key and
        // value vectors 2 long, and a RoPE count of 2 rotates one pair per head.
        var configuration = new LlamaModelConfig
        {
            Architecture = "llama",
            EmbeddingLength = 4,
            BlockCount = 1,
            FeedForwardLength = 6,
            AttentionHeadCount = 2,
            AttentionKeyValueHeadCount = 1,
            ContextLength = 8,
            VocabularySize = 5,
            RopeDimensionCount = 2,
            RopeFrequencyBase = 10000f,
            RmsNormEpsilon = 0.00001f,
        };
        // Key and value hold 8 values each, taken as 2 rows of 4 that map the 4-wide normalized
        // vector to the 2-wide key/value vector. The key picks the first two components and the
        // value the last two. The gate and up matrices are 6 by 4 for the feed-forward length of
        // 6, and the down matrix is 4 by 6.
        var layer = new LlamaReferenceLayerWeights
        {
            AttentionNorm = Ones(4),
            AttentionQuery = Identity(4),
            AttentionKey =
            [
                1, 0, 0, 0,
                0, 1, 0, 0,
            ],
            AttentionValue =
            [
                0, 0, 1, 0,
                0, 0, 0, 1,
            ],
            AttentionOutput = Identity(4),
            FeedForwardNorm = Ones(4),
            FeedForwardGate =
            [
                0.5f, 0, 0, 0,
                0, 0.5f, 0, 0,
                0, 0, 0.5f, 0,
                0, 0, 0, 0.5f,
                0.25f, 0.25f, 0, 0,
                0, 0, 0.25f, 0.25f,
            ],
            FeedForwardUp =
            [
                1, 0, 0, 0,
                0, 1, 0, 0,
                0, 0, 1, 0,
                0, 0, 0, 1,
                0.5f, 0.5f, 0, 0,
                0, 0, 0.5f, 0.5f,
            ],
            FeedForwardDown =
            [
                0.2f, 0, 0, 0, 0.1f, 0,
                0, 0.2f, 0, 0, 0.1f, 0,
                0, 0, 0.2f, 0, 0, 0.1f,
                0, 0, 0, 0.2f, 0, 0.1f,
            ],
        };
        // Five embedding rows, one per vocabulary id, where token 4 is 0.5 in every component. The
        // last output row scales all four normalized components by 0.6.
        var weights = new LlamaReferenceModelWeights
        {
            TokenEmbeddings =
            [
                1, 0, 0, 0,
                0, 1, 0, 0,
                0, 0, 1, 0,
                0, 0, 0, 1,
                0.5f, 0.5f, 0.5f, 0.5f,
            ],
            Layers = [layer],
            OutputNorm = Ones(4),
            OutputProjection =
            [
                1, 0, 0, 0,
                0, 1, 0, 0,
                0, 0, 1, 0,
                0, 0, 0, 1,
                0.6f, 0.6f, 0.6f, 0.6f,
            ],
        };
        // The token texts line up with the five vocabulary ids, and id 0 is the unknown token.
        var tokenizerMetadata = new GgufTokenizerMetadata
        {
            TokenizerModel = "llama",
            Tokens =
            [
                new GgufToken { TokenId = 0, Text = "<unk>", Type = GgufTokenType.Unknown },
                new GgufToken { TokenId = 1, Text = "A", Type = GgufTokenType.Normal },
                new GgufToken { TokenId = 2, Text = "B", Type = GgufTokenType.Normal },
                new GgufToken { TokenId = 3, Text = "C", Type = GgufTokenType.Normal },
                new GgufToken { TokenId = 4, Text = "D", Type = GgufTokenType.Normal },
            ],
            SpecialTokens = new GgufSpecialTokenMap
            {
                UnknownTokenId = 0,
            },
            AddBos = false,
            AddEos = false,
            AddSpacePrefix = false,
            EscapeWhitespaces = false,
        };

        // The prompt [1, 2] uses two ids inside the five-token vocabulary.
        return new LlamaReferenceFixture
        {
            Configuration = configuration,
            Weights = weights,
            Tokenizer = new MetadataDrivenGgufTokenizer(tokenizerMetadata),
            PromptTokenIds = [1, 2],
        };
    }

    private static float[] Identity(int size)
    {
        // Diagonal entries sit at index*size+index, so size 4 sets indices 0, 5, 10 and 15.
        var result = new float[checked(size * size)];
        for (var index = 0; index < size; index++)
        {
            result[index * size + index] = 1f;
        }
        return result;
    }

    private static float[] Ones(int length)
    {
        // Used as norm weights of 1 for every component.
        return Enumerable.Repeat(1f, length).ToArray();
    }
}
