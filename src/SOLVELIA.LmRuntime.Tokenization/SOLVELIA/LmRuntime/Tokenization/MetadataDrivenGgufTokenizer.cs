using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Abstractions;
using SOLVELIA.LmRuntime.Contracts;

namespace SOLVELIA.LmRuntime.Tokenization;

/// <summary>
///     Metadata-driven GGUF tokenizer and detokenizer orchestrator.
/// </summary>
/// <remarks>
///     This class owns the lifecycle common to all supported GGUF tokenizer
///     families: special-token partitioning, producer policy resolution,
///     result assembly, trace assembly, and diagnostic message generation.
///     Model-family algorithms are delegated to <see cref="IGgufTokenizerEngine"/>
///     instances. The single-argument constructor selects the tokenizer
///     family automatically.
/// </remarks>
public sealed class MetadataDrivenGgufTokenizer : ITokenizer, IGgufTokenizer
{
    private readonly IGgufTokenizerEngine _engine;
    private readonly Dictionary<int, GgufToken> _tokensById;
    private readonly SpecialTokenPartitioner _partitioner = new();

    /// <summary>
    ///     Creates an orchestrator using the built-in metadata-driven engine
    ///     factory.
    /// </summary>
    /// <param name="metadata">The validated tokenizer metadata extracted from
    ///     a GGUF file.</param>
    public MetadataDrivenGgufTokenizer(GgufTokenizerMetadata metadata)
        : this(metadata, GgufTokenizerEngineFactory.Create(metadata))
    {
    }

    /// <summary>
    ///     Creates an orchestrator with an explicitly selected tokenizer engine.
    /// </summary>
    /// <param name="metadata">The validated tokenizer metadata extracted from
    ///     a GGUF file.</param>
    /// <param name="engine">The model-family-specific tokenizer engine.</param>
    public MetadataDrivenGgufTokenizer(
        GgufTokenizerMetadata metadata,
        IGgufTokenizerEngine engine)
    {
        Metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
        _engine = engine ?? throw new ArgumentNullException(nameof(engine));

        GgufTokenizerMetadataValidationResult validation = GgufTokenizerMetadataValidator.Validate(metadata);
        if (!validation.IsValid)
        {
            // Invalid metadata fails at construction with every diagnostic, one per line, rather
            // than on the first encode.
            throw new InvalidGgufTokenizerException(string.Join(Environment.NewLine, validation.Diagnostics));
        }

        _tokensById = metadata.Tokens.ToDictionary(token => token.TokenId);
    }

    /// <summary>Tokenizer family name supplied by the selected engine.</summary>
    [Display(Name = "Name")]
    public string Name => _engine.Name;

    /// <summary>
    ///     Tokenizer metadata this instance was created with.
    /// </summary>
    [Display(Name = "Metadata")]
    public GgufTokenizerMetadata Metadata { get; }

    /// <summary>
    ///     Returns token strings by encoding and then looking up the produced
    ///     identifiers. For byte-level models this can expose visible marker
    ///     representations, not original text bytes.
    /// </summary>
    public IReadOnlyList<string> Tokenize(string text)
        => Encode(text)
            .Select(tokenId => _tokensById.TryGetValue(tokenId, out GgufToken? token) && token is not null
                ? token.Text
                : $"<{tokenId}>")
            .ToArray();

    /// <summary>
    ///     Convenience wrapper for callers that only need BOS/EOS controls.
    /// </summary>
    public IReadOnlyList<int> Encode(
        string text,
        bool addBos = false,
        bool addEos = false)
        => Encode(
            text,
            new TokenizationOptions
            {
                AddSpecialTokens = addBos || addEos,
                OverrideAddBos = addBos,
                OverrideAddEos = addEos,
                ParseSpecialTokens = true
            }).TokenIds;

    /// <summary>
    ///     Encodes text using explicit per-request policy, partitions configured
    ///     special tokens, delegates raw fragments to the model-family engine,
    ///     and inserts BOS/EOS only when policy permits.
    /// </summary>
    public TokenizationResult Encode(string text, TokenizationOptions options)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentNullException.ThrowIfNull(options);

        // Text is normalized before partitioning, so special-marker matching and engine input see
        // the same string.
        text = TokenizerTextSafety.NormalizeUtf16(text, options.InvalidUtf16Policy);
        List<int> tokenIds = [];
        List<string>? trace = options.EmitTrace ? [] : null;

        // An explicit override wins in both directions; with none, a marker is added only when the
        // request allows special tokens and the metadata says yes.
        bool addBos = options.OverrideAddBos ??
                      (options.AddSpecialTokens && Metadata.AddBos == true);
        bool addEos = options.OverrideAddEos ??
                      (options.AddSpecialTokens && Metadata.AddEos == true);

        if (addBos)
        {
            AddConfiguredSpecialToken(Metadata.SpecialTokens.BosTokenId, "bos", tokenIds, trace);
        }

        IReadOnlyList<SpecialTokenFragment> fragments = _partitioner.Partition(
            text,
            Metadata,
            options.ParseSpecialTokens);

        // The engine is told whether a fragment is the first text fragment and whether it directly
        // follows a special marker, so families that treat leading spaces differently can decide.
        bool first = true;
        bool previousWasSpecial = false;
        foreach (SpecialTokenFragment fragment in fragments)
        {
            if (fragment.Kind == SpecialTokenFragmentKind.Token)
            {
                // A special fragment without an identifier adds nothing but still counts as a
                // special predecessor for the next text fragment.
                if (fragment.TokenId is int specialTokenId)
                {
                    tokenIds.Add(specialTokenId);
                    trace?.Add($"special:{specialTokenId}");
                }

                previousWasSpecial = true;
                continue;
            }

            _engine.EncodeRaw(
                fragment.Text,
                new TokenizerFragmentContext
                {
                    IsFirstFragment = first,
                    PreviousFragmentWasSpecial = previousWasSpecial
                },
                tokenIds,
                trace);

            // Only text fragments clear the first flag, so text after a leading special marker is
            // still reported as first.
            first = false;
            previousWasSpecial = false;
        }

        if (addEos)
        {
            AddConfiguredSpecialToken(Metadata.SpecialTokens.EosTokenId, "eos", tokenIds, trace);
        }

        return new TokenizationResult
        {
            TokenIds = tokenIds,
            Trace = trace?.ToArray() ?? Array.Empty<string>()
        };
    }

    /// <summary>
    ///     Decodes token identifiers with default detokenization options.
    /// </summary>
    public string Decode(IEnumerable<int> tokenIds)
    {
        ArgumentNullException.ThrowIfNull(tokenIds);
        return Decode(tokenIds.ToArray(), new DetokenizationOptions());
    }

    /// <inheritdoc />
    public string Decode(IReadOnlyList<int> tokenIds, DetokenizationOptions options)
        => _engine.Decode(tokenIds, options);

    /// <summary>
    ///     Decodes token identifiers with orchestrator-level detokenization
    ///     options and projects those options to the engine-neutral option type.
    /// </summary>
    public string Decode(
        IReadOnlyList<int> tokenIds,
        MetadataDrivenGgufTokenizerDetokenizationOptions options)
    {
        ArgumentNullException.ThrowIfNull(tokenIds);
        ArgumentNullException.ThrowIfNull(options);

        // The GGUF metadata can describe controls without dictating whether a
        // caller wants them removed. Keep that policy fully caller-owned here.
        return Decode(tokenIds, options.ToDetokenizationOptions());
    }

    /// <summary>
    ///     Counts tokens with <see cref="Encode(string, bool, bool)"/>.
    /// </summary>
    public int CountTokens(string text) => Encode(text).Count;

    /// <summary>
    ///     Counts chat-message content. Chat template expansion is intentionally
    ///     not embedded in the tokenizer executor.
    /// </summary>
    public TokenCountResult CountTokens(IEnumerable<LlmMessage> messages)
    {
        ArgumentNullException.ThrowIfNull(messages);
        int total = 0;
        foreach (LlmMessage message in messages)
        {
            // Checked addition throws on overflow rather than returning a wrapped, negative total.
            total = checked(total + CountTokens(message.Content));
        }

        return new TokenCountResult
        {
            TokenCount = total,
            Tokenizer = Name
        };
    }

    private static void AddConfiguredSpecialToken(
        int? tokenId,
        string label,
        ICollection<int> destination,
        ICollection<string>? trace)
    {
        // A requested start or end marker that the metadata does not define throws instead of
        // being skipped silently, so counts and sequences never lose it unnoticed.
        if (tokenId is not int value)
        {
            throw new InvalidGgufTokenizerException(
                "Tokenization requested " + label.ToUpperInvariant() +
                " insertion, but the GGUF metadata does not define that token identifier.");
        }

        destination.Add(value);
        trace?.Add($"{label}:{value}");
    }
}
