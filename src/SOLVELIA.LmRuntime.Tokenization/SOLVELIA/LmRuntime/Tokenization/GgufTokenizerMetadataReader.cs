/*
 * Turns the key/value metadata of a parsed GGUF model into a GgufTokenizerMetadata. Read looks up
 * each tokenizer key and builds one GgufToken per entry of the tokens array, pairing it with the
 * score and type at the same index. Optional flags, ids and strings become null when their key is
 * not read. ReadStrict runs Read and then the validator, and throws with every diagnostic when any
 * check fails.
 */
using System;
using System.Collections.Generic;
using SOLVELIA.LmRuntime.Gguf;

namespace SOLVELIA.LmRuntime.Tokenization;

/// <summary>Reads tokenizer metadata from a parsed LM GGUF model.</summary>
public static class GgufTokenizerMetadataReader
{
    public static GgufTokenizerMetadata Read(GgufModel model)
    {
        ArgumentNullException.ThrowIfNull(model);

        model.TryGetString("tokenizer.ggml.model", out string? tokenizerModel);
        model.TryGetString("tokenizer.ggml.pre", out string? preTokenizer);
        GgufMetadataAccessors.TryGetStringArray(model, "tokenizer.ggml.tokens", out IReadOnlyList<string>? tokenTexts);
        // Presence is kept apart from length so validation can tell a missing scores array from
        // one of the wrong length.
        bool scoresPresent = GgufMetadataAccessors.TryGetSingleArray(model, "tokenizer.ggml.scores", out IReadOnlyList<float>? scores);
        bool tokenTypesPresent = GgufMetadataAccessors.TryGetInt32Array(
            model,
            "tokenizer.ggml.token_type",
            out IReadOnlyList<int>? tokenTypes);
        GgufMetadataAccessors.TryGetStringArray(model, "tokenizer.ggml.merges", out IReadOnlyList<string>? merges);
        GgufMetadataAccessors.TryGetStringArray(model, "tokenizer.ggml.added_tokens", out IReadOnlyList<string>? addedTokens);
        GgufMetadataAccessors.TryGetByteArray(model, "tokenizer.ggml.precompiled_charsmap", out IReadOnlyList<byte>? precompiledCharsMap);

        List<GgufToken> tokens = new(tokenTexts!.Count);
        // Each token's id is its index, and score and type come from the same index when the
        // source arrays reach that far. Example: 5 tokens with 3 scores give real scores to ids 0
        // to 2 and 0f to ids 3 and 4.
        for (int index = 0; index < tokenTexts.Count; index++)
        {
            float score = index < scores!.Count ? scores[index] : 0f;
            // A type value not defined in GgufTokenType, such as 99, falls back to Normal rather
            // than being cast to an unnamed enum value.
            GgufTokenType type = index < tokenTypes!.Count && Enum.IsDefined(typeof(GgufTokenType), tokenTypes[index])
                ? (GgufTokenType)tokenTypes[index]
                : GgufTokenType.Normal;

            tokens.Add(
                new GgufToken
                {
                    TokenId = index,
                    Text = tokenTexts[index],
                    Score = score,
                    Type = type
                });
        }

        return new GgufTokenizerMetadata
        {
            TokenizerModel = tokenizerModel,
            PreTokenizer = string.IsNullOrWhiteSpace(preTokenizer) ? null : preTokenizer,
            Tokens = tokens,
            Merges = merges,
            AddedTokens = addedTokens,
            SourceScoreCount = scores!.Count,
            SourceTokenTypeCount = tokenTypes!.Count,
            ScoresPresent = scoresPresent,
            TokenTypesPresent = tokenTypesPresent,
            PrecompiledCharsMap = precompiledCharsMap,
            SpecialTokens = ReadSpecialTokens(model),
            AddBos = TryGetOptionalBool(model, "tokenizer.ggml.add_bos_token"),
            AddEos = TryGetOptionalBool(model, "tokenizer.ggml.add_eos_token"),
            AddSeparator = TryGetOptionalBool(model, "tokenizer.ggml.add_sep_token"),
            AddSpacePrefix = TryGetOptionalBool(model, "tokenizer.ggml.add_space_prefix"),
            EscapeWhitespaces = TryGetOptionalBool(model, "tokenizer.ggml.escape_whitespaces"),
            RemoveExtraWhitespaces = TryGetOptionalBool(model, "tokenizer.ggml.remove_extra_whitespaces"),
            CleanSpaces = TryGetOptionalBool(model, "tokenizer.ggml.clean_spaces"),
            ChatTemplate = TryGetOptionalString(model, "tokenizer.chat_template"),
            HuggingFaceTokenizerJson = TryGetOptionalString(model, "tokenizer.huggingface.json")
        };
    }

    public static GgufTokenizerMetadata ReadStrict(GgufModel model)
    {
        GgufTokenizerMetadata metadata = Read(model);
        GgufTokenizerMetadataValidationResult validation = GgufTokenizerMetadataValidator.Validate(metadata);
        if (!validation.IsValid)
        {
            // All diagnostics are joined with newlines into one message, so the caller sees every
            // failed check at once.
            throw new InvalidGgufTokenizerException(string.Join(Environment.NewLine, validation.Diagnostics));
        }

        return metadata;
    }

    private static GgufSpecialTokenMap ReadSpecialTokens(GgufModel model)
        => new()
        {
            BosTokenId = TryGetOptionalInt(model, "tokenizer.ggml.bos_token_id"),
            EosTokenId = TryGetOptionalInt(model, "tokenizer.ggml.eos_token_id"),
            UnknownTokenId = TryGetOptionalInt(model, "tokenizer.ggml.unknown_token_id"),
            SeparatorTokenId = TryGetOptionalInt(model, "tokenizer.ggml.separator_token_id"),
            PaddingTokenId = TryGetOptionalInt(model, "tokenizer.ggml.padding_token_id")
        };

    /// <summary>
    /// Ids are read as unsigned 32-bit values; anything above int.MaxValue, such as 3000000000,
    /// becomes null rather than wrapping to a negative int.
    /// </summary>
    private static int? TryGetOptionalInt(GgufModel model, string key)
        => model.TryGetUInt32(key, out uint value) && value <= int.MaxValue ? (int)value : null;

    /// <summary>
    /// A key that is not read gives null, so absent stays distinct from false.
    /// </summary>
    private static bool? TryGetOptionalBool(GgufModel model, string key)
        => GgufMetadataAccessors.TryGetBoolean(model, key, out bool value) ? value : null;

    private static string? TryGetOptionalString(GgufModel model, string key)
        => model.TryGetString(key, out string? value) ? value : null;
}
