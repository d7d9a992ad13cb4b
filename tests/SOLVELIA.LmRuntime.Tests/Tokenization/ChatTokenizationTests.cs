using System.Text;
using SOLVELIA.LmRuntime.Contracts;
using SOLVELIA.LmRuntime.Tokenization;

namespace SOLVELIA.LmRuntime.Tests.Tokenization;

public sealed class ChatTokenizationTests
{
    private static readonly LlmMessage[] Chat =
    [
        new() { Role = LlmMessageRole.System, Content = "hello" },
        new() { Role = LlmMessageRole.User, Content = "hello world" }
    ];

    [Fact]
    public void CountTokens_SumsMessageContentTokens()
    {
        var count = GgufTokenizerFactoryTests.CreateGpt2().CountTokens(Chat);

        Assert.Equal(3, count.TokenCount);
        Assert.Equal("gpt2-byte-bpe-gguf-v1", count.Tokenizer);
    }

    [Fact]
    public void TruncateMessages_DropsOldestUntilWithinBudget()
    {
        var truncator = new TokenBudgetTruncator();
        var tokenizer = GgufTokenizerFactoryTests.CreateGpt2();

        Assert.Equal([Chat[1]], truncator.TruncateMessages(Chat, tokenizer, maxTokens: 2));
        Assert.Empty(truncator.TruncateMessages(Chat, tokenizer, maxTokens: 1));
    }

    [Fact]
    public void Render_WrapsEachMessageInItsRoleTagsInOrder()
    {
        string rendered = new ChatTemplateRenderer().Render(Chat);
        var report = new ChatTemplateConformanceSuite().RenderAndValidate("[{{ messages }}]", Chat);

        Assert.Equal("<system>\nhello\n</system>\n<user>\nhello world\n</user>\n", rendered);
        Assert.Empty(report.Mismatches);
        Assert.Empty(new ChatTemplateConformanceSuite().RenderAndValidate("[{{ messages }}]", [Chat[0], Chat[1], Chat[0]]).Mismatches);
        Assert.Equal(2, new ChatTemplateConformanceSuite().RenderAndValidate("[]", Chat).Mismatches.Count);
    }

    [Fact]
    public void StreamingDecode_HoldsSplitCharacterUntilComplete_AndRefusesInvalidBytes()
    {
        var decoder = new StreamingUtf8TokenDecoder();
        byte[] bytes = Encoding.UTF8.GetBytes("né");

        Assert.Equal("n", decoder.Decode(bytes.AsSpan(0, 2)));
        Assert.Equal("é", decoder.Decode(bytes.AsSpan(2), flush: true));
        Assert.Throws<DecoderFallbackException>(() => decoder.Decode([0xFF], flush: true));
    }
}
