/*
 * Reports a fixed name for RWKV world vocabularies and throws UnsupportedTokenizerException from
 * every tokenizing, encoding, decoding and counting member. A caller therefore fails at the first
 * call instead of receiving approximate token ids.
 */
using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Abstractions;
using SOLVELIA.LmRuntime.Contracts;

namespace SOLVELIA.LmRuntime.Tokenization;

/// <summary>
/// Placeholder for RWKV world tokenizer. This type is intentionally not a whitespace fallback.
/// </summary>
public sealed class RwkvWorldTokenizer : ITokenizer
{
    /// <summary>
    /// One shared message keeps the exception text identical, whichever member was called.
    /// </summary>
    private const string Message = "RWKV tokenizer execution is not implemented. Strict GGUF mode does not permit a whitespace fallback.";

    [Display(Name = "Name")]
    public string Name => "rwkv-world-unsupported";

    public IReadOnlyList<string> Tokenize(string text) => throw new UnsupportedTokenizerException(Message);

    public IReadOnlyList<int> Encode(string text, bool addBos = false, bool addEos = false)
        => throw new UnsupportedTokenizerException(Message);

    public string Decode(IEnumerable<int> tokenIds) => throw new UnsupportedTokenizerException(Message);

    public int CountTokens(string text) => throw new UnsupportedTokenizerException(Message);

    public TokenCountResult CountTokens(IEnumerable<LlmMessage> messages) => throw new UnsupportedTokenizerException(Message);
}
