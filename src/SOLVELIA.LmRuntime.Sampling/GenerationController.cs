/*
 * Tracks one completion from the prompt onward. The caller picks a token, then passes its id and
 * decoded bytes to AcceptToken. AcceptToken checks cancellation and the token and context limits,
 * records the token in the shared SamplingState, and screens the bytes for stop tokens and stop
 * sequences. Once a finish reason other than None is set, AcceptToken throws on every further
 * call, and any held-back bytes are collected with CompleteVisibleBytes. State exposes the same
 * history and random generator that LogitProcessor and ProbabilitySampler read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading;

namespace SOLVELIA.LmRuntime.Sampling
{
    /// <summary>
    /// TotalTokens uses checked addition, so a sum past int.MaxValue throws OverflowException
    /// instead of wrapping.
    /// </summary>
    public sealed class GenerationUsage
    {
        /// <summary>
        /// Reports the number of prompt tokens consumed before completion generation begins.
        /// </summary>
        [Display(Name = "Prompt Tokens")]
        public int PromptTokens { get; init; }

        /// <summary>
        /// Reports the number of completion tokens accepted by the controller.
        /// </summary>
        [Display(Name = "Completion Tokens")]
        public int CompletionTokens { get; init; }

        /// <summary>
        /// Reports deterministic token accounting without estimating provider-specific pricing.
        /// </summary>
        [Display(Name = "Total Tokens")]
        public int TotalTokens => checked(PromptTokens + CompletionTokens);
    }

    /// <summary>
    /// A step can report a finish reason while TokenAccepted is true, for example when the accepted
    /// token reached the generated-token limit.
    /// </summary>
    public sealed class GenerationStepResult
    {
        /// <summary>
        /// Reports whether the token was appended to the generated history.
        /// </summary>
        [Display(Name = "Token Accepted")]
        public bool TokenAccepted { get; init; }

        /// <summary>
        /// Reports the deterministic reason generation should stop after this step.
        /// </summary>
        [Display(Name = "Finish Reason")]
        public GenerationFinishReason FinishReason { get; init; }

        /// <summary>
        /// Supplies visible token bytes after removing any matched stop sequence.
        /// </summary>
        [Display(Name = "Visible Bytes")]
        public byte[] VisibleBytes { get; init; } = Array.Empty<byte>();
    }

    public sealed class GenerationController
    {
        private readonly SamplingOptions _options;
        private readonly SamplingState _state;
        private readonly StopSequenceMatcher _stopMatcher;
        /// <summary>
        /// Fixed at construction; Usage adds it to the recorded token count for the context-limit
        /// checks.
        /// </summary>
        private readonly int _promptTokenCount;
        private readonly int _vocabularySize;
        /// <summary>
        /// Any value other than None ends generation: EnsureActive then rejects further tokens, and
        /// Fail and ObserveCancellation leave an existing reason unchanged.
        /// </summary>
        private GenerationFinishReason _finishReason;
        /// <summary>
        /// An excluded stop token is recorded in _state but not here, so this list can be one
        /// shorter than Usage.CompletionTokens.
        /// </summary>
        private readonly List<int> _outputTokenIds = new();

        public GenerationController(
            int vocabularySize,
            int promptTokenCount,
            SamplingOptions options)
        {
            ArgumentNullException.ThrowIfNull(options);
            ArgumentOutOfRangeException.ThrowIfNegative(promptTokenCount);
            // Options are checked against the vocabulary size before any state is built, so stop
            // token ids and bias keys are known to be in range.
            options.Validate(vocabularySize);

            _options = options;
            _vocabularySize = vocabularySize;
            _state = new SamplingState(options);
            _promptTokenCount = promptTokenCount;
            _stopMatcher = new StopSequenceMatcher(
                options.StopSequences,
                options.IncludeStopSequence);
        }

        [Display(Name = "Sampling State")]
        public SamplingState State => _state;

        [Display(Name = "Output Token IDs")]
        public IReadOnlyList<int> OutputTokenIds => _outputTokenIds;

        [Display(Name = "Finish Reason")]
        public GenerationFinishReason FinishReason => _finishReason;

        /// <summary>
        /// Built fresh on each read from the prompt count and the state's recorded tokens, which
        /// include an excluded stop token.
        /// </summary>
        [Display(Name = "Usage")]
        public GenerationUsage Usage => new()
        {
            PromptTokens = _promptTokenCount,
            CompletionTokens = _state.GeneratedTokenCount
        };

        public GenerationStepResult AcceptToken(
            int tokenId,
            ReadOnlySpan<byte> decodedBytes,
            CancellationToken cancellationToken = default)
        {
            EnsureActive();
            // The unsigned cast rejects negative ids and ids at or above the vocabulary size in
            // one test, since -1 becomes a huge unsigned value.
            if ((uint)tokenId >= (uint)_vocabularySize)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(tokenId),
                    tokenId,
                    "Token identifier is outside the configured vocabulary.");
            }

            // Cancellation and the limit checks run before anything is recorded, so a refused
            // token leaves the state, the output list and the matcher untouched.
            if (cancellationToken.IsCancellationRequested)
            {
                _finishReason = GenerationFinishReason.Cancelled;
                return Result(tokenAccepted: false, [], _finishReason);
            }

            // A prompt of 4096 tokens with the default maximum of 4096 ends on the first call
            // here, with ContextLimit and no token accepted.
            if (Usage.TotalTokens >= _options.MaximumContextTokens)
            {
                _finishReason = GenerationFinishReason.ContextLimit;
                return Result(tokenAccepted: false, [], _finishReason);
            }

            // With MaximumGeneratedTokens of 0, the first call ends here with TokenLimit and no
            // token accepted.
            if (_state.GeneratedTokenCount >= _options.MaximumGeneratedTokens)
            {
                _finishReason = GenerationFinishReason.TokenLimit;
                return Result(tokenAccepted: false, [], _finishReason);
            }

            // Until MinimumGeneratedTokens tokens have been recorded, stop tokens are accepted as
            // ordinary output and the bytes bypass the stop matcher, so no stop sequence can match
            // within them.
            bool earlyStopAllowed =
                _state.GeneratedTokenCount >= _options.MinimumGeneratedTokens;

            if (earlyStopAllowed && _options.StopTokenIds.Contains(tokenId))
            {
                // The stop token counts toward the history and completion usage even when
                // IncludeStopToken keeps it out of the output list.
                _state.RecordToken(tokenId);
                if (_options.IncludeStopToken)
                {
                    _outputTokenIds.Add(tokenId);
                }

                // When the stop token is excluded, the matcher's held bytes are not returned here;
                // CompleteVisibleBytes still releases them because StopToken is not among the
                // reasons it blanks.
                _finishReason = GenerationFinishReason.StopToken;

                // Bytes the matcher still holds came before the stop token, so they go first.
                return Result(
                    _options.IncludeStopToken,
                    _options.IncludeStopToken ? [.. _stopMatcher.Complete(), .. decodedBytes] : [],
                    _finishReason);
            }

            _state.RecordToken(tokenId);
            _outputTokenIds.Add(tokenId);

            byte[] visibleBytes;
            if (earlyStopAllowed)
            {
                // The matcher may hold back trailing bytes that could begin a stop sequence, so
                // the visible bytes can be shorter than decodedBytes.
                StopSequenceMatchResult match = _stopMatcher.Append(decodedBytes);
                visibleBytes = match.VisibleBytes;

                // A stop-sequence match still accepts the token; the IncludeStopSequence flag the
                // matcher was built with decides whether the matched text stays visible.
                if (match.Matched)
                {
                    _finishReason = GenerationFinishReason.StopText;
                    return Result(tokenAccepted: true, visibleBytes, _finishReason);
                }
            }
            else
            {
                visibleBytes = decodedBytes.ToArray();
            }

            // Limits are checked again after recording, so the call that reaches a limit reports
            // it with its token accepted. With a maximum of 2 generated tokens, the second call
            // returns TokenLimit and a third throws.
            if (_state.GeneratedTokenCount >= _options.MaximumGeneratedTokens)
            {
                _finishReason = GenerationFinishReason.TokenLimit;
            }
            else if (Usage.TotalTokens >= _options.MaximumContextTokens)
            {
                _finishReason = GenerationFinishReason.ContextLimit;
            }

            return Result(tokenAccepted: true, visibleBytes, _finishReason);
        }

        /// <summary>
        /// Lets a caller record cancellation between steps without passing a token; an earlier
        /// finish reason is kept and returned.
        /// </summary>
        public GenerationFinishReason ObserveCancellation(
            CancellationToken cancellationToken)
        {
            if (_finishReason == GenerationFinishReason.None &&
                cancellationToken.IsCancellationRequested)
            {
                _finishReason = GenerationFinishReason.Cancelled;
            }

            return _finishReason;
        }

        /// <summary>
        /// The exception is only null-checked and is not stored; an earlier finish reason wins over
        /// ExecutionError.
        /// </summary>
        public GenerationFinishReason Fail(Exception exception)
        {
            ArgumentNullException.ThrowIfNull(exception);
            if (_finishReason == GenerationFinishReason.None)
            {
                _finishReason = GenerationFinishReason.ExecutionError;
            }

            return _finishReason;
        }

        /// <summary>
        /// Flushes bytes the matcher held back. After stop text, cancellation or an execution
        /// error, nothing is returned.
        /// </summary>
        public byte[] CompleteVisibleBytes()
        {
            // Other reasons, such as StopToken or TokenLimit, and a run still at None fall through
            // and release the matcher's held bytes.
            if (_finishReason is GenerationFinishReason.StopText
                or GenerationFinishReason.Cancelled
                or GenerationFinishReason.ExecutionError)
            {
                return [];
            }

            return _stopMatcher.Complete();
        }

        private void EnsureActive()
        {
            if (_finishReason != GenerationFinishReason.None)
            {
                throw new InvalidOperationException(
                    $"Generation already finished with reason '{_finishReason}'.");
            }
        }

        private GenerationStepResult Result(
            bool tokenAccepted,
            byte[] visibleBytes,
            GenerationFinishReason finishReason)
        {
            return new GenerationStepResult
            {
                TokenAccepted = tokenAccepted,
                VisibleBytes = visibleBytes,
                FinishReason = finishReason
            };
        }
    }
}
