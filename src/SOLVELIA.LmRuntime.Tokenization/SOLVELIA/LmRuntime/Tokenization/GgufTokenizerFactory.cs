/*
 * Reads tokenizer metadata from a GGUF model through GgufTokenizerMetadataReader.ReadStrict and
 * wraps it in a full tokenizer. The name rules match the engine factory's: llama, replit, spm or
 * names containing sentencepiece give SentencePieceGgufTokenizer, gpt2 or bpe give
 * Gpt2BpeTokenizer, and any other family throws. Create and CreateStrict share one path.
 */
using SOLVELIA.LmRuntime.Abstractions;
using SOLVELIA.LmRuntime.Gguf;

namespace SOLVELIA.LmRuntime.Tokenization;

/// <summary>
/// Strict tokenizer factory for GGUF runtimes.
/// </summary>
public sealed class GgufTokenizerFactory : IGgufTokenizerFactory
{
    /// <summary>
    /// The interface method is routed to the strict path, so no lenient variant exists here.
    /// </summary>
    public ITokenizer Create(GgufModel model) => this.CreateStrict(model);

    public ITokenizer CreateStrict(GgufModel model)
    {
        ArgumentNullException.ThrowIfNull(model);
        GgufTokenizerMetadata metadata = GgufTokenizerMetadataReader.ReadStrict(model);
        string tokenizerModel = metadata.TokenizerModel.Trim();

        if (tokenizerModel.Equals("llama", StringComparison.OrdinalIgnoreCase)
            || tokenizerModel.Equals("replit", StringComparison.OrdinalIgnoreCase)
            || tokenizerModel.Equals("spm", StringComparison.OrdinalIgnoreCase)
            || tokenizerModel.Contains("sentencepiece", StringComparison.OrdinalIgnoreCase))
        {
            return new SentencePieceGgufTokenizer(metadata);
        }

        if (tokenizerModel.Equals("gpt2", StringComparison.OrdinalIgnoreCase)
            || tokenizerModel.Equals("bpe", StringComparison.OrdinalIgnoreCase))
        {
            return new Gpt2BpeTokenizer(metadata);
        }

        throw new UnsupportedTokenizerException(
            $"Tokenizer family '{metadata.TokenizerModel}' has no strict GGUF implementation in this build. No whitespace fallback is permitted for real model execution.");
    }
}
