/*
 * Runs one greedy text generation at a time over an underlying mapped Llama session, with a lock
 * that guards an active-operation flag and a disposed flag. A request is validated and its stop
 * tokens copied before BeginOperation claims the session. The underlying GenerateGreedy then fills
 * a fixed token buffer and a pooled logit buffer. Its reported counts, token IDs, final logit and
 * stop reason are checked against the request, the vocabulary and the context length before text
 * is decoded. An optional observer is wrapped so each streamed token is checked and recorded, and
 * the record must match the final result.
 */
using System.Buffers;
using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Models.Llama;
using SOLVELIA.LmRuntime.Tokenization;

namespace SOLVELIA.LmRuntime.GaldeVo;

/// <summary>
/// Stateful local GGUF-to-Llama inference session. Direct session use tokenizes the supplied
/// prompt unchanged. Callers receive generated token IDs and decoded text only after each completed greedy run.
/// </summary>
public sealed class LocalGgufSession : IDisposable
{
    private readonly LocalGgufModel _model;
    private readonly LlamaMappedReferenceSession _session;
    /// <summary>
    /// Guards _activeOperation and _disposed; every read or write of either flag takes this lock.
    /// </summary>
    private readonly object _lifecycleGate = new();
    /// <summary>
    /// Set by BeginOperation and cleared by EndOperation; while true, Position, Reset, Dispose and
    /// a second generation all throw instead of touching the underlying session.
    /// </summary>
    private bool _activeOperation;
    private bool _disposed;

    internal LocalGgufSession(
        LocalGgufModel model,
        LlamaMappedReferenceSession session,
        string sessionId,
        LocalSolveliaRuntimeContextEvidence solveliaRuntimeContextEvidence)
    {
        // The session takes no ownership checks of its own; it relies on the model for disposal
        // state, limits, vocabulary and decoding.
        _model = model ?? throw new ArgumentNullException(nameof(model));
        _session = session ?? throw new ArgumentNullException(nameof(session));
        ArgumentException.ThrowIfNullOrWhiteSpace(sessionId);
        SessionId = sessionId;
        SolveliaRuntimeContextEvidence = solveliaRuntimeContextEvidence
            ?? throw new ArgumentNullException(nameof(solveliaRuntimeContextEvidence));
    }

    [Display(Name = "Session")]
    public string SessionId { get; }

    [Display(Name = "SOLVELIA Runtime Context Evidence")]
    public LocalSolveliaRuntimeContextEvidence SolveliaRuntimeContextEvidence { get; }

    /// <summary>Reads coordinated session state; returns the current sequence position of the underlying session.</summary>
    [Display(Name = "Position")]
    public int Position
    {
        get
        {
            // Disposal, the active flag and model disposal are all checked under the lock, so the
            // position is never read while a generation on this session is in progress.
            lock (_lifecycleGate)
            {
                ThrowIfDisposedNoLock();
                if (_activeOperation)
                {
                    throw new InvalidOperationException(
                        "The session position is unavailable while generation is active.");
                }
                _model.ThrowIfDisposed();
                return _session.Position;
            }
        }
    }

    /// <summary>Reads whether this session has reached its coordinated disposed state.</summary>
    [Display(Name = "Is Disposed")]
    public bool IsDisposed
    {
        // Read under the lock so a caller sees the flag only after Dispose has finished the
        // underlying session dispose.
        get { lock (_lifecycleGate) { return _disposed; } }
    }

    /// <summary>Validates, copies and executes one bounded greedy generation operation.</summary>
    public LocalGgufGenerationResult GenerateGreedy(
        LocalGgufGenerationRequest request,
        CancellationToken cancellationToken = default)
    {
        // A null observer means no observation buffer is allocated and no per-token checks are
        // wrapped around the underlying generation.
        return GenerateGreedyCore(request, tokenObserver: null, cancellationToken);
    }

    /// <summary>
    /// Executes one bounded greedy generation while invoking the observer synchronously from the active
    /// generation thread after each selected token. The observer must not call methods on this session.
    /// Its exceptions are propagated without returning a partial result or mutating the source request.
    /// </summary>
    public LocalGgufGenerationResult GenerateGreedy(
        LocalGgufGenerationRequest request,
        Action<LocalGgufGeneratedToken> tokenObserver,
        CancellationToken cancellationToken = default)
    {
        // Rejecting null here keeps this overload from silently falling into the observer-less
        // path.
        ArgumentNullException.ThrowIfNull(tokenObserver);
        return GenerateGreedyCore(request, tokenObserver, cancellationToken);
    }

    private LocalGgufGenerationResult GenerateGreedyCore(
        LocalGgufGenerationRequest request,
        Action<LocalGgufGeneratedToken>? tokenObserver,
        CancellationToken cancellationToken)
    {
        // Validation and the stop-token copy happen before the session is claimed, so a bad
        // request throws without touching the active flag, and later changes to the caller's list
        // cannot affect this run.
        int[] stopTokenSnapshot = ValidateAndSnapshotRequest(request);
        // Stays false if BeginOperation throws, so the finally block never clears a flag owned by
        // another operation already running.
        bool operationStarted = false;
        bool success = false;
        float[]? logitBuffer = null;
        int[]? generatedBuffer = null;
        int[]? observationBuffer = null;
        int[]? generatedTokenIds = null;
        int vocabularySize;
        int observedTokenCount = 0;
        // Starts at negative infinity, the same value an empty result must report, so zero
        // observations compare equal to a zero-token result.
        float observedFinalSelectedLogit = float.NegativeInfinity;
        try
        {
            BeginOperation(cancellationToken);
            operationStarted = true;
            // Sized like generatedBuffer, so the observer can record at most MaximumTokens tokens
            // before its bounds check rejects more.
            observationBuffer = tokenObserver is null ? null : new int[request.MaximumTokens];
            generatedBuffer = new int[request.MaximumTokens];
            vocabularySize = _model.GetVocabularySize();
            // The pool may return a longer array; every use below slices exactly vocabularySize
            // elements.
            logitBuffer = ArrayPool<float>.Shared.Rent(vocabularySize);
            LlamaGreedyGenerationOptions generationOptions = new()
            {
                MaximumTokens = request.MaximumTokens,
                EndOfSequenceTokenId = request.EndOfSequenceTokenId ?? _model.GetEndOfSequenceTokenId(),
                StopTokenIds = stopTokenSnapshot,
                ResetSession = request.ResetSession
            };
            TokenizationOptions tokenizationOptions = new()
            {
                AddSpecialTokens = request.AddSpecialTokens,
                ParseSpecialTokens = request.ParseSpecialTokens,
                EmitTrace = request.EmitTokenizerTrace,
                InvalidUtf16Policy = request.InvalidUtf16Policy
            };

            Action<LlamaGeneratedToken>? managedObserver = null;
            if (tokenObserver is not null)
            {
                Action<LocalGgufGeneratedToken> observer = tokenObserver;
                int[] observationTarget = observationBuffer!;
                // The lambda captures observedTokenCount and observedFinalSelectedLogit, so its
                // updates are visible to the validation after generation returns.
                managedObserver = (LlamaGeneratedToken token) =>
                {
                    // Each token's Sequence must equal the count seen so far, so after tokens 0
                    // and 1 the next must be 2; the unsigned compare also rejects any write past
                    // the buffer.
                    if (token.Sequence != observedTokenCount ||
                        (uint)observedTokenCount >= (uint)observationTarget.Length)
                    {
                        throw new InvalidOperationException(
                            "The managed generation observer sequence is not zero-based, contiguous, and bounded by the request.");
                    }
                    // The unsigned cast makes a negative ID fail the same check as one at or above
                    // the vocabulary size.
                    if ((uint)token.TokenId >= (uint)vocabularySize ||
                        float.IsNaN(token.SelectedLogit))
                    {
                        throw new InvalidOperationException(
                            "The managed generation observer reported an invalid token identifier or selected logit.");
                    }

                    LocalGgufGeneratedToken materializedToken = new(
                        token.Sequence,
                        token.TokenId,
                        token.SelectedLogit);
                    // The token is recorded before the caller's observer runs; if the observer
                    // throws, the exception leaves through the finally block and no result is
                    // returned.
                    observationTarget[observedTokenCount] = materializedToken.TokenId;
                    observedFinalSelectedLogit = materializedToken.SelectedLogit;
                    observedTokenCount++;
                    observer(materializedToken);
                };
            }

            // The validation below expects logitBuffer to hold the logits of the final step, since
            // it compares the reported final logit against them.
            LlamaGreedyGenerationResult generation = _session.GenerateGreedy(
                request.Prompt,
                generatedBuffer.AsSpan(),
                logitBuffer.AsSpan(0, vocabularySize),
                generationOptions,
                tokenizationOptions,
                managedObserver,
                cancellationToken);
            // Returns the generated count only after bounds, token content and stop reason have
            // all been checked.
            int acceptedTokenCount = ValidateGenerationResult(
                generation,
                generatedBuffer,
                request.MaximumTokens,
                vocabularySize,
                _model.Metadata.ContextLength,
                generationOptions.EndOfSequenceTokenId,
                stopTokenSnapshot,
                logitBuffer.AsSpan(0, vocabularySize),
                cancellationToken);
            // Only the accepted prefix is copied out; the full working buffer is zeroed in the
            // finally block.
            generatedTokenIds = generatedBuffer.AsSpan(0, acceptedTokenCount).ToArray();

            if (observationBuffer is not null)
            {
                // The streamed observations must match the completed result in count, order and
                // final logit, or the whole run fails.
                ValidateObservedGeneration(
                    observationBuffer.AsSpan(),
                    observedTokenCount,
                    observedFinalSelectedLogit,
                    generatedTokenIds,
                    generation.FinalSelectedLogit);
            }

            // Decoding runs only on the checked token IDs.
            string generatedText = _model.DecodeGenerated(generatedTokenIds, request);
            LocalGgufGenerationResult result = new()
            {
                PromptTokenCount = generation.PromptTokenCount,
                GeneratedTokenIds = Array.AsReadOnly(generatedTokenIds),
                GeneratedText = generatedText,
                StopReason = generation.StopReason,
                Position = generation.Position,
                FinalSelectedLogit = generation.FinalSelectedLogit,
                RuntimeDeviceUseEvidence = LocalGgufRuntimeDeviceUseEvidence.ForManagedCpu()
            };
            // Set just before returning, so the finally block keeps generatedTokenIds only when it
            // has been handed to the result.
            success = true;
            return result;
        }
        finally
        {
            // Scratch arrays are zeroed on every exit path; the pooled logit array is also cleared
            // when it is returned.
            Array.Clear(stopTokenSnapshot);
            // On failure, for example when decoding throws, the copied token IDs never reach a
            // caller and are zeroed.
            if (!success && generatedTokenIds is not null)
            {
                Array.Clear(generatedTokenIds);
            }
            if (generatedBuffer is not null)
            {
                Array.Clear(generatedBuffer);
            }
            if (observationBuffer is not null)
            {
                Array.Clear(observationBuffer);
            }
            if (logitBuffer is not null)
            {
                ArrayPool<float>.Shared.Return(logitBuffer, clearArray: true);
            }
            if (operationStarted)
            {
                // Releases the session only if this call claimed it.
                EndOperation();
            }
        }
    }

    private static int ValidateGenerationResult(
        LlamaGreedyGenerationResult result,
        ReadOnlySpan<int> generatedTokenIds,
        int maximumRequestedTokens,
        int vocabularySize,
        int contextLength,
        int? endOfSequenceTokenId,
        ReadOnlySpan<int> stopTokenIds,
        ReadOnlySpan<float> finalLogits,
        CancellationToken cancellationToken)
    {
        // Checks the validator's own inputs first, so the indexing into generatedTokenIds and
        // finalLogits below stays in range.
        if (maximumRequestedTokens <= 0 ||
            generatedTokenIds.Length < maximumRequestedTokens ||
            vocabularySize <= 0 ||
            finalLogits.Length < vocabularySize ||
            contextLength <= 0)
        {
            throw new InvalidOperationException(
                "The managed generation validation boundary received inconsistent verified model or destination bounds.");
        }
        // The unsigned cast rejects a negative count too: -1 becomes 4294967295, which exceeds any
        // positive maximum.
        if ((uint)result.GeneratedTokenCount > (uint)maximumRequestedTokens)
        {
            throw new InvalidOperationException(
                "The managed generation result reported a token count outside the accepted request bound.");
        }
        // Both values may equal the context length but not exceed it.
        if ((uint)result.PromptTokenCount > (uint)contextLength ||
            (uint)result.Position > (uint)contextLength)
        {
            throw new InvalidOperationException(
                "The managed generation result reported a prompt-token count or sequence position outside the model context.");
        }
        // Rejects stop-reason values cast from integers that name no enum member.
        if (!Enum.IsDefined(typeof(LlamaGenerationStopReason), result.StopReason))
        {
            throw new InvalidOperationException("The managed generation result reported an undefined stop reason.");
        }

        // Content is checked first, because the stop-reason check reads the final token ID and
        // relies on it being in range.
        ValidateGeneratedTokenContent(result, generatedTokenIds, vocabularySize, finalLogits);
        ValidateGenerationStopReason(
            result,
            generatedTokenIds,
            maximumRequestedTokens,
            contextLength,
            endOfSequenceTokenId,
            stopTokenIds,
            cancellationToken);
        return result.GeneratedTokenCount;
    }

    private static void ValidateGeneratedTokenContent(
        LlamaGreedyGenerationResult result,
        ReadOnlySpan<int> generatedTokenIds,
        int vocabularySize,
        ReadOnlySpan<float> finalLogits)
    {
        // Every accepted token must lie in the vocabulary; entries past GeneratedTokenCount are
        // ignored.
        for (int i = 0; i < result.GeneratedTokenCount; i++)
        {
            if ((uint)generatedTokenIds[i] >= (uint)vocabularySize)
            {
                throw new InvalidOperationException(
                    "The managed generation result reported a token identifier outside the verified vocabulary.");
            }
        }

        // An empty result must report negative infinity as its final logit, matching the
        // observer's starting value.
        if (result.GeneratedTokenCount == 0)
        {
            if (!float.IsNegativeInfinity(result.FinalSelectedLogit))
            {
                throw new InvalidOperationException(
                    "The managed generation result reported a final selected logit for an empty token result.");
            }
            return;
        }

        int finalGeneratedTokenId = generatedTokenIds[result.GeneratedTokenCount - 1];
        // Safe to index because the loop above already range-checked this ID.
        float expectedFinalLogit = finalLogits[finalGeneratedTokenId];
        // float.Equals treats NaN as equal to NaN, so NaN is rejected explicitly; otherwise the
        // match is exact.
        if (float.IsNaN(result.FinalSelectedLogit) || !result.FinalSelectedLogit.Equals(expectedFinalLogit))
        {
            throw new InvalidOperationException(
                "The managed generation result final selected logit does not match the final logits vector.");
        }
    }

    private static void ValidateGenerationStopReason(
        LlamaGreedyGenerationResult result,
        ReadOnlySpan<int> generatedTokenIds,
        int maximumRequestedTokens,
        int contextLength,
        int? endOfSequenceTokenId,
        ReadOnlySpan<int> stopTokenIds,
        CancellationToken cancellationToken)
    {
        // Null when nothing was generated, so every final-token match below is false for an empty
        // result.
        int? finalGeneratedTokenId = result.GeneratedTokenCount == 0
            ? null
            : generatedTokenIds[result.GeneratedTokenCount - 1];
        bool finalTokenMatchesEndOfSequence = finalGeneratedTokenId.HasValue &&
            endOfSequenceTokenId == finalGeneratedTokenId.GetValueOrDefault();
        bool finalTokenMatchesStop = finalGeneratedTokenId.HasValue &&
            ContainsTokenId(stopTokenIds, finalGeneratedTokenId.GetValueOrDefault());
        // Every generation stops at either the request bound or the context.
        bool requestedTokenBoundReached = result.GeneratedTokenCount == maximumRequestedTokens;
        // Context capacity counts only when at least one token was produced, the request bound was
        // not hit, and Position sits exactly at the context length: with max 8, 5 tokens and
        // Position 2048 on a 2048 context, this is true.
        bool requestedContextBoundReached = result.GeneratedTokenCount > 0 &&
            result.GeneratedTokenCount < maximumRequestedTokens &&
            result.Position == contextLength;

        // Each stop reason must agree with the final token. End of sequence takes precedence: a
        // final token that is both the end-of-sequence ID and a stop token is valid only as
        // EndOfSequence. Any other reason is rejected.
        bool valid = result.StopReason switch
        {
            LlamaGenerationStopReason.MaximumTokens =>
                !finalTokenMatchesEndOfSequence && !finalTokenMatchesStop && requestedTokenBoundReached,
            LlamaGenerationStopReason.EndOfSequence => finalTokenMatchesEndOfSequence,
            LlamaGenerationStopReason.StopToken => !finalTokenMatchesEndOfSequence && finalTokenMatchesStop,
            LlamaGenerationStopReason.ContextCapacity =>
                !finalTokenMatchesEndOfSequence && !finalTokenMatchesStop &&
                !requestedTokenBoundReached && requestedContextBoundReached,
            LlamaGenerationStopReason.Cancelled =>
                !finalTokenMatchesEndOfSequence &&
                !finalTokenMatchesStop &&
                !requestedTokenBoundReached &&
                result.GeneratedTokenCount < maximumRequestedTokens &&
                cancellationToken.IsCancellationRequested,
            _ => false
        };
        if (!valid)
        {
            throw new InvalidOperationException(
                "The managed generation stop reason is inconsistent with the completed token result.");
        }
    }

    /// <summary>
    /// Linear scan; the list length is capped by MaximumStopTokenCount during request validation.
    /// </summary>
    private static bool ContainsTokenId(ReadOnlySpan<int> tokenIds, int candidateTokenId)
    {
        foreach (int tokenId in tokenIds)
        {
            if (tokenId == candidateTokenId)
            {
                return true;
            }
        }
        return false;
    }

    private static void ValidateObservedGeneration(
        ReadOnlySpan<int> observedTokenIds,
        int observedTokenCount,
        float observedFinalSelectedLogit,
        ReadOnlySpan<int> generatedTokenIds,
        float resultFinalSelectedLogit)
    {
        // Compares only the recorded prefix; with no observations both logits must be negative
        // infinity.
        if (observedTokenCount != generatedTokenIds.Length ||
            !observedTokenIds.Slice(0, observedTokenCount).SequenceEqual(generatedTokenIds) ||
            !observedFinalSelectedLogit.Equals(resultFinalSelectedLogit))
        {
            throw new InvalidOperationException(
                "The ordered generated-token observations do not match the completed managed generation result.");
        }
    }

    /// <summary>Clears accumulated position and activation state without releasing the model-session membership slot.</summary>
    public void Reset()
    {
        // Uses the same guards as Position, so a reset never runs while a generation is using the
        // underlying session.
        lock (_lifecycleGate)
        {
            ThrowIfDisposedNoLock();
            if (_activeOperation)
            {
                throw new InvalidOperationException(
                    "The inference session cannot reset while generation is active.");
            }
            _model.ThrowIfDisposed();
            _session.Reset();
        }
    }

    /// <summary>Idempotently disposes retained session state and releases the model session membership slot.</summary>
    public void Dispose()
    {
        // A second call returns early, but a call during generation throws and leaves the session
        // undisposed.
        lock (_lifecycleGate)
        {
            if (_disposed)
            {
                return;
            }
            if (_activeOperation)
            {
                throw new InvalidOperationException(
                    "The inference session cannot be disposed while generation is active.");
            }
            // _disposed is set only after the underlying dispose returns, so if that dispose
            // throws the session still counts as live.
            _session.Dispose();
            _disposed = true;
        }
        // Called outside the lock, and reached only by the first successful dispose because later
        // calls return early.
        _model.ReleaseSession();
    }

    private int[] ValidateAndSnapshotRequest(LocalGgufGenerationRequest request)
    {
        // Arguments are checked in order: nulls, model disposal, prompt length, token bound, then
        // stop tokens and end-of-sequence ID.
        ArgumentNullException.ThrowIfNull(request);
        ArgumentException.ThrowIfNullOrWhiteSpace(request.Prompt);
        ArgumentNullException.ThrowIfNull(request.StopTokenIds);
        _model.ThrowIfDisposed();
        LocalGgufExecutionLimits limits = _model.ExecutionLimits;
        // The limit is counted in UTF-16 code units, as string.Length reports them, not in tokens.
        if (request.Prompt.Length > limits.MaximumPromptCharacters)
        {
            throw new ArgumentOutOfRangeException(nameof(request.Prompt),
                $"Prompt length cannot exceed {limits.MaximumPromptCharacters} UTF-16 code units.");
        }
        if (request.MaximumTokens <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(request.MaximumTokens),
                "MaximumTokens must be positive.");
        }
        // The bound is the smaller of the configured limit and the model context: a limit of 512
        // with a 256 context allows at most 256.
        int effectiveMaximumTokens = Math.Min(
            limits.MaximumGeneratedTokens,
            _model.Metadata.ContextLength);
        if (request.MaximumTokens > effectiveMaximumTokens)
        {
            throw new ArgumentOutOfRangeException(nameof(request.MaximumTokens),
                $"MaximumTokens cannot exceed the effective limit {effectiveMaximumTokens}.");
        }

        int stopTokenCount = request.StopTokenIds.Count;
        if (stopTokenCount > limits.MaximumStopTokenCount)
        {
            throw new ArgumentOutOfRangeException(nameof(request.StopTokenIds),
                $"StopTokenIds cannot contain more than {limits.MaximumStopTokenCount} values.");
        }
        // A private copy, so the caller's list is read exactly once per index.
        int[] snapshot = new int[stopTokenCount];
        try
        {
            int vocabularySize = _model.GetVocabularySize();
            for (int i = 0; i < snapshot.Length; i++)
            {
                int tokenId = request.StopTokenIds[i];
                snapshot[i] = tokenId;
                if ((uint)tokenId >= (uint)vocabularySize)
                {
                    throw new ArgumentException($"StopTokenIds contains out-of-range token {tokenId} at index {i}.",
                        nameof(request.StopTokenIds));
                }
                // Each ID is compared with the earlier entries, so [5, 9, 5] throws at index 2.
                for (int earlier = 0; earlier < i; earlier++)
                {
                    if (snapshot[earlier] == tokenId)
                    {
                        throw new ArgumentException(
                            $"StopTokenIds contains duplicate token {tokenId}.",
                            nameof(request.StopTokenIds));
                    }
                }
            }
            int? eosTokenId = request.EndOfSequenceTokenId;
            // A null ID is allowed here; GenerateGreedyCore then falls back to the model's
            // end-of-sequence ID.
            if (eosTokenId.HasValue && (uint)eosTokenId.GetValueOrDefault() >= (uint)vocabularySize)
            {
                throw new ArgumentException(
                    $"EndOfSequenceTokenId {eosTokenId.GetValueOrDefault()} is outside the model vocabulary.",
                    nameof(request.EndOfSequenceTokenId));
            }
            return snapshot;
        }
        catch
        {
            // A failed snapshot is zeroed before the exception continues.
            Array.Clear(snapshot);
            throw;
        }
    }

    private void BeginOperation(CancellationToken cancellationToken)
    {
        // Cancellation is checked before the lock, so a cancelled token throws without claiming
        // the session.
        cancellationToken.ThrowIfCancellationRequested();
        lock (_lifecycleGate)
        {
            ThrowIfDisposedNoLock();
            if (_activeOperation)
            {
                throw new InvalidOperationException(
                    "The inference session already has an active generation operation.");
            }
            _model.ThrowIfDisposed();
            // Claims the session; the caller must pair this with EndOperation, which
            // GenerateGreedyCore does in its finally block.
            _activeOperation = true;
        }
    }

    private void EndOperation()
    {
        // Skips disposal checks so the flag is always cleared, even if the model was disposed
        // during generation.
        lock (_lifecycleGate)
        {
            _activeOperation = false;
        }
    }

    /// <summary>
    /// Callers must already hold _lifecycleGate.
    /// </summary>
    private void ThrowIfDisposedNoLock()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
    }
}
