/*
 * Encodes text into GGUF token ids by score-driven SentencePiece merging and decodes ids back to
 * text, alongside types that split input around special tokens. EncodeRaw normalizes spaces to ▁,
 * splits the text into code points, repeatedly merges the adjacent pair that forms the
 * best-scoring Normal vocabulary entry, then emits each piece's id or falls back to byte tokens.
 * Decode writes piece text and raw byte values into one UTF-8 buffer. SpecialTokenPartitioner cuts
 * text into raw and token fragments, and TokenizerFragmentContext tells Normalize whether a
 * fragment starts the input or follows a special token.
 */
using System.Buffers;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Text;

namespace SOLVELIA.LmRuntime.Tokenization;

/// <summary>
/// Runtime-owned SentencePiece/BPE vocabulary matcher for GGUF LLaMA-family tokenizers.
/// This uses raw GGUF vocabulary state; no external code is used.
/// </summary>
public sealed class SentencePieceBpeTokenizerEngine : IGgufTokenizerEngine
{
    private readonly GgufTokenizerMetadata _metadata;
    /// <summary>
    /// Every token indexed by id and read only by Decode; ToDictionary throws during construction
    /// if two tokens share an id.
    /// </summary>
    private readonly Dictionary<int, GgufToken> _tokensById;
    /// <summary>
    /// Holds only Normal tokens, grouped by exact text and ordered by best score first, then lowest
    /// id, so index 0 is the entry a lookup resolves to; control, byte and other types are never
    /// produced by a merge or a direct match.
    /// </summary>
    private readonly Dictionary<string, IReadOnlyList<GgufToken>> _tokensByText;
    /// <summary>
    /// Maps each byte value to the lowest id among tokens that parse as &lt;0xHH&gt;, so duplicate
    /// byte tokens resolve the same way every time.
    /// </summary>
    private readonly Dictionary<byte, int> _byteTokenIds;

    public SentencePieceBpeTokenizerEngine(GgufTokenizerMetadata metadata)
    {
        _metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
        _tokensById = metadata.Tokens.ToDictionary(token => token.TokenId);
        _tokensByText = metadata.Tokens
            .Where(token => token.Type == GgufTokenType.Normal)
            .GroupBy(token => token.Text, StringComparer.Ordinal)
            .ToDictionary(group => group.Key, group => (IReadOnlyList<GgufToken>)group.OrderByDescending(token => token.Score).ThenBy(token => token.TokenId).ToArray(), StringComparer.Ordinal);
        _byteTokenIds = metadata.Tokens
            .Select(token => new { Token = token, Value = ParseByteToken(token) })
            .Where(item => item.Value.HasValue)
            .GroupBy(item => item.Value!.Value)
            .ToDictionary(group => group.Key, group => group.Min(item => item.Token.TokenId));
    }

    [Display(Name = "Name")]
    public string Name => "sentencepiece-bpe-gguf-v1";

    /// <summary>
    /// Appends ids for one raw fragment to destination, with one trace entry per merge and per
    /// emitted id when trace is given; an empty fragment adds nothing, not even the space prefix.
    /// </summary>
    public void EncodeRaw(string text, TokenizerFragmentContext context, IList<int> destination, IList<string>? trace)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentNullException.ThrowIfNull(destination);
        if (text.Length == 0)
        {
            return;
        }

        // Splitting by Rune keeps a surrogate pair such as an emoji together as one starting
        // symbol rather than two halves.
        List<string> symbols = Normalize(text, context).EnumerateRunes().Select(rune => rune.ToString()).ToList();
        MergeByVocabularyScore(symbols, trace);
        foreach (string symbol in symbols)
        {
            // A piece with no Normal vocabulary entry, such as an unmerged rare character, goes to
            // byte fallback.
            if (TryResolveToken(symbol, out GgufToken? token) && token is not null)
            {
                destination.Add(token.TokenId);
                trace?.Add($"spm:{token.TokenId}");
            }
            else
            {
                EmitByteFallback(symbol, destination, trace);
            }
        }
    }

    /// <summary>
    /// Ids missing from the vocabulary are skipped without error.
    /// </summary>
    public string Decode(IReadOnlyList<int> tokenIds, DetokenizationOptions options)
    {
        ArgumentNullException.ThrowIfNull(tokenIds);
        ArgumentNullException.ThrowIfNull(options);

        ArrayBufferWriter<byte> utf8 = new();
        foreach (int tokenId in tokenIds)
        {
            if (!_tokensById.TryGetValue(tokenId, out GgufToken? token) || token is null)
            {
                continue;
            }

            // Special types are dropped only when RemoveSpecialTokens is on and
            // UnparseSpecialTokens is off; in every other combination their text is written like a
            // normal piece, with ▁ replaced as well.
            if (token.Type is GgufTokenType.Control or GgufTokenType.UserDefined or GgufTokenType.Unknown && options.RemoveSpecialTokens && !options.UnparseSpecialTokens)
            {
                continue;
            }

            // A byte token contributes its raw byte rather than its <0xHH> text; for example
            // <0xE2>, <0x82> and <0xAC> together decode to one € character.
            if (ParseByteToken(token) is byte value)
            {
                AppendByte(utf8, value);
            }
            else
            {
                // Each ▁ becomes a space, so a piece ▁the yields " the".
                string piece = token.Text.Replace("▁", " ", StringComparison.Ordinal);
                AppendUtf8(utf8, piece);
            }
        }

        // Converting once at the end lets the byte tokens of one character combine; an invalid
        // sequence becomes replacement characters under Encoding.UTF8's default behaviour.
        string decoded = Encoding.UTF8.GetString(utf8.WrittenSpan);
        // TrimStart removes all leading whitespace, including the space produced by an added ▁
        // prefix.
        return options.CleanSpaces ? decoded.TrimStart() : decoded;
    }

    private string Normalize(string text, TokenizerFragmentContext context)
    {
        // When the metadata leaves these flags unset, spaces are escaped as ▁ by default and
        // repeated whitespace is kept.
        bool escapeWhitespaces = _metadata.EscapeWhitespaces ?? true;
        bool removeExtraWhitespaces = _metadata.RemoveExtraWhitespaces ?? false;
        StringBuilder builder = new(text.Length + 1);
        bool previousWhitespace = false;
        foreach (Rune rune in text.EnumerateRunes())
        {
            // Only U+0020 is escaped; tabs and newlines pass through unchanged but still count
            // toward collapsing, so with collapsing on "a \tb" keeps only the first whitespace
            // character and becomes "a▁b".
            if (Rune.IsWhiteSpace(rune))
            {
                if (removeExtraWhitespaces && previousWhitespace)
                {
                    continue;
                }

                builder.Append(rune.Value == ' ' ? (escapeWhitespaces ? "▁" : " ") : rune.ToString());
                previousWhitespace = true;
                continue;
            }

            builder.Append(rune.ToString());
            previousWhitespace = false;
        }

        // The prefix is added only for the first fragment or right after a special token, and
        // never twice; with escaping, "Hi" becomes "▁Hi", while " Hi" already starts with ▁ and
        // stays "▁Hi".
        bool addPrefix = (_metadata.AddSpacePrefix ?? false) && (context.IsFirstFragment || context.PreviousFragmentWasSpecial);
        char prefix = escapeWhitespaces ? '▁' : ' ';
        if (addPrefix && (builder.Length == 0 || builder[0] != prefix))
        {
            builder.Insert(0, prefix);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Each pass scans every adjacent pair and merges only the best one, repeating until no pair
    /// forms a Normal entry, so the cost is quadratic in the symbol count; with scores th=-5 and
    /// he=-3, the symbols t,h,e merge he first, giving t,he.
    /// </summary>
    private void MergeByVocabularyScore(List<string> symbols, IList<string>? trace)
    {
        while (symbols.Count > 1)
        {
            int bestIndex = -1;
            float bestScore = float.NegativeInfinity;
            int bestTokenId = int.MaxValue;
            string? bestText = null;
            for (int index = 0; index < symbols.Count - 1; index++)
            {
                string candidate = symbols[index] + symbols[index + 1];
                if (!TryResolveToken(candidate, out GgufToken? token) || token is null)
                {
                    continue;
                }

                // A higher score wins; equal scores go to the lower token id, and for the same
                // token the leftmost pair is kept because later equal pairs do not replace it.
                if (token.Score > bestScore || (token.Score == bestScore && token.TokenId < bestTokenId) || (token.Score == bestScore && token.TokenId == bestTokenId && index < bestIndex))
                {
                    bestIndex = index;
                    bestScore = token.Score;
                    bestTokenId = token.TokenId;
                    bestText = candidate;
                }
            }

            if (bestIndex < 0 || bestText is null)
            {
                break;
            }

            // The index is recorded before the list shifts, so it refers to the symbol positions
            // of this pass.
            trace?.Add($"spm-merge:{bestIndex}:{bestTokenId}");
            // Replacing the left symbol and removing the right one shortens the list by one each
            // pass, so the loop always ends.
            symbols[bestIndex] = bestText;
            symbols.RemoveAt(bestIndex + 1);
        }
    }

    /// <summary>
    /// Resolves to the highest-scoring Normal token with exactly this text, then the lowest id, by
    /// relying on the order fixed at construction.
    /// </summary>
    private bool TryResolveToken(string text, out GgufToken? token)
    {
        if (_tokensByText.TryGetValue(text, out IReadOnlyList<GgufToken>? tokens) && tokens.Count > 0)
        {
            token = tokens[0];
            return true;
        }

        token = null;
        return false;
    }

    /// <summary>
    /// Each UTF-8 byte of the piece becomes its byte token, or the unknown id when that byte has no
    /// token; "é" (C3 A9), for example, yields two ids. A byte with neither a byte token nor an
    /// unknown id produces no id.
    /// </summary>
    private void EmitByteFallback(string symbol, IList<int> destination, IList<string>? trace)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(symbol);
        bool emitted = false;
        foreach (byte value in bytes)
        {
            if (_byteTokenIds.TryGetValue(value, out int tokenId))
            {
                destination.Add(tokenId);
                trace?.Add($"spm-byte:{tokenId}");
                emitted = true;
            }
            else if (_metadata.SpecialTokens.UnknownTokenId is int unknown)
            {
                destination.Add(unknown);
                trace?.Add($"spm-unknown:{unknown}");
                emitted = true;
            }
        }

        if (!emitted && _metadata.SpecialTokens.UnknownTokenId is int unknownOnly)
        {
            destination.Add(unknownOnly);
            trace?.Add($"spm-unknown:{unknownOnly}");
        }
    }

    private static byte? ParseByteToken(GgufToken token)
    {
        // Only the exact six-character form <0xHH> is accepted, for Byte-typed tokens or any token
        // starting with <0x; <0x0A> gives 10, while <0x0A1>, or a Byte token with other text,
        // gives null.
        if (token.Type != GgufTokenType.Byte && !token.Text.StartsWith("<0x", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        string text = token.Text;
        return text.Length == 6 && text.StartsWith("<0x", StringComparison.OrdinalIgnoreCase) && text.EndsWith('>') && byte.TryParse(text.AsSpan(3, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte value)
            ? value
            : null;
    }

    private static void AppendByte(ArrayBufferWriter<byte> writer, byte value)
    {
        Span<byte> span = writer.GetSpan(1);
        span[0] = value;
        writer.Advance(1);
    }

    private static void AppendUtf8(ArrayBufferWriter<byte> writer, string value)
    {
        int byteCount = Encoding.UTF8.GetByteCount(value);
        Span<byte> span = writer.GetSpan(byteCount);
        int written = Encoding.UTF8.GetBytes(value, span);
        // GetSpan may return more room than requested, so Advance uses the count actually written.
        writer.Advance(written);
    }
}

/// <summary>
/// Deterministic special-token partitioning for GGUF control/user-defined vocabulary.
/// </summary>
public sealed class SpecialTokenPartitioner
{
    /// <summary>Partitions raw text into ordinary UTF-8 text and special-token fragments.</summary>
    public IReadOnlyList<SpecialTokenFragment> Partition(string text, GgufTokenizerMetadata metadata, bool parseSpecial)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentNullException.ThrowIfNull(metadata);

        // Longest text first, then lowest id, means the first match at a position is the longest
        // special token there. Empty texts are excluded because they would match everywhere.
        GgufToken[] candidates = metadata.Tokens
            .Where(token => IsCandidate(token, parseSpecial))
            .Where(token => !string.IsNullOrEmpty(token.Text))
            .OrderByDescending(token => token.Text.Length)
            .ThenBy(token => token.TokenId)
            .ToArray();

        // With no candidates or empty text, the whole input becomes one raw fragment at offset 0,
        // even when it is empty.
        if (candidates.Length == 0 || text.Length == 0)
        {
            return [SpecialTokenFragment.Raw(text, 0)];
        }

        List<SpecialTokenFragment> fragments = [];
        int rawStart = 0;
        int position = 0;
        while (position < text.Length)
        {
            GgufToken? match = null;
            foreach (GgufToken candidate in candidates)
            {
                // Matching is ordinal and case-sensitive and tries every candidate at every
                // position, so the cost grows with text length times candidate count.
                if (position + candidate.Text.Length <= text.Length && text.AsSpan(position, candidate.Text.Length).SequenceEqual(candidate.Text.AsSpan()))
                {
                    match = candidate;
                    break;
                }
            }

            if (match is null)
            {
                // The current character stays in the pending raw run, and the scan advances one
                // UTF-16 unit.
                position++;
                continue;
            }

            // Pending text is flushed before the token so fragments keep input order; "hi<x>yo"
            // with token <x> gives raw "hi"@0, token <x>@2 and raw "yo"@5.
            if (position > rawStart)
            {
                fragments.Add(SpecialTokenFragment.Raw(text.Substring(rawStart, position - rawStart), rawStart));
            }

            fragments.Add(SpecialTokenFragment.Token(match.TokenId, match.Text, position));
            // Jumping past the match means a special token overlapping it is never considered.
            position += match.Text.Length;
            rawStart = position;
        }

        if (rawStart < text.Length)
        {
            fragments.Add(SpecialTokenFragment.Raw(text.Substring(rawStart, text.Length - rawStart), rawStart));
        }

        return fragments;
    }

    /// <summary>
    /// User-defined tokens are always split out; control and unknown tokens are split out only when
    /// parseSpecial is set and otherwise stay inside raw text.
    /// </summary>
    private static bool IsCandidate(GgufToken token, bool parseSpecial)
        => token.Type == GgufTokenType.UserDefined || (parseSpecial && token.Type is GgufTokenType.Control or GgufTokenType.Unknown);
}

/// <summary>One deterministic text or special-token fragment.</summary>
public sealed class SpecialTokenFragment
{
    [Display(Name = "Kind")]
    public SpecialTokenFragmentKind Kind { get; init; }
    [Display(Name = "Text")]
    public string Text { get; init; } = string.Empty;
    /// <summary>
    /// Set only by the Token factory; raw fragments leave it null.
    /// </summary>
    [Display(Name = "Token")]
    public int? TokenId { get; init; }
    /// <summary>
    /// UTF-16 index in the partitioned input where this fragment starts.
    /// </summary>
    [Display(Name = "Offset")]
    public int Offset { get; init; }
    /// <summary>
    /// Both factories set this to Text.Length.
    /// </summary>
    [Display(Name = "Length")]
    public int Length { get; init; }

    public static SpecialTokenFragment Raw(string text, int offset) => new()
    {
        Kind = SpecialTokenFragmentKind.RawText,
        Text = text,
        Offset = offset,
        Length = text.Length
    };

    public static SpecialTokenFragment Token(int tokenId, string text, int offset) => new()
    {
        Kind = SpecialTokenFragmentKind.Token,
        TokenId = tokenId,
        Text = text,
        Offset = offset,
        Length = text.Length
    };
}

/// <summary>Context needed to emulate deterministic tokenizer prefix behavior.</summary>
public readonly record struct TokenizerFragmentContext
{
    /// <summary>
    /// Normalize combines this with PreviousFragmentWasSpecial to decide whether to insert the
    /// AddSpacePrefix prefix.
    /// </summary>
    [Display(Name = "Is First Fragment")]
    public bool IsFirstFragment { get; init; }

    [Display(Name = "Previous Fragment Was Special")]
    public bool PreviousFragmentWasSpecial { get; init; }
}
