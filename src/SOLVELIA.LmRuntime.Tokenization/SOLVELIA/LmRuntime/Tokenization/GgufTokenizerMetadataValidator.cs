/*
 * Checks tokenizer metadata against the rules needed before strict use, adding a message for each
 * failed rule instead of stopping at the first. It checks the model name, the vocabulary, array
 * lengths, special-token ranges, BPE merges, the pre-tokenizer registry and the character map. An
 * empty list means the metadata is valid, and ReadStrict uses this to decide whether to throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLVELIA.LmRuntime.Tokenization;

/// <summary>Validates tokenizer metadata needed for llama.cpp parity mode.</summary>
public static class GgufTokenizerMetadataValidator
{
    public static GgufTokenizerMetadataValidationResult Validate(GgufTokenizerMetadata metadata)
    {
        ArgumentNullException.ThrowIfNull(metadata);
        List<string> diagnostics = new();
        if (string.IsNullOrWhiteSpace(metadata.TokenizerModel)) diagnostics.Add("Missing tokenizer.ggml.model.");
        if (metadata.Tokens.Count == 0) diagnostics.Add("Missing tokenizer.ggml.tokens or token array is empty.");
        // Length checks run only when the array was present, so a model without scores or types
        // passes them.
        if (metadata.ScoresPresent && metadata.SourceScoreCount != metadata.Tokens.Count)
            diagnostics.Add($"tokenizer.ggml.scores length {metadata.SourceScoreCount} does not match tokenizer.ggml.tokens length {metadata.Tokens.Count}.");
        if (metadata.TokenTypesPresent && metadata.SourceTokenTypeCount != metadata.Tokens.Count)
            diagnostics.Add($"tokenizer.ggml.token_type length {metadata.SourceTokenTypeCount} does not match tokenizer.ggml.tokens length {metadata.Tokens.Count}.");
        // Example: with 32000 tokens, id 32000 fails as outside 0..31999. With an empty
        // vocabulary, every set id fails.
        foreach (int tokenId in metadata.SpecialTokens.EnumerateKnownTokenIds())
            if (tokenId < 0 || tokenId >= metadata.Tokens.Count) diagnostics.Add($"Special token id {tokenId} is outside the vocabulary range 0..{metadata.Tokens.Count - 1}.");
        // Only the model name gpt2, in any case, requires merges; other models may have none.
        if (metadata.TokenizerModel.Equals("gpt2", StringComparison.OrdinalIgnoreCase) && metadata.Merges.Count == 0)
            diagnostics.Add("GPT-2/BPE tokenizer metadata requires tokenizer.ggml.merges for parity mode.");
        if (!GgufPreTokenizerRegistry.IsSupported(metadata.PreTokenizer))
            diagnostics.Add($"Unsupported tokenizer.ggml.pre value '{metadata.PreTokenizer}'. Register an explicit pre-tokenizer before loading this model.");
        // Both merge symbols must match a token text exactly under ordinal comparison. Each
        // malformed or unknown merge adds its own message.
        HashSet<string> tokenSet = metadata.Tokens.Select(token => token.Text).ToHashSet(StringComparer.Ordinal);
        foreach (string merge in metadata.Merges)
        {
            if (!BpeMergeRule.TryParse(merge, out BpeMergeRule? rule)) diagnostics.Add($"Malformed BPE merge rule '{merge}'. Expected two non-empty symbols separated by one space.");
            else if (!tokenSet.Contains(rule!.Left) || !tokenSet.Contains(rule.Right)) diagnostics.Add($"BPE merge rule '{merge}' references a symbol that is absent from tokenizer.ggml.tokens.");
        }
        // A character map is accepted only when the model name contains ugm or unigram, ignoring
        // case.
        if (metadata.PrecompiledCharsMap.Count > 0 && !metadata.TokenizerModel.Contains("ugm", StringComparison.OrdinalIgnoreCase) && !metadata.TokenizerModel.Contains("unigram", StringComparison.OrdinalIgnoreCase))
            diagnostics.Add("tokenizer.ggml.precompiled_charsmap is present, but this build has no UGM normalization engine. The model cannot enter strict parity mode.");
        return new GgufTokenizerMetadataValidationResult { Diagnostics = diagnostics };
    }
}

/// <summary>
/// Derives from IOException, so handlers for I/O failures also catch a tokenizer rejected by
/// ReadStrict.
/// </summary>
public sealed class InvalidGgufTokenizerException : System.IO.IOException
{
    public InvalidGgufTokenizerException(string message) : base(message) { }
}

/// <summary>
/// Derives from NotSupportedException, so handlers for that type also catch it.
/// </summary>
public sealed class UnsupportedTokenizerException : NotSupportedException
{
    public UnsupportedTokenizerException(string message) : base(message) { }
}
