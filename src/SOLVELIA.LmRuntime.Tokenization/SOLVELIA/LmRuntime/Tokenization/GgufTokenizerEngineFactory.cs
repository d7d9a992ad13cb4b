/*
 * Picks a tokenizer engine from the trimmed GGUF model name, compared case-insensitively. llama,
 * replit, spm or any name containing sentencepiece get the SentencePiece BPE engine, and gpt2 or
 * bpe get the GPT-2 BPE engine. Every other name throws UnsupportedTokenizerException instead of
 * substituting a simpler tokenizer.
 */
namespace SOLVELIA.LmRuntime.Tokenization;

/// <summary>Creates a deterministic engine from validated GGUF tokenizer metadata.</summary>
public static class GgufTokenizerEngineFactory
{
    /// <summary>Creates SentencePiece BPE or GPT-2 BPE from the declared GGUF tokenizer model.</summary>
    public static IGgufTokenizerEngine Create(GgufTokenizerMetadata metadata)
    {
        ArgumentNullException.ThrowIfNull(metadata);
        string model = metadata.TokenizerModel.Trim();
        if (model.Equals("llama", StringComparison.OrdinalIgnoreCase)
            || model.Equals("replit", StringComparison.OrdinalIgnoreCase)
            || model.Equals("spm", StringComparison.OrdinalIgnoreCase)
            || model.Contains("sentencepiece", StringComparison.OrdinalIgnoreCase))
        {
            return new SentencePieceBpeTokenizerEngine(metadata);
        }

        if (model.Equals("gpt2", StringComparison.OrdinalIgnoreCase)
            || model.Equals("bpe", StringComparison.OrdinalIgnoreCase))
        {
            return new Gpt2BpeTokenizerEngine(metadata);
        }

        // The message quotes the model name as stored, before trimming.
        throw new UnsupportedTokenizerException($"Tokenizer family '{metadata.TokenizerModel}' has no deterministic GGUF engine in this build. No whitespace or provider fallback is permitted for strict local inference.");
    }
}
