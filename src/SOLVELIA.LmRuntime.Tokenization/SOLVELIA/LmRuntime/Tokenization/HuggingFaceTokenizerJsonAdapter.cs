using SOLVELIA.LmRuntime.Abstractions;

namespace SOLVELIA.LmRuntime.Tokenization;

/// <summary>
/// Adapter seam for parsing Hugging Face tokenizer.json payloads.
/// Deterministic GGUF tokenization must use embedded GGUF metadata, not per-call JSON parsing.
/// </summary>
public static class HuggingFaceTokenizerJsonAdapter
{
    public static ITokenizer Create(string json)
    {
        ArgumentNullException.ThrowIfNull(json);
        // Malformed JSON still throws a JsonException first. Blank input parses as an empty object
        // and then reaches the unsupported exception.
        using var document = System.Text.Json.JsonDocument.Parse(string.IsNullOrWhiteSpace(json) ? "{}" : json);
        throw new UnsupportedTokenizerException("Embedded Hugging Face tokenizer JSON requires an implemented adapter; whitespace fallback is not allowed for real GGUF metadata.");
    }
}
