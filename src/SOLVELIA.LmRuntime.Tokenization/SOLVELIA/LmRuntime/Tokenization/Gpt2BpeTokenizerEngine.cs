/*
 * Encodes text into GPT-2 style byte-level BPE token ids and decodes ids back to text, using the
 * vocabulary and merge list in GGUF tokenizer metadata. The constructor builds every lookup table
 * once: text to id, id to token, merge ranks, a reversible byte-to-character map and byte value to
 * "<0xNN>" token id. EncodeRaw splits text with a regex, maps each piece's UTF-8 bytes to
 * characters, merges them by rank, then looks up ids with a byte-level fallback. Decode maps
 * characters back to bytes and decodes the whole buffer as UTF-8 at once, so characters split
 * across tokens come back intact.
 */
using System.Buffers;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace SOLVELIA.LmRuntime.Tokenization;

public sealed class Gpt2BpeTokenizerEngine : IGgufTokenizerEngine
{
    /// <summary>
    /// Splits text into contractions, letter runs, digit runs and other symbol runs, each with an
    /// optional leading space, plus whitespace; "\s+(?!\S)" leaves the last space for the next
    /// word, so "Hello  world" gives "Hello", " ", " world". A match that takes longer than two
    /// seconds throws a timeout exception.
    /// </summary>
    private static readonly Regex DefaultPattern = new(
        @"'(?:s|t|re|ve|m|ll|d)| ?\p{L}+| ?\p{N}+| ?[^\s\p{L}\p{N}]+|\s+(?!\S)|\s+",
        RegexOptions.Compiled | RegexOptions.CultureInvariant,
        TimeSpan.FromSeconds(2));

    private readonly GgufTokenizerMetadata _metadata;
    /// <summary>
    /// Only Normal and Byte tokens are included, so control or user-defined strings in raw text are
    /// never matched here; when several tokens share a text, the lowest id wins.
    /// </summary>
    private readonly Dictionary<string, int> _tokenIdsByText;
    private readonly Dictionary<int, GgufToken> _tokensById;
    /// <summary>
    /// The rank is the position in the merge list, and a lower rank is merged first.
    /// </summary>
    private readonly Dictionary<BpePair, int> _mergeRanks;
    /// <summary>
    /// Indexed by byte value, so every byte 0 to 255 has exactly one character.
    /// </summary>
    private readonly char[] _byteEncoder;
    private readonly Dictionary<char, byte> _byteDecoder;
    /// <summary>
    /// Maps a byte value to the lowest id among tokens that ParseByteToken reads as that byte.
    /// </summary>
    private readonly Dictionary<byte, int> _byteTokenIds;

    public Gpt2BpeTokenizerEngine(GgufTokenizerMetadata metadata)
    {
        _metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
        // ToDictionary throws if two tokens share an id.
        _tokensById = metadata.Tokens.ToDictionary(token => token.TokenId);
        _tokenIdsByText = metadata.Tokens
            .Where(token => token.Type is GgufTokenType.Normal or GgufTokenType.Byte)
            .GroupBy(token => token.Text, StringComparer.Ordinal)
            .ToDictionary(group => group.Key, group => group.Min(token => token.TokenId), StringComparer.Ordinal);
        _mergeRanks = BuildMergeRanks(metadata.Merges);
        (_byteEncoder, _byteDecoder) = CreateByteEncoding();
        _byteTokenIds = metadata.Tokens
            .Select(token => new { Token = token, Value = ParseByteToken(token) })
            .Where(item => item.Value.HasValue)
            .GroupBy(item => item.Value!.Value)
            .ToDictionary(group => group.Key, group => group.Min(item => item.Token.TokenId));
    }

    [Display(Name = "Name")]
    public string Name => "gpt2-byte-bpe-gguf-v1";

    public void EncodeRaw(
        string text,
        TokenizerFragmentContext context,
        IList<int> destination,
        IList<string>? trace)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentNullException.ThrowIfNull(destination);

        // Each regex match is encoded on its own, so merges never cross match boundaries.
        foreach (Match match in DefaultPattern.Matches(text))
        {
            foreach (int tokenId in EncodePretokenizedPiece(match.Value))
            {
                destination.Add(tokenId);
                trace?.Add($"gpt2:{tokenId}");
            }
        }
    }

    public string Decode(IReadOnlyList<int> tokenIds, DetokenizationOptions options)
    {
        ArgumentNullException.ThrowIfNull(tokenIds);
        ArgumentNullException.ThrowIfNull(options);

        ArrayBufferWriter<byte> output = new();
        foreach (int tokenId in tokenIds)
        {
            if (!_tokensById.TryGetValue(tokenId, out GgufToken? token) || token is null)
            {
                continue;
            }

            // Special tokens are written as their literal text unless RemoveSpecialTokens is set
            // and UnparseSpecialTokens is not; UnparseSpecialTokens takes precedence.
            if (token.Type is GgufTokenType.Control or GgufTokenType.UserDefined or GgufTokenType.Unknown)
            {
                if (!options.RemoveSpecialTokens || options.UnparseSpecialTokens)
                {
                    AppendUtf8(output, token.Text);
                }

                continue;
            }

            byte? bytePayload = ParseByteToken(token);
            if (bytePayload.HasValue)
            {
                AppendByte(output, bytePayload.Value);
                continue;
            }

            // Characters from the byte map become their original byte; any other character is
            // written as its UTF-8 form.
            foreach (char symbol in token.Text)
            {
                if (_byteDecoder.TryGetValue(symbol, out byte value))
                {
                    AppendByte(output, value);
                }
                else
                {
                    AppendUtf8(output, symbol.ToString());
                }
            }
        }

        // Encoding.UTF8 replaces invalid byte sequences with U+FFFD, for example when decoding
        // stops partway through a multi-byte character.
        string result = Encoding.UTF8.GetString(output.WrittenSpan);
        // CleanSpaces trims leading whitespace only.
        return options.CleanSpaces ? result.TrimStart() : result;
    }

    private int[] EncodePretokenizedPiece(string piece)
    {
        byte[] utf8 = Encoding.UTF8.GetBytes(piece);
        List<string> symbols = new(utf8.Length);
        foreach (byte value in utf8)
        {
            // For example, a space (0x20) lies outside the printable ranges and becomes U+0120,
            // while "A" stays "A".
            symbols.Add(_byteEncoder[value].ToString());
        }

        ApplyBpeMerges(symbols);

        List<int> tokenIds = new(symbols.Count);
        foreach (string symbol in symbols)
        {
            if (_tokenIdsByText.TryGetValue(symbol, out int tokenId))
            {
                tokenIds.Add(tokenId);
                continue;
            }

            // If a merged symbol is absent, recover through its byte-level
            // constituents before consulting UNK. A missing unknown token should
            // never silently erase reversible bytes that the vocabulary can
            // represent.
            bool recoveredByteSymbol = false;
            // Fallback for a merged symbol missing from the vocabulary: each character yields one
            // id, tried first as a single-character token, then as a "<0xNN>" byte token, then as
            // UNK. A character matching none of these yields no id.
            foreach (char symbolChar in symbol)
            {
                string byteText = symbolChar.ToString();
                if (_tokenIdsByText.TryGetValue(byteText, out int byteTextTokenId))
                {
                    tokenIds.Add(byteTextTokenId);
                    recoveredByteSymbol = true;
                }
                else if (_byteDecoder.TryGetValue(symbolChar, out byte value) && _byteTokenIds.TryGetValue(value, out int byteTokenId))
                {
                    tokenIds.Add(byteTokenId);
                    recoveredByteSymbol = true;
                }
                else if (_metadata.SpecialTokens.UnknownTokenId.HasValue)
                {
                    tokenIds.Add(_metadata.SpecialTokens.UnknownTokenId.Value);
                    recoveredByteSymbol = true;
                }
            }

            if (!recoveredByteSymbol && _metadata.SpecialTokens.UnknownTokenId.HasValue)
            {
                tokenIds.Add(_metadata.SpecialTokens.UnknownTokenId.Value);
            }
        }

        return tokenIds.ToArray();
    }

    /// <summary>
    /// Each round scans all adjacent pairs, picks the lowest-ranked one and merges its
    /// non-overlapping occurrences from left to right. Rounds repeat until no pair has a rank or
    /// one symbol remains; for example, "a","a","a" with the merge "a a" becomes "aa","a".
    /// </summary>
    private void ApplyBpeMerges(List<string> symbols)
    {
        while (symbols.Count > 1)
        {
            int bestRank = int.MaxValue;
            BpePair bestPair = default;
            bool found = false;
            for (int index = 0; index < symbols.Count - 1; index++)
            {
                BpePair pair = new(symbols[index], symbols[index + 1]);
                // Strict less-than keeps the first occurrence when the same best pair appears more
                // than once.
                if (_mergeRanks.TryGetValue(pair, out int rank) && rank < bestRank)
                {
                    bestRank = rank;
                    bestPair = pair;
                    found = true;
                }
            }

            if (!found)
            {
                break;
            }

            List<string> next = new(symbols.Count);
            for (int index = 0; index < symbols.Count;)
            {
                if (index < symbols.Count - 1 &&
                    symbols[index] == bestPair.Left &&
                    symbols[index + 1] == bestPair.Right)
                {
                    next.Add(bestPair.Left + bestPair.Right);
                    index += 2;
                }
                else
                {
                    next.Add(symbols[index]);
                    index++;
                }
            }

            symbols.Clear();
            symbols.AddRange(next);
        }
    }

    /// <summary>
    /// An unparsable line is skipped but still uses up its index, so later ranks keep their list
    /// positions; a repeated pair keeps its first rank.
    /// </summary>
    private static Dictionary<BpePair, int> BuildMergeRanks(IReadOnlyList<string> merges)
    {
        Dictionary<BpePair, int> ranks = [];
        for (int index = 0; index < merges.Count; index++)
        {
            if (!BpeMergeRule.TryParse(merges[index], out BpeMergeRule? rule))
            {
                continue;
            }

            ranks.TryAdd(new BpePair(rule.Left, rule.Right), index);
        }

        return ranks;
    }

    /// <summary>
    /// Builds the GPT-2 byte-to-Unicode table: the 188 bytes in 33–126, 161–172 and 174–255 map to
    /// the same code point, and the other 68 bytes map in ascending order to 256, 257 and so on, so
    /// byte 0 becomes 256 and byte 32 becomes 288.
    /// </summary>
    private static (char[] Encoder, Dictionary<char, byte> Decoder) CreateByteEncoding()
    {
        List<int> byteValues = [];
        byteValues.AddRange(Enumerable.Range(33, 94));
        byteValues.AddRange(Enumerable.Range(161, 12));
        byteValues.AddRange(Enumerable.Range(174, 82));

        List<int> codePoints = new(byteValues);
        int shifted = 0;
        for (int value = 0; value < 256; value++)
        {
            if (!byteValues.Contains(value))
            {
                byteValues.Add(value);
                codePoints.Add(256 + shifted);
                shifted++;
            }
        }

        char[] encoder = new char[256];
        Dictionary<char, byte> decoder = [];
        for (int index = 0; index < byteValues.Count; index++)
        {
            char symbol = checked((char)codePoints[index]);
            byte value = checked((byte)byteValues[index]);
            encoder[value] = symbol;
            decoder[symbol] = value;
        }

        return (encoder, decoder);
    }

    /// <summary>
    /// Reads a byte token: the token must be typed Byte or its text must start with "&lt;0x" in any
    /// case, and the text must be six characters, end in '&gt;' and have hex digits at positions 3
    /// and 4, so "&lt;0x0A&gt;" yields 10.
    /// </summary>
    private static byte? ParseByteToken(GgufToken token)
    {
        string text = token.Text;
        if ((token.Type != GgufTokenType.Byte &&
             !text.StartsWith("<0x", StringComparison.OrdinalIgnoreCase)) ||
            text.Length != 6 ||
            !text.EndsWith('>') ||
            !byte.TryParse(text.AsSpan(3, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte value))
        {
            return null;
        }

        return value;
    }

    private static void AppendByte(ArrayBufferWriter<byte> writer, byte value)
    {
        Span<byte> destination = writer.GetSpan(1);
        destination[0] = value;
        writer.Advance(1);
    }

    /// <summary>
    /// Requests exactly as much space as the encoded string needs before writing it.
    /// </summary>
    private static void AppendUtf8(ArrayBufferWriter<byte> writer, string value)
    {
        int byteCount = Encoding.UTF8.GetByteCount(value);
        Span<byte> destination = writer.GetSpan(byteCount);
        int written = Encoding.UTF8.GetBytes(value, destination);
        writer.Advance(written);
    }

    /// <summary>
    /// Record struct equality compares both strings, which lets it serve as the merge-rank
    /// dictionary key.
    /// </summary>
    private readonly record struct BpePair(string Left, string Right);
}
