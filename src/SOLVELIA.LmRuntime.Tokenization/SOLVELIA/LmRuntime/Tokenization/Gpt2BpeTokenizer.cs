/*
 * Exposes the ITokenizer and IGgufTokenizer members for GPT-2-style BPE vocabularies by forwarding
 * each one to a single MetadataDrivenGgufTokenizer. That inner tokenizer is built around a
 * Gpt2BpeTokenizerEngine created from the same metadata. Encoding, decoding, counting and the
 * reported name therefore all come from the inner tokenizer and its engine. The only state this
 * class holds is that one reference.
 */
using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Abstractions;
using SOLVELIA.LmRuntime.Contracts;

namespace SOLVELIA.LmRuntime.Tokenization;

/// <summary>
/// BPE/GPT-2-family tokenizer primitive backed by GGUF vocabulary, scores, and merge metadata.
/// </summary>
public sealed class Gpt2BpeTokenizer : ITokenizer, IGgufTokenizer
{
    private readonly MetadataDrivenGgufTokenizer _inner;

    public Gpt2BpeTokenizer(GgufTokenizerMetadata metadata)
    {
        ArgumentNullException.ThrowIfNull(metadata);
        // One metadata instance feeds both the wrapper and the engine, so both read the same
        // vocabulary.
        _inner = new MetadataDrivenGgufTokenizer(metadata, new Gpt2BpeTokenizerEngine(metadata));
    }

    [Display(Name = "Name")]
    public string Name => _inner.Name;

    [Display(Name = "Metadata")]
    public GgufTokenizerMetadata Metadata => _inner.Metadata;

    public IReadOnlyList<string> Tokenize(string text) => _inner.Tokenize(text);

    public IReadOnlyList<int> Encode(string text, bool addBos = false, bool addEos = false)
        => _inner.Encode(text, addBos, addEos);

    public TokenizationResult Encode(string text, TokenizationOptions options)
        => _inner.Encode(text, options);

    public string Decode(IEnumerable<int> tokenIds) => _inner.Decode(tokenIds);

    public string Decode(IReadOnlyList<int> tokenIds, DetokenizationOptions options)
        => _inner.Decode(tokenIds, options);

    public int CountTokens(string text) => _inner.CountTokens(text);

    public TokenCountResult CountTokens(IEnumerable<LlmMessage> messages) => _inner.CountTokens(messages);
}
