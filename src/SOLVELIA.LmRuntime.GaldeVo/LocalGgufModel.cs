/*
 * Wraps a loaded llama model and uses one lock so that tokenizing, decoding, creating sessions and
 * disposal cannot run at the same time. The constructor fixes metadata snapshots and its own copy
 * of the execution limits. Each created session raises a counter and ReleaseSession lowers it.
 * Dispose refuses to release the model while that counter is above zero. Internal helpers give
 * session code the vocabulary size, the end-of-sequence id and generated-text decoding, each
 * checking disposal first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Models.Llama;
using SOLVELIA.LmRuntime.Tokenization;

namespace SOLVELIA.LmRuntime.GaldeVo;

/// <summary>
/// Represents an isolated verified local GGUF model evaluation runtime.
/// </summary>
public sealed class LocalGgufModel : IDisposable
{
    /// <summary>
    /// Owned by this instance and disposed only in Dispose, once no sessions remain.
    /// </summary>
    private readonly LlamaMappedModel _model;

    /// <summary>
    /// Guards _activeSessionCount and _disposed, and is also held around tokenizer calls in
    /// Tokenize and Decode so Dispose waits for a call already in progress.
    /// </summary>
    private readonly object _lifecycleGate = new();

    /// <summary>
    /// Sessions created and not yet released; ReleaseSession throws rather than letting this drop
    /// below zero.
    /// </summary>
    private int _activeSessionCount;

    /// <summary>
    /// Set only after the model has been disposed, and read only while holding _lifecycleGate.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Validates every argument before building anything, so a bad argument leaves no half-built
    /// object.
    /// </summary>
    internal LocalGgufModel(
        LocalGgufRuntimeScope scope,
        LlamaMappedModel model,
        string verifiedSha256,
        long modelByteCount,
        IReadOnlyList<LocalGgufAssociatedArtifactIdentity> associatedArtifacts,
        LocalGgufExecutionLimits executionLimits)
    {
        Scope = scope ?? throw new ArgumentNullException(nameof(scope));
        _model = model ?? throw new ArgumentNullException(nameof(model));

        ArgumentException.ThrowIfNullOrWhiteSpace(
            verifiedSha256,
            nameof(verifiedSha256));

        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(
            modelByteCount,
            nameof(modelByteCount));

        ArgumentNullException.ThrowIfNull(
            associatedArtifacts,
            nameof(associatedArtifacts));

        ArgumentNullException.ThrowIfNull(
            executionLimits,
            nameof(executionLimits));

        Metadata = CreateModelMetadata(
            model,
            verifiedSha256,
            modelByteCount,
            associatedArtifacts);

        TokenizerMetadata = CreateTokenizerMetadata(
            model.TokenizerMetadata);

        // The three limit values are copied into a fresh instance, so this model does not keep a
        // reference to the caller's limits object.
        ExecutionLimits = new LocalGgufExecutionLimits
        {
            MaximumPromptCharacters =
                executionLimits.MaximumPromptCharacters,

            MaximumGeneratedTokens =
                executionLimits.MaximumGeneratedTokens,

            MaximumStopTokenCount =
                executionLimits.MaximumStopTokenCount
        };
    }

    [Display(Name = "Scope")]
    public LocalGgufRuntimeScope Scope { get; }

    [Display(Name = "Metadata")]
    public LocalGgufModelMetadata Metadata { get; }

    [Display(Name = "Tokenizer Metadata")]
    public LocalGgufTokenizerMetadata TokenizerMetadata { get; }

    [Display(Name = "Execution Limits")]
    public LocalGgufExecutionLimits ExecutionLimits { get; }

    [Display(Name = "Active Session Count")]
    public int ActiveSessionCount
    {
        // Reading under the lock gives a value consistent with concurrent session creation and
        // release.
        get
        {
            lock (_lifecycleGate)
            {
                return _activeSessionCount;
            }
        }
    }

    [Display(Name = "Is Disposed")]
    public bool IsDisposed
    {
        get
        {
            lock (_lifecycleGate)
            {
                return _disposed;
            }
        }
    }

    /// <summary>
    /// Tokenizes text using the loaded model vocabulary and metadata contract.
    /// </summary>
    /// <param name="text">The text to tokenize.</param>
    /// <param name="options">The optional tokenization options.</param>
    /// <returns>The native tokenization result.</returns>
    public TokenizationResult Tokenize(
        string text,
        TokenizationOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(text, nameof(text));

        // Length is counted in UTF-16 code units and checked before taking the lock. For example,
        // with a limit of 4096, a 4097-character string throws without reaching the tokenizer.
        if (text.Length > ExecutionLimits.MaximumPromptCharacters)
        {
            throw new ArgumentOutOfRangeException(
                nameof(text),
                $"Text length cannot exceed {ExecutionLimits.MaximumPromptCharacters} UTF-16 code units.");
        }

        // Encoding inside the lock serializes tokenizer use and blocks Dispose until the call
        // finishes.
        lock (_lifecycleGate)
        {
            ThrowIfDisposedNoLock();

            var nativeResult = _model.Tokenizer.Encode(
                text,
                options ?? new TokenizationOptions());

            // Token ids and trace are copied into new arrays and wrapped read-only, so the result
            // shares no list with the tokenizer output.
            return new TokenizationResult
            {
                TokenIds = SnapshotReadOnly(
                    nativeResult.TokenIds,
                    nameof(nativeResult.TokenIds)),

                Trace = SnapshotReadOnly(
                    nativeResult.Trace,
                    nameof(nativeResult.Trace))
            };
        }
    }

    /// <summary>
    /// Decodes token identifiers using the loaded model tokenizer.
    /// </summary>
    /// <param name="tokenIds">The token identifiers to decode.</param>
    /// <param name="options">The optional detokenization options.</param>
    /// <returns>The decoded text.</returns>
    public string Decode(
        IReadOnlyList<int> tokenIds,
        MetadataDrivenGgufTokenizerDetokenizationOptions? options = null)
    {
        // Validation and copying happen before the lock, so the copy cannot change while decoding.
        int[] tokenIdSnapshot = ValidateAndSnapshotTokenIds(
            tokenIds,
            nameof(tokenIds));

        try
        {
            lock (_lifecycleGate)
            {
                ThrowIfDisposedNoLock();

                options ??= new MetadataDrivenGgufTokenizerDetokenizationOptions();

                return _model.Tokenizer.Decode(
                    tokenIdSnapshot,
                    options);
            }
        }
        finally
        {
            // The snapshot is zeroed whether decoding succeeded or threw.
            Array.Clear(tokenIdSnapshot);
        }
    }

    /// <summary>
    /// Creates an isolated local inference session.
    /// The caller owns the returned session.
    /// </summary>
    public LocalGgufSession CreateSession()
    {
        // A null context is passed on to the validator, which decides the session id and evidence
        // for that case.
        return CreateSessionCore(sessionContext: null);
    }

    /// <summary>
    /// Creates an isolated local inference session with the supplied runtime context.
    /// </summary>
    public LocalGgufSession CreateSession(
        LocalGgufSessionContext sessionContext)
    {
        return CreateSessionCore(sessionContext);
    }

    private LocalGgufSession CreateSessionCore(
        LocalGgufSessionContext? sessionContext)
    {
        // Context validation runs outside the lock, so an invalid context throws before any model
        // state is touched.
        var (sessionId, runtimeContextEvidence) = LocalSolveliaRuntimeContextValidator.ValidateSessionContext(sessionContext);

        lock (_lifecycleGate)
        {
            ThrowIfDisposedNoLock();

            // The reference session is created only after the disposal check, while still holding
            // the lock.
            var referenceSession = _model.CreateReferenceSession();

            // The count is raised before the wrapper is built, and the catch below undoes it, so a
            // failed construction leaves the count unchanged.
            _activeSessionCount++;

            try
            {
                return new LocalGgufSession(
                    this,
                    referenceSession,
                    sessionId,
                    runtimeContextEvidence);
            }
            catch
            {
                // Rolls back the count and frees the reference session, because the caller never
                // receives a session to dispose.
                _activeSessionCount--;
                referenceSession.Dispose();
                throw;
            }
        }
    }

    /// <summary>
    /// Releases the local model runtime after caller-owned sessions have been disposed.
    /// </summary>
    public void Dispose()
    {
        lock (_lifecycleGate)
        {
            // A second Dispose returns quietly.
            if (_disposed)
            {
                return;
            }

            // Throws instead of disposing, which leaves the model fully usable; callers must
            // dispose their sessions first.
            if (_activeSessionCount != 0)
            {
                throw new InvalidOperationException(
                    "The verified model cannot be disposed while caller-owned inference sessions remain active.");
            }

            _model.Dispose();
            // The flag is set only after _model.Dispose returns. If that call throws, _disposed
            // stays false and a later Dispose tries again.
            _disposed = true;
        }
    }

    /// <summary>
    /// Only the disposal check holds the lock; the configuration is read after the lock is
    /// released.
    /// </summary>
    internal int GetVocabularySize()
    {
        ThrowIfDisposed();
        return _model.Configuration.VocabularySize;
    }

    internal int? GetEndOfSequenceTokenId()
    {
        ThrowIfDisposed();
        return _model.TokenizerMetadata.SpecialTokens.EosTokenId;
    }

    /// <summary>
    /// Maps the request's three flags onto DetokenizationOptions. The disposal check takes the
    /// lock, but the decode runs after the lock is released, and these ids get no count or
    /// vocabulary checks.
    /// </summary>
    internal string DecodeGenerated(
        IReadOnlyList<int> tokenIds,
        LocalGgufGenerationRequest request)
    {
        ThrowIfDisposed();

        return _model.Tokenizer.Decode(
            tokenIds,
            new DetokenizationOptions
            {
                RemoveSpecialTokens = request.RemoveSpecialTokens,
                UnparseSpecialTokens = request.UnparseSpecialTokens,
                CleanSpaces = request.CleanSpaces
            });
    }

    private int[] ValidateAndSnapshotTokenIds(
        IReadOnlyList<int> tokenIds,
        string parameterName)
    {
        ArgumentNullException.ThrowIfNull(tokenIds, parameterName);

        // Caps the count at the context length before allocating. With a context of 2048, a list
        // of 2049 ids throws here.
        if (tokenIds.Count > Metadata.ContextLength)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                $"Token identifier count cannot exceed model context capacity {Metadata.ContextLength}.");
        }

        int[] snapshot = new int[tokenIds.Count];

        try
        {
            for (var index = 0; index < snapshot.Length; index++)
            {
                int tokenId = tokenIds[index];
                snapshot[index] = tokenId;

                // The unsigned cast rejects negative and too-large ids in one comparison. With a
                // vocabulary of 32000, -1 becomes 4294967295 and fails, 32000 fails, and 31999
                // passes.
                if ((uint)tokenId >= (uint)Metadata.VocabularySize)
                {
                    throw new ArgumentException(
                        $"Token identifier {tokenId} at index {index} is outside the verified model vocabulary.",
                        parameterName);
                }
            }

            return snapshot;
        }
        catch
        {
            // Zeroes the partly filled snapshot before rethrowing.
            Array.Clear(snapshot);
            throw;
        }
    }

    /// <summary>
    /// Copies the elements into a new array and wraps it in ReadOnlyCollection, so later changes to
    /// the source list are not seen and callers cannot change the copy through the wrapper.
    /// </summary>
    private static IReadOnlyList<T> SnapshotReadOnly<T>(
        IReadOnlyList<T> values,
        string parameterName)
    {
        ArgumentNullException.ThrowIfNull(values, parameterName);

        var snapshot = new T[values.Count];

        for (var index = 0; index < snapshot.Length; index++)
        {
            snapshot[index] = values[index];
        }

        return new ReadOnlyCollection<T>(snapshot);
    }

    /// <summary>
    /// Locking form of the disposal check, for callers that do not already hold _lifecycleGate.
    /// </summary>
    internal void ThrowIfDisposed()
    {
        lock (_lifecycleGate)
        {
            ThrowIfDisposedNoLock();
        }
    }

    internal void ReleaseSession()
    {
        lock (_lifecycleGate)
        {
            // A release with no matching creation throws and leaves the count at zero.
            if (_activeSessionCount <= 0)
            {
                throw new InvalidOperationException(
                    "The verified model session count is already zero.");
            }

            _activeSessionCount--;
        }
    }

    /// <summary>
    /// The caller must already hold _lifecycleGate, or the flag may be read while another thread is
    /// changing it.
    /// </summary>
    private void ThrowIfDisposedNoLock()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
    }

    /// <summary>
    /// Combines the caller-supplied hash and byte count with manifest and configuration values;
    /// only the artifact list is copied element by element.
    /// </summary>
    private static LocalGgufModelMetadata CreateModelMetadata(
        LlamaMappedModel model,
        string verifiedSha256,
        long modelByteCount,
        IReadOnlyList<LocalGgufAssociatedArtifactIdentity> associatedArtifacts)
    {
        return new LocalGgufModelMetadata
        {
            ModelSha256 =
                verifiedSha256,

            ModelByteCount =
                modelByteCount,

            AssociatedArtifacts =
                SnapshotReadOnly(
                    associatedArtifacts,
                    nameof(associatedArtifacts)),

            GgufVersion =
                model.Manifest.GgufVersion,

            Architecture =
                model.Manifest.Architecture,

            ModelName =
                model.Manifest.ModelName,

            Tokenizer =
                model.Manifest.Tokenizer,

            ContextLength =
                model.Configuration.ContextLength,

            VocabularySize =
                model.Configuration.VocabularySize,

            BoundTensorCount =
                model.Manifest.BoundTensorCount,

            StorageSummary =
                model.Manifest.StorageSummary
        };
    }

    /// <summary>
    /// Moves the nested special-token ids up into flat fields beside the tokenizer settings.
    /// </summary>
    private static LocalGgufTokenizerMetadata CreateTokenizerMetadata(
        GgufTokenizerMetadata metadata)
    {
        return new LocalGgufTokenizerMetadata
        {
            TokenizerModel =
                metadata.TokenizerModel,

            PreTokenizer =
                metadata.PreTokenizer,

            VocabularySize =
                metadata.VocabularySize,

            BosTokenId =
                metadata.SpecialTokens.BosTokenId,

            EosTokenId =
                metadata.SpecialTokens.EosTokenId,

            UnknownTokenId =
                metadata.SpecialTokens.UnknownTokenId,

            AddBos =
                metadata.AddBos,

            AddEos =
                metadata.AddEos,

            ChatTemplate =
                metadata.ChatTemplate
        };
    }
}
