using System.Collections.Generic;
using SOLVELIA.LmRuntime.Contracts;

namespace SOLVELIA.LmRuntime.Abstractions;

/// <summary>
/// Turns text into token identifiers and back, and counts the tokens of text and chat messages.
/// </summary>
public interface ITokenizer
{
    /// <summary>Gets the tokenizer name reported in token counts.</summary>
    string Name { get; }

    /// <summary>Splits text into token strings.</summary>
    IReadOnlyList<string> Tokenize(string text);

    /// <summary>Encodes text, optionally adding the beginning- and end-of-sequence tokens.</summary>
    IReadOnlyList<int> Encode(string text, bool addBos = false, bool addEos = false);

    /// <summary>Decodes token identifiers into text.</summary>
    string Decode(IEnumerable<int> tokenIds);

    /// <summary>Counts the tokens of one text.</summary>
    int CountTokens(string text);

    /// <summary>Counts the tokens of the content of chat messages.</summary>
    TokenCountResult CountTokens(IEnumerable<LlmMessage> messages);
}
