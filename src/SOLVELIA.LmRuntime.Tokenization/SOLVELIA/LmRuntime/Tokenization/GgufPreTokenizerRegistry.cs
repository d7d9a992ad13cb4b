namespace SOLVELIA.LmRuntime.Tokenization;

/// <summary>Known GGUF pre-tokenizer strategy names accepted by the deterministic engines.</summary>
public static class GgufPreTokenizerRegistry
{
    private static readonly HashSet<string> Supported = new(StringComparer.OrdinalIgnoreCase)
    {
        "default",
        "gpt2"
    };

    /// <summary>Returns true when the declared strategy has a deterministic implementation.</summary>
    public static bool IsSupported(string? name) => string.IsNullOrWhiteSpace(name) || Supported.Contains(name);

    /// <summary>Returns supported strategy names in ordinal order.</summary>
    public static IReadOnlyList<string> GetSupportedNames() => Supported.OrderBy(value => value, StringComparer.Ordinal).ToArray();
}
