/*
 * Formats status text for a local worker stream: one line while the stream is in progress, one for
 * the stream's terminal event, and one after the stream is over. The progress and terminal methods
 * reject events of the wrong shape with ArgumentException. Counts are clamped at zero and printed
 * with the invariant culture.
 */
using System;
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

public static class LocalChatWorkerLiveStatusProjection
{
    public static string CreateProgressSummary(
        LocalModelWorkerStreamEvent streamEvent,
        int tokenEventCount,
        int streamedCharacterCount)
    {
        ArgumentNullException.ThrowIfNull(streamEvent);
        // Only a Progress event that is not terminal is accepted; a terminal Progress event is
        // rejected as well.
        if (streamEvent.Kind != LocalModelWorkerStreamEventKind.Progress || streamEvent.Terminal)
            throw new ArgumentException("A nonterminal worker Progress event is required.", nameof(streamEvent));

        // A null, empty or whitespace-only event content falls back to the fixed preparing
        // message; any other content is trimmed.
        var message = string.IsNullOrWhiteSpace(streamEvent.Content)
            ? "The local worker is still preparing the response."
            : streamEvent.Content.Trim();

        // Negative counts print as zero. For example, tokenEventCount -3 and
        // streamedCharacterCount 42 give "0 token event(s), 42 streamed character(s)."
        return $"Thinking... {message} Follow-up disabled; Cancel Stream is available. {Math.Max(0, tokenEventCount).ToString(CultureInfo.InvariantCulture)} token event(s), {Math.Max(0, streamedCharacterCount).ToString(CultureInfo.InvariantCulture)} streamed character(s).";
    }

    public static string CreateTerminalSummary(
        LocalModelWorkerStreamEvent streamEvent,
        int tokenEventCount,
        int streamedCharacterCount)
    {
        ArgumentNullException.ThrowIfNull(streamEvent);
        // Any terminal event is accepted whatever its kind, and the kind's name is placed in the
        // message.
        if (!streamEvent.Terminal)
            throw new ArgumentException("A terminal worker event is required.", nameof(streamEvent));

        return $"Local worker stream ended with {streamEvent.Kind}; observed {Math.Max(0, tokenEventCount).ToString(CultureInfo.InvariantCulture)} token event(s), {Math.Max(0, streamedCharacterCount).ToString(CultureInfo.InvariantCulture)} streamed character(s).";
    }

    public static string CreatePostStreamStatus(
        LocalModelWorkerStreamEvent? terminalEvent,
        bool cancellationRequested)
    {
        // A cancellation request wins over the event. Even a Completed terminal event reports
        // cancellation when cancellationRequested is true.
        if (cancellationRequested || terminalEvent?.Kind == LocalModelWorkerStreamEventKind.Cancelled)
            return "Generation cancelled. Follow-up is available when the local model is ready.";
        if (terminalEvent?.Kind == LocalModelWorkerStreamEventKind.Completed)
            return "Response complete. Follow-up allowed.";
        // A null event here means no terminal event was seen at all. A non-null event of any kind
        // other than Completed or Cancelled reports an early stop and names that kind.
        return terminalEvent is null
            ? "Local model stream ended without completion evidence. Follow-up is available after the issue is fixed."
            : $"Local model stopped before completing the response ({terminalEvent.Kind}). Follow-up is available after the issue is fixed.";
    }
}
