/*
 * Reduces tokenizer metadata to a lowercase SHA-256 hex string, so two metadata sets can be
 * compared by identity alone. Create writes each field as one "key|value" line into a single
 * builder and hashes the UTF-8 bytes of the whole text. The three private Append overloads fix how
 * strings, nullable ints and nullable bools are spelled, so equal metadata yields the same text
 * and the same hash.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SOLVELIA.LmRuntime.Tokenization;

/// <summary>Creates a deterministic identity for metadata used by tokenizer parity checks.</summary>
public static class GgufTokenizerFingerprint
{
    public static string Create(GgufTokenizerMetadata metadata)
    {
        ArgumentNullException.ThrowIfNull(metadata);
        StringBuilder builder = new();
        Append(builder, "model", metadata.TokenizerModel);
        Append(builder, "pre", metadata.PreTokenizer);
        Append(builder, "add-bos", metadata.AddBos);
        Append(builder, "add-eos", metadata.AddEos);
        Append(builder, "add-separator", metadata.AddSeparator);
        Append(builder, "add-space-prefix", metadata.AddSpacePrefix);
        Append(builder, "escape-whitespaces", metadata.EscapeWhitespaces);
        Append(builder, "remove-extra-whitespaces", metadata.RemoveExtraWhitespaces);
        Append(builder, "clean-spaces", metadata.CleanSpaces);
        Append(builder, "bos", metadata.SpecialTokens.BosTokenId);
        Append(builder, "eos", metadata.SpecialTokens.EosTokenId);
        Append(builder, "unknown", metadata.SpecialTokens.UnknownTokenId);
        Append(builder, "separator", metadata.SpecialTokens.SeparatorTokenId);
        Append(builder, "padding", metadata.SpecialTokens.PaddingTokenId);
        Append(builder, "chat-template", metadata.ChatTemplate);
        Append(builder, "hf-json", metadata.HuggingFaceTokenizerJson);
        // The map bytes become a Base64 string, which the string overload then encodes again; an
        // empty map still writes a "charsmap|" line.
        Append(builder, "charsmap", Convert.ToBase64String(metadata.PrecompiledCharsMap.ToArray()));
        // Tokens are sorted by id, so the list's own order does not change the hash. Each score is
        // written as its raw 32-bit pattern, so 0f gives "0" and -0f gives "-2147483648", with no
        // culture or rounding involved.
        foreach (GgufToken token in metadata.Tokens.OrderBy(token => token.TokenId))
        {
            _ = builder.Append("token|").Append(token.TokenId.ToString(CultureInfo.InvariantCulture)).Append('|')
                .Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(token.Text))).Append('|')
                .Append(BitConverter.SingleToInt32Bits(token.Score).ToString(CultureInfo.InvariantCulture)).Append('|')
                .Append(((int)token.Type).ToString(CultureInfo.InvariantCulture)).Append('\n');
        }
        // Merges and added tokens keep their list order, so reordering either list changes the
        // fingerprint.
        foreach (string merge in metadata.Merges) Append(builder, "merge", merge);
        foreach (string added in metadata.AddedTokens) Append(builder, "added-token", added);
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString()))).ToLowerInvariant();
    }

    /// <summary>
    /// Strings are Base64 encoded, so a '|' or newline inside a value cannot fake a field boundary.
    /// Null writes the word null, which differs from the empty output of an empty string.
    /// </summary>
    private static void Append(StringBuilder builder, string key, string value)
        => builder.Append(key).Append('|').Append(value is null ? "null" : Convert.ToBase64String(Encoding.UTF8.GetBytes(value))).Append('\n');
    private static void Append(StringBuilder builder, string key, int? value)
        => builder.Append(key).Append('|').Append(value?.ToString(CultureInfo.InvariantCulture) ?? "null").Append('\n');
    /// <summary>
    /// A bool? becomes 1, 0 or null, so an absent flag and an explicit false hash differently.
    /// </summary>
    private static void Append(StringBuilder builder, string key, bool? value)
        => builder.Append(key).Append('|').Append(value is null ? "null" : value.Value ? "1" : "0").Append('\n');
}
