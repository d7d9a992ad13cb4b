/*
 * Wraps a reference session over a mapped model and checks, before most public members run, that
 * neither the wrapper nor the model has been disposed. Prompts are encoded by the model's
 * tokenizer, and the ids go to the inner session for prefill and greedy selection, or for
 * multi-token generation. DecodeOneGreedy also times tokenization, prefill and selection, measures
 * managed bytes allocated on the calling thread, and bundles these with manifest data. ExportState
 * and RestoreState tie saved session state to the model digest and to the configuration and
 * tokenizer fingerprints, so a snapshot is restored only into a matching model.
 */
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Models.Llama;

public sealed class LlamaMappedReferenceSession : IDisposable
{
    /// <summary>
    /// Supplies tokenizer, configuration, manifest and weight-source data; this wrapper only checks
    /// whether the model is disposed and never disposes it.
    /// </summary>
    private readonly LlamaMappedModel _model;
    /// <summary>
    /// Holds the position and KV cache; each operation here forwards to it after the availability
    /// check.
    /// </summary>
    private readonly LlamaReferenceSession _session;
    /// <summary>
    /// Set only by Dispose; afterwards every member that calls ThrowIfUnavailable throws
    /// ObjectDisposedException.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Neither argument is null-checked, so the code that creates the wrapper must pass a live
    /// model and its session.
    /// </summary>
    internal LlamaMappedReferenceSession(LlamaMappedModel model, LlamaReferenceSession session)
    {
        _model = model;
        _session = session;
    }

    [Display(Name = "Position")]
    public int Position
    {
        get
        {
            ThrowIfUnavailable();
            return _session.Position;
        }
    }

    [Display(Name = "Key Value Cache")]
    public IReferenceKvCache KvCache
    {
        get
        {
            ThrowIfUnavailable();
            return _session.KvCache;
        }
    }

    /// <summary>
    /// Still readable after disposal because it skips the availability check.
    /// </summary>
    [Display(Name = "Is Disposed")]
    public bool IsDisposed => _disposed;

    /// <summary>
    /// This is the same inner Reset that Dispose calls before marking the wrapper disposed.
    /// </summary>
    public void Reset()
    {
        ThrowIfUnavailable();
        _session.Reset();
    }

    /// <summary>
    /// Encodes the prompt, prefills the session with every prompt id, picks the highest-logit
    /// token, and copies the full last logits row into a new array sized to the vocabulary.
    /// </summary>
    public LlamaMappedGreedyTokenResult DecodeOneGreedy(
        string prompt,
        LlamaOneTokenOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(prompt);
        ThrowIfUnavailable();
        // A null options object falls back to defaults.
        options ??= new LlamaOneTokenOptions();

        // The thread's allocation count is read before any work, so the final delta covers
        // tokenization, prefill, selection and the logits buffer.
        var allocationStart = GC.GetAllocatedBytesForCurrentThread();
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        var tokenization = _model.Tokenizer.Encode(prompt, new SOLVELIA.LmRuntime.Tokenization.TokenizationOptions { AddSpecialTokens = options.AddSpecialTokens, ParseSpecialTokens = options.ParseSpecialTokens, EmitTrace = options.EmitTokenizerTrace });
        var tokenizationDuration = stopwatch.Elapsed;
        // Unlike GenerateGreedy, an empty encoding is always rejected here, even when the session
        // already holds earlier state.
        if (tokenization.TokenIds.Count == 0)
        {
            throw new InvalidOperationException("The prompt encoded to an empty token sequence.");
        }

        // Restarting the stopwatch before each phase keeps the three recorded durations separate.
        stopwatch.Restart();
        // ResetSession decides whether earlier session state is discarded before these ids are
        // prefilled.
        _session.Prefill(tokenization.TokenIds, options.ResetSession);
        var prefillDuration = stopwatch.Elapsed;
        stopwatch.Restart();
        // Selection is timed together with the logits copy below, so SelectionDuration includes
        // both.
        var selected = _session.SelectGreedyToken(tokenization.TokenIds.Count);
        var logits = new float[_model.Configuration.VocabularySize];
        _session.CopyLastLogitsTo(logits);
        var selectionDuration = stopwatch.Elapsed;
        // The delta is clamped at zero, so a negative reading never reaches the result.
        var allocationDelta = GC.GetAllocatedBytesForCurrentThread() - allocationStart;
        var managedAllocatedByteCount = Math.Max(0, allocationDelta);

        // Token ids and trace are copied with ToArray. Evidence appends copied-byte, storage,
        // prompt-length and selection markers after the manifest's own entries.
        return new LlamaMappedGreedyTokenResult
        {
            ModelPath = _model.Manifest.ModelPath,
            ModelSha256 = _model.Manifest.ModelSha256,
            ModelName = _model.Manifest.ModelName,
            Architecture = _model.Manifest.Architecture,
            Prompt = prompt,
            PromptTokenIds = tokenization.TokenIds.ToArray(),
            TokenizerTrace = tokenization.Trace.ToArray(),
            TokenId = selected.TokenId,
            TokenText = selected.TokenText,
            SelectedLogit = selected.SelectedLogit,
            Logits = logits,
            StorageSummary = _model.WeightSource.StorageSummary,
            ManagedModelWeightCopiedByteCount = _model.WeightSource.ManagedCopiedByteCount,
            ManagedAllocatedByteCount = managedAllocatedByteCount,
            Position = selected.Position,
            KeyValueCacheTokenCount = _session.KvCache.UsedTokenCount,
            FinishReason = LlamaOneTokenFinishReason.OneTokenCompleted,
            RuntimeMode = _model.Options.RuntimeMode,
            Timings = new LlamaOneTokenTimings
            {
                TokenizationDuration = tokenizationDuration,
                PrefillDuration = prefillDuration,
                SelectionDuration = selectionDuration
            },
            Evidence = _model.Manifest.Evidence
                .Concat([
                    $"managed-model-weight-copied-bytes:{_model.WeightSource.ManagedCopiedByteCount}",
                    $"storage:{_model.WeightSource.StorageSummary}",
                    $"prompt-token-count:{tokenization.TokenIds.Count}",
                    "selection:argmax",
                    "generated-token-count:1"])
                .ToArray()
        };
    }

    /// <summary>
    /// Overload without a per-token observer; it forwards to the full overload with a null
    /// observer.
    /// </summary>
    public LlamaGreedyGenerationResult GenerateGreedy(
        string prompt,
        Span<int> generatedTokenIds,
        Span<float> finalLogits,
        LlamaGreedyGenerationOptions generationOptions,
        SOLVELIA.LmRuntime.Tokenization.TokenizationOptions? tokenizationOptions = null,
        CancellationToken cancellationToken = default)
    {
        return GenerateGreedy(prompt, generatedTokenIds, finalLogits, generationOptions, tokenizationOptions, null, cancellationToken);
    }

    /// <summary>
    /// Encodes the prompt with the given or default tokenizer options and hands the ids, output
    /// spans, options, observer and cancellation token to the inner session. Unlike
    /// DecodeOneGreedy, nothing is timed or measured here.
    /// </summary>
    public LlamaGreedyGenerationResult GenerateGreedy(
        string prompt,
        Span<int> generatedTokenIds,
        Span<float> finalLogits,
        LlamaGreedyGenerationOptions generationOptions,
        SOLVELIA.LmRuntime.Tokenization.TokenizationOptions? tokenizationOptions,
        Action<LlamaGeneratedToken>? tokenObserver,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(prompt);
        ArgumentNullException.ThrowIfNull(generationOptions);
        ThrowIfUnavailable();

        tokenizationOptions ??= new SOLVELIA.LmRuntime.Tokenization.TokenizationOptions();
        var tokenization = _model.Tokenizer.Encode(prompt, tokenizationOptions);
        // An empty encoding is allowed only to continue existing state. It is rejected when a
        // reset is requested or the position is still 0. For example, position 12 with
        // ResetSession false and an empty prompt proceeds with zero new ids.
        if (tokenization.TokenIds.Count == 0 &&
            (generationOptions.ResetSession || _session.Position == 0))
        {
            throw new InvalidOperationException(
                "The prompt encoded to an empty token sequence and no retained session state is available for continuation.");
        }

        return _session.GenerateGreedy(
            tokenization.TokenIds,
            generatedTokenIds,
            finalLogits,
            generationOptions,
            tokenObserver,
            cancellationToken);
    }

    /// <summary>
    /// Captures the inner session state and serializes it with identity fields. The digest comes
    /// from the options first and from the manifest second, while both fingerprints are always
    /// recomputed from the loaded model.
    /// </summary>
    public byte[] ExportState(LlamaSessionPersistenceOptions? options = null)
    {
        ThrowIfUnavailable();
        options ??= new LlamaSessionPersistenceOptions();

        // A whitespace-only digest in the options counts as absent; if the manifest also has none,
        // export throws.
        var modelSha256 = !string.IsNullOrWhiteSpace(options.ModelSha256)
            ? options.ModelSha256
            : _model.Manifest.ModelSha256 ??
              throw new InvalidOperationException("Session export requires a mapped model loaded with ComputeModelSha256=true or an explicit model digest.");
        var configurationFingerprint = ReferenceKvCacheFingerprint.Create(_model.Configuration);
        var tokenizerFingerprint = SOLVELIA.LmRuntime.Tokenization.GgufTokenizerFingerprint.Create(_model.TokenizerMetadata);
        // Caller-supplied fingerprints are only compared, never stored. A mismatch throws, and a
        // blank value is ignored.
        if (!string.IsNullOrWhiteSpace(options.ConfigurationFingerprint) &&
            !string.Equals(options.ConfigurationFingerprint, configurationFingerprint, StringComparison.Ordinal))
        {
            throw new ArgumentException("The supplied configuration fingerprint does not match the mapped model.", nameof(options));
        }

        if (!string.IsNullOrWhiteSpace(options.TokenizerFingerprint) &&
            !string.Equals(options.TokenizerFingerprint, tokenizerFingerprint, StringComparison.Ordinal))
        {
            throw new ArgumentException("The supplied tokenizer fingerprint does not match the mapped model.", nameof(options));
        }

        // A new options object carries the resolved digest and the computed fingerprints and
        // copies the other fields, so the caller's object is left unchanged.
        var normalized = new LlamaSessionPersistenceOptions
        {
            PackageVersion = options.PackageVersion,
            MinimumCompatiblePackageVersion = options.MinimumCompatiblePackageVersion,
            MaximumCompatiblePackageVersion = options.MaximumCompatiblePackageVersion,
            ModelSha256 = modelSha256,
            ConfigurationFingerprint = configurationFingerprint,
            TokenizerFingerprint = tokenizerFingerprint,
            CacheLayoutFingerprint = options.CacheLayoutFingerprint,
            SamplerMode = options.SamplerMode,
            EndOfSequenceTokenId = options.EndOfSequenceTokenId,
            StopTokenIds = options.StopTokenIds,
            GeneratedUtc = options.GeneratedUtc,
            ClaimStatus = options.ClaimStatus,
            MaximumByteCount = options.MaximumByteCount
        };
        return LlamaSessionArtifactSerializer.Serialize(_session.CaptureState(), normalized);
    }

    /// <summary>
    /// Writes the exported bytes to the full path, creating the parent directory first, then parses
    /// the same bytes back so the returned artifact reflects exactly what was written.
    /// </summary>
    public LlamaSessionArtifact SaveState(string path, LlamaSessionPersistenceOptions? options = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        var bytes = ExportState(options);
        var destination = Path.GetFullPath(path);
        // GetDirectoryName returns null for a root path; the fallback is the current directory,
        // which already exists, and CreateDirectory then does nothing.
        Directory.CreateDirectory(Path.GetDirectoryName(destination) ?? Directory.GetCurrentDirectory());
        File.WriteAllBytes(destination, bytes);
        // The byte limit comes from the options, or else 536,870,912 bytes (512 MiB), the same
        // default the restore methods use.
        return LlamaSessionArtifactSerializer.Deserialize(bytes, options?.MaximumByteCount ?? 536_870_912);
    }

    /// <summary>
    /// Parses the bytes under a size limit, then requires the model digest, both fingerprints and
    /// the cache layout name to match exactly. Only then is the session state replaced; on any
    /// mismatch it is left untouched.
    /// </summary>
    public LlamaSessionArtifact RestoreState(
        ReadOnlySpan<byte> bytes,
        int maximumByteCount = 536_870_912)
    {
        ThrowIfUnavailable();
        var artifact = LlamaSessionArtifactSerializer.Deserialize(bytes, maximumByteCount);
        // Unlike export, restore cannot take a digest from the caller, so the manifest must carry
        // one.
        var modelSha256 = _model.Manifest.ModelSha256 ??
            throw new InvalidOperationException("Session restore requires a mapped model loaded with ComputeModelSha256=true.");
        var configurationFingerprint = ReferenceKvCacheFingerprint.Create(_model.Configuration);
        var tokenizerFingerprint = SOLVELIA.LmRuntime.Tokenization.GgufTokenizerFingerprint.Create(_model.TokenizerMetadata);
        // Ordinal comparisons make every match case-sensitive, and the layout name must equal the
        // fixed literal exactly.
        if (!string.Equals(artifact.ModelSha256, modelSha256, StringComparison.Ordinal) ||
            !string.Equals(artifact.ConfigurationFingerprint, configurationFingerprint, StringComparison.Ordinal) ||
            !string.Equals(artifact.TokenizerFingerprint, tokenizerFingerprint, StringComparison.Ordinal) ||
            !string.Equals(artifact.CacheLayoutFingerprint, "contiguous-layer-position-head-v1", StringComparison.Ordinal))
        {
            throw new ArgumentException("Complete session artifact is incompatible with the mapped model, tokenizer, or cache layout.", nameof(bytes));
        }

        _session.RestoreState(artifact.Snapshot);
        return artifact;
    }

    /// <summary>
    /// Reads the whole file into memory before RestoreState applies the byte limit.
    /// </summary>
    public LlamaSessionArtifact LoadState(
        string path,
        int maximumByteCount = 536_870_912)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        return RestoreState(File.ReadAllBytes(Path.GetFullPath(path)), maximumByteCount);
    }

    /// <summary>
    /// Calling it again does nothing. The inner session is reset before the flag is set, so if
    /// Reset throws, the wrapper stays undisposed. The model itself is not disposed.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _session.Reset();
        _disposed = true;
    }

    /// <summary>
    /// Checks the wrapper first and then the model, so each exception names the object that was
    /// disposed.
    /// </summary>
    private void ThrowIfUnavailable()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        ObjectDisposedException.ThrowIf(_model.IsDisposed, _model);
    }
}
