/*
 * Filters a UTF-8 byte stream against a set of stop sequences, holding back bytes that could still
 * begin a stop and releasing the rest as visible output. Callers feed chunks through Append until
 * a result carries a matched stop, then call Complete at end of stream to flush any held bytes.
 * After a match, Append throws and Complete returns nothing. Stops with identical bytes are
 * merged, and longer stops are tried first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace SOLVELIA.LmRuntime.Sampling;

public sealed class StopSequenceMatcher
{
    /// <summary>
    /// Each stop's original text paired with its UTF-8 bytes; the text is what a match result
    /// reports.
    /// </summary>
    private readonly (string normalized, byte[] bytes)[] _stops;
    /// <summary>
    /// Bytes received but not yet released, kept because they still form the start of some stop.
    /// </summary>
    private readonly List<byte> _pending = [];
    private readonly bool _includeMatchedBytes;
    private bool _completed;

    public StopSequenceMatcher(
        IEnumerable<string> stopSequences,
        bool includeMatchedBytes = false)
    {
        ArgumentNullException.ThrowIfNull(stopSequences);
        // Sorting longest first means that when several stops end at the same byte, the longest
        // wins: with stops "end" and "nd", pending "end" reports "end".
        _stops = stopSequences
            .Select(static text => string.IsNullOrEmpty(text)
                ? throw new ArgumentException(
                    "Stop sequences must be non-empty.",
                    nameof(stopSequences))
                : (text, bytes: System.Text.Encoding.UTF8.GetBytes(text)))
            .DistinctBy(static item => Convert.ToHexString(item.bytes), StringComparer.Ordinal)
            .OrderByDescending(static item => item.bytes.Length)
            .ThenBy(static item => item.text, StringComparer.Ordinal)
            .ToArray();
        _includeMatchedBytes = includeMatchedBytes;
    }

    [Display(Name = "Maximum Retained Bytes")]
    public int MaximumRetainedBytes
    {
        // Held bytes never exceed this between calls, since a full-length prefix would already
        // have matched.
        get => _stops.Length > 0 ? _stops.Max(static item => item.bytes.Length) : 0;
    }

    [Display(Name = "Retained Byte Count")]
    public int RetainedByteCount
    {
        get => _pending.Count;
    }

    public StopSequenceMatchResult Append(
        ReadOnlySpan<byte> bytes)
    {
        if (_completed)
            throw new InvalidOperationException(
                "The stop-sequence matcher is already complete.");
        // With no stops, input passes straight through and nothing is ever held.
        if (_stops.Length == 0)
            return new StopSequenceMatchResult
            {
                VisibleBytes = bytes.ToArray()
            };

        var visible = new List<byte>(bytes.Length);
        foreach (var value in bytes)
        {
            _pending.Add(value);
            // A stop matches when the tail of the pending bytes equals it.
            var match = _stops.FirstOrDefault(item =>
                item.bytes.Length <= _pending.Count &&
                _pending.Skip(_pending.Count - item.bytes.Length).SequenceEqual(item.bytes));
            if (match.bytes is not null)
            {
                _completed = true;
                // Held bytes before the stop are released, and the stop itself is too when
                // requested. Input bytes after the match in this chunk are dropped.
                visible.AddRange(_pending.Take(_includeMatchedBytes
                    ? _pending.Count
                    : _pending.Count - match.bytes.Length));
                _pending.Clear();
                return new StopSequenceMatchResult
                {
                    VisibleBytes = visible.ToArray(),
                    MatchedStopSequence = match.normalized
                };
            }

            // Without a match, this trims pending until it is again the start of some stop.
            ReleaseImpossiblePrefix(visible);
        }

        return new StopSequenceMatchResult
        {
            VisibleBytes = visible.ToArray()
        };
    }

    /// <summary>
    /// Flushes held bytes that never completed a stop, and only does so once.
    /// </summary>
    public byte[] Complete()
    {
        if (_completed)
            return [];
        _completed = true;
        var result = _pending.ToArray();
        _pending.Clear();
        return result;
    }

    /// <summary>
    /// Moves bytes from the front until the rest is a prefix of some stop or empty. With stop "abc"
    /// and pending "aba", "a" and "b" are released and "a" is kept.
    /// </summary>
    private void ReleaseImpossiblePrefix(List<byte> visible)
    {
        while (_pending.Count > 0 &&
               !_stops.Any(stop => IsPrefix(_pending, stop.bytes)))
        {
            visible.Add(_pending[0]);
            _pending.RemoveAt(0);
        }
    }

    /// <summary>
    /// An empty prefix always matches.
    /// </summary>
    private static bool IsPrefix(
        IReadOnlyList<byte> prefix,
        IReadOnlyList<byte> value)
    {
        if (prefix.Count > value.Count)
            return false;
        for (var i = 0; i < prefix.Count; i++)
            if (prefix[i] != value[i])
                return false;
        return true;
    }
}
