/*
 * Plain data shapes for a GGUF tokenizer: the metadata read from a model with its token table and
 * special ids, the options callers pass to tokenize and detokenize, and the result and validation
 * types. The metadata keeps both the per-token values, padded to full length, and the raw source
 * array lengths, so a later check can tell a short scores or types array from a full one. Nullable
 * flags and ids keep "not present" apart from false or zero.
 */
using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Gguf;

namespace SOLVELIA.LmRuntime.Tokenization;

/// <summary>
/// Represents a token entry as stored in tokenizer.ggml.tokens.
/// </summary>
public sealed class GgufToken
{
    /// <summary>
    /// The reader assigns the entry's index in the token array, so ids run from 0 to Count-1.
    /// </summary>
    [Display(Name = "Token")]
    public int TokenId { get; init; }

    [Display(Name = "Text")]
    public string Text { get; init; } = string.Empty;

    /// <summary>
    /// Set to 0f by the reader when the source scores array is shorter than the token array.
    /// </summary>
    [Display(Name = "Score")]
    public float Score { get; init; }

    /// <summary>
    /// The reader also uses Normal when the source type value is not a defined enum member or is
    /// missing for this index.
    /// </summary>
    [Display(Name = "Type")]
    public GgufTokenType Type { get; init; } = GgufTokenType.Normal;
}

/// <summary>
/// Represents known special token identifiers.
/// </summary>
public sealed class GgufSpecialTokenMap
{
    [Display(Name = "BOS Token")]
    public int? BosTokenId { get; init; }

    [Display(Name = "EOS Token")]
    public int? EosTokenId { get; init; }

    [Display(Name = "Unknown Token")]
    public int? UnknownTokenId { get; init; }

    [Display(Name = "Separator Token")]
    public int? SeparatorTokenId { get; init; }

    [Display(Name = "Padding Token")]
    public int? PaddingTokenId { get; init; }

    /// <summary>
    /// Yields only the ids that are set, in the fixed order BOS, EOS, unknown, separator, padding.
    /// Duplicates are not merged, so two roles that share id 2 yield 2 twice.
    /// </summary>
    public IEnumerable<int> EnumerateKnownTokenIds()
    {
        if (BosTokenId is { } bos) yield return bos;
        if (EosTokenId is { } eos) yield return eos;
        if (UnknownTokenId is { } unknown) yield return unknown;
        if (SeparatorTokenId is { } sep) yield return sep;
        if (PaddingTokenId is { } padding) yield return padding;
    }
}

/// <summary>
/// Represents tokenizer metadata embedded in a GGUF model.
/// </summary>
public sealed class GgufTokenizerMetadata
{
    [Display(Name = "Tokenizer Model")]
    public string TokenizerModel { get; init; } = string.Empty;

    [Display(Name = "Pre Tokenizer")]
    public string? PreTokenizer { get; init; }

    [Display(Name = "Tokens")]
    public IReadOnlyList<GgufToken> Tokens { get; init; } = [];

    [Display(Name = "Merges")]
    public IReadOnlyList<string> Merges { get; init; } = [];

    [Display(Name = "Added Tokens")]
    public IReadOnlyList<string> AddedTokens { get; init; } = [];

    /// <summary>
    /// Length of the source scores array before padding. Tokens always has full length, so only
    /// this count, together with ScoresPresent, lets validation find a mismatch.
    /// </summary>
    [Display(Name = "Source Score Count")]
    public int SourceScoreCount { get; init; }

    [Display(Name = "Source Token Type Count")]
    public int SourceTokenTypeCount { get; init; }

    /// <summary>
    /// True only when the scores key was read, since a zero count alone cannot tell an absent array
    /// from an empty one.
    /// </summary>
    [Display(Name = "Scores Present")]
    public bool ScoresPresent { get; init; }

    [Display(Name = "Token Types Present")]
    public bool TokenTypesPresent { get; init; }

    /// <summary>
    /// Validation rejects a non-empty map unless the model name contains ugm or unigram.
    /// </summary>
    [Display(Name = "Precompiled Character Map")]
    public IReadOnlyList<byte> PrecompiledCharsMap { get; init; } = Array.Empty<byte>();

    /// <summary>
    /// Null means the key was not read from the model, which is kept apart from an explicit false.
    /// </summary>
    [Display(Name = "Add BOS")]
    public bool? AddBos { get; init; }

    [Display(Name = "Add EOS")]
    public bool? AddEos { get; init; }

    [Display(Name = "Add Separator")]
    public bool? AddSeparator { get; init; }

    [Display(Name = "Add Space Prefix")]
    public bool? AddSpacePrefix { get; init; }

    [Display(Name = "Escape Whitespaces")]
    public bool? EscapeWhitespaces { get; init; }

    [Display(Name = "Remove Extra Whitespaces")]
    public bool? RemoveExtraWhitespaces { get; init; }

    [Display(Name = "Clean Spaces")]
    public bool? CleanSpaces { get; init; }

    [Display(Name = "Special Tokens")]
    public GgufSpecialTokenMap SpecialTokens { get; init; } = new();

    [Display(Name = "Chat Template")]
    public string? ChatTemplate { get; init; }

    [Display(Name = "Hugging Face Tokenizer JSON")]
    public string? HuggingFaceTokenizerJson { get; init; }

    /// <summary>
    /// Derived from Tokens, so it counts entries rather than reporting the highest id.
    /// </summary>
    [Display(Name = "Vocabulary Size")]
    public int VocabularySize => Tokens.Count;
}

/// <summary>
/// Represents tokenizer options provided by runtime callers.
/// </summary>
public sealed class TokenizationOptions
{
    /// <summary>
    /// Defaults to true, unlike the other flags in this class.
    /// </summary>
    [Display(Name = "Add Special Tokens")]
    public bool AddSpecialTokens { get; init; } = true;

    [Display(Name = "Parse Special Tokens")]
    public bool ParseSpecialTokens { get; init; }

    [Display(Name = "Override Add BOS")]
    public bool? OverrideAddBos { get; init; }

    [Display(Name = "Override Add EOS")]
    public bool? OverrideAddEos { get; init; }

    [Display(Name = "Emit Trace")]
    public bool EmitTrace { get; init; }

    [Display(Name = "Invalid UTF-16 Policy")]
    public InvalidUtf16Policy InvalidUtf16Policy { get; init; }
}

/// <summary>
/// Represents detokenization behavior options.
/// </summary>
public sealed class DetokenizationOptions
{
    [Display(Name = "Remove Special Tokens")]
    public bool RemoveSpecialTokens { get; init; } = true;

    [Display(Name = "Unparse Special Tokens")]
    public bool UnparseSpecialTokens { get; init; }

    [Display(Name = "Clean Spaces")]
    public bool CleanSpaces { get; init; }
}

/// <summary>
/// Represents options for metadata-driven tokenizer detokenization.
/// </summary>
public sealed class MetadataDrivenGgufTokenizerDetokenizationOptions
{
    [Display(Name = "Remove Special Tokens")]
    public bool RemoveSpecialTokens { get; init; } = true;

    [Display(Name = "Unparse Special Tokens")]
    public bool UnparseSpecialTokens { get; init; }

    [Display(Name = "Clean Spaces")]
    public bool CleanSpaces { get; init; }

    /// <summary>
    /// Copies the three flags one to one. Both types share the same defaults, so a default instance
    /// maps to a default DetokenizationOptions.
    /// </summary>
    public DetokenizationOptions ToDetokenizationOptions()
    {
        return new DetokenizationOptions
        {
            RemoveSpecialTokens = RemoveSpecialTokens,
            UnparseSpecialTokens = UnparseSpecialTokens,
            CleanSpaces = CleanSpaces
        };
    }
}

/// <summary>
/// Represents tokenization output including token IDs and optional trace entries.
/// </summary>
public sealed class TokenizationResult
{
    [Display(Name = "Tokens")]
    public IReadOnlyList<int> TokenIds { get; init; } = [];

    [Display(Name = "Trace")]
    public IReadOnlyList<string> Trace { get; init; } = [];
}

/// <summary>
/// Represents validation results for GGUF tokenizer metadata.
/// </summary>
public sealed class GgufTokenizerMetadataValidationResult
{
    /// <summary>
    /// Derived from Diagnostics, so any single message makes the result invalid; there is no
    /// separate warning level.
    /// </summary>
    [Display(Name = "Is Valid")]
    public bool IsValid => Diagnostics.Count == 0;

    [Display(Name = "Diagnostics")]
    public IReadOnlyList<string> Diagnostics { get; init; } = [];
}
