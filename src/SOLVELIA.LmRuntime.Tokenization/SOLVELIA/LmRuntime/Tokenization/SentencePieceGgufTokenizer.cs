/*
 * Presents a SentencePiece GGUF vocabulary as an ITokenizer and IGgufTokenizer by forwarding every
 * member to a MetadataDrivenGgufTokenizer. That inner tokenizer wraps a
 * SentencePieceBpeTokenizerEngine built from the same metadata. The engine supplies normalization,
 * score-ordered merging, byte fallback and byte-level decoding. Arguments such as addBos, addEos
 * and the option objects are passed on unchanged.
 */
using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Abstractions;
using SOLVELIA.LmRuntime.Contracts;

namespace SOLVELIA.LmRuntime.Tokenization;

/// <summary>
/// Metadata-driven tokenizer primitive for GGUF LLaMA-family SentencePiece vocabularies.
/// Supports BOS/EOS metadata, added-token partitioning, byte fallback, and reversible decoding.
/// </summary>
public sealed class SentencePieceGgufTokenizer : ITokenizer, IGgufTokenizer
{
    private readonly MetadataDrivenGgufTokenizer _inner;

    public SentencePieceGgufTokenizer(GgufTokenizerMetadata metadata)
    {
        ArgumentNullException.ThrowIfNull(metadata);
        // The engine indexes tokens by id as soon as it is built, so a duplicate token id in the
        // metadata throws here, when the tokenizer is created.
        _inner = new MetadataDrivenGgufTokenizer(metadata, new SentencePieceBpeTokenizerEngine(metadata));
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
