using System.Text;
using SOLVELIA.LmRuntime.Contracts;

namespace SOLVELIA.LmRuntime.Tokenization;

/// <summary>
/// Provides deterministic rendering behavior for LLM chat prompt construction.
/// </summary>
public sealed class ChatTemplateRenderer
{
    /// <summary>
    /// Renders a series of chat messages into a single prompt string.
    /// </summary>
    public string Render(IEnumerable<LlmMessage> messages)
    {
        // Each message becomes an opening role tag, the content and a closing tag, every piece on
        // its own line. Content is appended unescaped.
        ArgumentNullException.ThrowIfNull(messages);

        StringBuilder builder = new();

        foreach (LlmMessage message in messages)
        {
            // The role name is the enum member name lowercased with invariant culture, so a User
            // role yields "<user>" on any machine culture.
            string role = message.Role.ToString().ToLowerInvariant();
            _ = builder.Append('<').Append(role).Append('>').Append('\n');
            _ = builder.Append(message.Content).Append('\n');
            _ = builder.Append("</").Append(role).Append('>').Append('\n');
        }

        return builder.ToString();
    }
}
