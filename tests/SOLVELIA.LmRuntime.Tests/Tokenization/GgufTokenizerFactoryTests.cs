using SOLVELIA.LmRuntime.Abstractions;
using SOLVELIA.LmRuntime.Gguf;
using SOLVELIA.LmRuntime.Tokenization;

namespace SOLVELIA.LmRuntime.Tests.Tokenization;

public sealed class GgufTokenizerFactoryTests
{
    // Byte-level vocabulary: "Ġ" is the GPT-2 visible form of a space byte.
    internal static readonly string[] Gpt2Tokens =
        ["<s>", "</s>", "h", "e", "l", "o", "Ġ", "w", "r", "d", "he", "ll", "llo", "hello", "Ġw", "or", "Ġwor", "ld", "Ġworld"];

    /// <summary>
    /// Merge rank is list order. "hello" builds through he, ll, llo and then hello (id 13).
    /// "Ġworld" builds through Ġw, or, Ġwor, ld and then Ġworld (id 18).
    /// </summary>
    internal static readonly string[] Gpt2Merges = ["h e", "l l", "ll o", "he llo", "Ġ w", "o r", "Ġw or", "l d", "Ġwor ld"];

    internal static ITokenizer CreateGpt2() => new GgufTokenizerFactory().Create(Model(
        ("tokenizer.ggml.model", "gpt2"),
        ("tokenizer.ggml.tokens", Gpt2Tokens),
        ("tokenizer.ggml.token_type", Gpt2Tokens.Select((_, id) => id < 2 ? 3 : 1).ToArray()),
        ("tokenizer.ggml.merges", Gpt2Merges),
        ("tokenizer.ggml.bos_token_id", 0u),
        ("tokenizer.ggml.eos_token_id", 1u)));

    [Fact]
    public void Create_Gpt2Metadata_EncodesByMergeRankAndDecodesBack()
    {
        ITokenizer tokenizer = CreateGpt2();

        IReadOnlyList<int> ids = tokenizer.Encode("hello world", addBos: true);

        Assert.IsType<Gpt2BpeTokenizer>(tokenizer);
        // BOS (0) is prepended, and Decode leaves it out of the text.
        Assert.Equal([0, 13, 18], ids);
        Assert.Equal("hello world", tokenizer.Decode(ids));
    }

    [Fact]
    public void Create_SentencePieceMetadata_MergesByScoreWithByteFallback()
    {
        string[] tokens = ["<unk>", "<s>", "</s>", "▁", "h", "i", "▁h", "▁hi", "<0xC3>", "<0xA9>", "<0x0A>"];
        ITokenizer tokenizer = new GgufTokenizerFactory().Create(Model(
            ("tokenizer.ggml.model", "llama"),
            ("tokenizer.ggml.tokens", tokens),
            ("tokenizer.ggml.scores", new[] { 0f, 0f, 0f, -3f, -4f, -4f, -2f, -1f, 0f, 0f, 0f }),
            ("tokenizer.ggml.token_type", new[] { 2, 3, 3, 1, 1, 1, 1, 1, 6, 6, 6 }),
            ("tokenizer.ggml.add_space_prefix", true),
            ("tokenizer.ggml.unknown_token_id", 0u),
            ("tokenizer.ggml.bos_token_id", 1u)));

        // The space prefix makes "▁hi▁é". ▁h (-2) and then ▁hi (-1) merge by score. The lone ▁
        // stays id 3, and é has no piece, so it falls back to bytes C3 and A9.
        IReadOnlyList<int> ids = tokenizer.Encode("hi é", addBos: true);

        Assert.IsType<SentencePieceGgufTokenizer>(tokenizer);
        Assert.Equal([1, 7, 3, 8, 9], ids);
        Assert.Equal(" hi é", tokenizer.Decode(ids));
        // Only a space becomes the marker; a newline falls back to its byte token.
        Assert.Equal([7, 10, 4, 5], tokenizer.Encode("hi\nhi"));
        // The prefix space survives decoding. After the newline, "hi" has no marker, so h and i
        // stay separate.
        Assert.Equal(" hi\nhi", tokenizer.Decode([7, 10, 4, 5]));
    }

    [Fact]
    public void Create_RefusesUnknownFamilyInvalidMetadataAndUndefinedBos()
    {
        var factory = new GgufTokenizerFactory();
        string[] tokens = ["a"];

        // An unknown family fails as unsupported. GPT-2 without merges fails as invalid.
        Assert.Throws<UnsupportedTokenizerException>(() => factory.Create(Model(("tokenizer.ggml.model", "rwkv"), ("tokenizer.ggml.tokens", tokens))));
        Assert.Throws<InvalidGgufTokenizerException>(() => factory.Create(Model(("tokenizer.ggml.model", "gpt2"), ("tokenizer.ggml.tokens", tokens))));
        // A missing BOS id does not block creation; it fails only when BOS is requested.
        ITokenizer noBos = factory.Create(Model(("tokenizer.ggml.model", "llama"), ("tokenizer.ggml.tokens", tokens)));
        Assert.Throws<InvalidGgufTokenizerException>(() => noBos.Encode("a", addBos: true));
    }

    [Fact]
    public void Validate_ReportsEveryRefusal()
    {
        // Each field trips one diagnostic: 3 scores and 1 type for 2 tokens, BOS id 2 out of
        // range, the pre value, a merge without a space, a merge naming absent "c", and the
        // charsmap. "a b" is valid.
        var metadata = new GgufTokenizerMetadata
        {
            TokenizerModel = "gpt2",
            PreTokenizer = "qwen2",
            Tokens = [new GgufToken { TokenId = 0, Text = "a" }, new GgufToken { TokenId = 1, Text = "b" }],
            Merges = ["a b", "ab", "a c"],
            ScoresPresent = true,
            SourceScoreCount = 3,
            TokenTypesPresent = true,
            SourceTokenTypeCount = 1,
            SpecialTokens = new GgufSpecialTokenMap { BosTokenId = 2 },
            PrecompiledCharsMap = [1]
        };

        IReadOnlyList<string> diagnostics = GgufTokenizerMetadataValidator.Validate(metadata).Diagnostics;
        IReadOnlyList<string> empty = GgufTokenizerMetadataValidator.Validate(new GgufTokenizerMetadata()).Diagnostics;
        // The uppercase "GPT2" is still treated as GPT-2, so the only complaint is the missing
        // merges.
        IReadOnlyList<string> noMerges = GgufTokenizerMetadataValidator.Validate(new GgufTokenizerMetadata { TokenizerModel = "GPT2", Tokens = metadata.Tokens }).Diagnostics;

        // Assert.Collection pins both the count and the order of diagnostics.
        Assert.Collection(diagnostics,
            d => Assert.StartsWith("tokenizer.ggml.scores length 3", d),
            d => Assert.StartsWith("tokenizer.ggml.token_type length 1", d),
            d => Assert.StartsWith("Special token id 2", d),
            d => Assert.StartsWith("Unsupported tokenizer.ggml.pre value 'qwen2'", d),
            d => Assert.StartsWith("Malformed BPE merge rule 'ab'", d),
            d => Assert.StartsWith("BPE merge rule 'a c' references", d),
            d => Assert.StartsWith("tokenizer.ggml.precompiled_charsmap", d));
        Assert.Equal(["Missing tokenizer.ggml.model.", "Missing tokenizer.ggml.tokens or token array is empty."], empty);
        Assert.Equal(["GPT-2/BPE tokenizer metadata requires tokenizer.ggml.merges for parity mode."], noMerges);
    }

    private static GgufModel Model(params (string Key, object Value)[] entries) => new()
    {
        Metadata = entries.ToDictionary(entry => entry.Key, entry => Value(entry.Value), StringComparer.Ordinal)
    };

    /// <summary>
    /// Ids must be passed as uint to be stored as UInt32; a plain int becomes Int32. Arrays recurse
    /// per element, and any other type throws.
    /// </summary>
    private static GgufMetadataValue Value(object value) => value switch
    {
        string text => GgufMetadataValue.Create(GgufMetadataValueType.String, text),
        bool flag => GgufMetadataValue.Create(GgufMetadataValueType.Bool, flag),
        uint number => GgufMetadataValue.Create(GgufMetadataValueType.UInt32, number),
        Array items => GgufMetadataValue.Create(GgufMetadataValueType.Array, new GgufMetadataArray
        {
            Items = items.Cast<object>().Select(Value).ToArray()
        }),
        float single => GgufMetadataValue.Create(GgufMetadataValueType.Float32, single),
        int integer => GgufMetadataValue.Create(GgufMetadataValueType.Int32, integer),
        _ => throw new ArgumentOutOfRangeException(nameof(value))
    };
}
