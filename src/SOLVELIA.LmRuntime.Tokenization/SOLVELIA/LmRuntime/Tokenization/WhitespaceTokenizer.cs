/*
 * Splits text into whitespace-separated words, with most punctuation as one-character tokens, and
 * maps each piece to a hash-derived id. Encoding and both counts reuse Tokenize, so they agree on
 * where pieces break.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using SOLVELIA.LmRuntime.Abstractions;
using SOLVELIA.LmRuntime.Contracts;

namespace SOLVELIA.LmRuntime.Tokenization;

/// <summary>Deterministic fallback tokenizer for tests and lightweight environments; production model paths may substitute a model-specific tokenizer.</summary>
public sealed class WhitespaceTokenizer : ITokenizer
{
    [Display(Name = "Name")]
    public string Name => "whitespace-v1";
    public IReadOnlyList<string> Tokenize(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return Array.Empty<string>();
        var tokens = new List<string>();
        // start is -1 while no word is open. Example: "Hi, a-b" gives "Hi", ",", "a-b", because
        // underscore and hyphen stay inside words.
        int start = -1;
        for (int i = 0; i < text.Length; i++)
        {
            if (char.IsWhiteSpace(text[i])) { FlushToken(text, i, ref start, tokens); continue; }
            if (char.IsPunctuation(text[i]) && text[i] is not ('_' or '-')) { FlushToken(text, i, ref start, tokens); tokens.Add(text[i].ToString()); continue; }
            if (start < 0) start = i;
        }
        // Emits a word that runs to the end of the text.
        FlushToken(text, text.Length, ref start, tokens);
        return tokens;
    }
    public IReadOnlyList<int> Encode(string text, bool addBos = false, bool addEos = false)
    {
        IReadOnlyList<string> pieces = Tokenize(text);
        var ids = new List<int>(pieces.Count + (addBos ? 1 : 0) + (addEos ? 1 : 0));
        // Ids 1 and 2 go before and after the hashed ids when requested.
        if (addBos) ids.Add(1);
        foreach (string piece in pieces) ids.Add(StableTokenId(piece));
        if (addEos) ids.Add(2);
        return ids;
    }
    /// <summary>
    /// Returns the ids as invariant decimal text joined by spaces, so [1, 42] gives "1 42".
    /// </summary>
    public string Decode(IEnumerable<int> tokenIds) { ArgumentNullException.ThrowIfNull(tokenIds); return string.Join(' ', tokenIds.Select(static token => token.ToString(CultureInfo.InvariantCulture))); }
    public int CountTokens(string text) => Tokenize(text).Count;
    /// <summary>
    /// Null or blank message content counts as zero tokens.
    /// </summary>
    public TokenCountResult CountTokens(IEnumerable<LlmMessage> messages) { ArgumentNullException.ThrowIfNull(messages); int count = 0; foreach (LlmMessage message in messages) count += CountTokens(message.Content); return new TokenCountResult { TokenCount = count, Tokenizer = Name }; }
    private static void FlushToken(string text, int index, ref int start, ICollection<string> tokens) { if (start < 0) return; tokens.Add(text[start..index]); start = -1; }
    /// <summary>
    /// Math.Abs throws on int.MinValue, so that hash maps to 0 and ids are never negative.
    /// </summary>
    private static int StableTokenId(string token) { unchecked { int hash = 216613626; foreach (char c in token) hash = (hash ^ c) * 16777619; return Math.Abs(hash == int.MinValue ? 0 : hash); } }
}
