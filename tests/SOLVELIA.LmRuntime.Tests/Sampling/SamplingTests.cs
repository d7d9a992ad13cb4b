using System.Text;
using SOLVELIA.LmRuntime.Sampling;

namespace SOLVELIA.LmRuntime.Tests.Sampling;

public sealed class SamplingTests
{
    /// <summary>
    /// Ranked by logit, the indices are 1 (2.0), 4 (1.9), 2 (1.5), 0 (0.5) and 3 (−1.0).
    /// </summary>
    private static readonly float[] Logits = [0.5f, 2.0f, 1.5f, -1.0f, 1.9f];

    [Fact]
    public void SeededTopKRunRepeatsAndStaysInsideTheTopK()
    {
        var options = new SamplingOptions { Temperature = 0.8f, TopK = 2, Seed = 42 };

        // Each draw starts a fresh SamplingState from the same seed, so both sequences must be
        // identical.
        int[] first = Draw(options, 32);
        int[] second = Draw(options, 32);

        Assert.Equal(first, second);
        // With TopK 2, only indices 1 and 4 can be drawn.
        Assert.All(first, token => Assert.Contains(token, new[] { 1, 4 }));
        Assert.Equal([1, 4, 2], TopKSelector.SelectTopK(Logits, 3).Select(score => score.TokenIndex));
        Assert.NotEqual(new Xoshiro256StarStar(1).NextUInt64(), new Xoshiro256StarStar(2).NextUInt64());
    }

    [Fact]
    public void ZeroTemperatureIsGreedy()
    {
        var options = new SamplingOptions { Temperature = 0.0f };
        SamplingDecision decision = ProbabilitySampler.Select(Logits, options, new SamplingState(options));

        Assert.True(decision.IsGreedy);
        // Temperature 0 takes the highest logit, index 1.
        Assert.Equal(1, decision.TokenId);
    }

    [Fact]
    public void StopSequenceSplitAcrossTokensEndsGenerationAndHidesTheStopText()
    {
        var controller = new GenerationController(8, 3, new SamplingOptions { StopSequences = ["END"] });

        // The trailing "E" may begin "END", so it is held back and only "Hi " is visible.
        byte[] visible = [.. controller.AcceptToken(0, "Hi E"u8).VisibleBytes];
        GenerationStepResult last = controller.AcceptToken(1, "ND!"u8);

        Assert.Equal(GenerationFinishReason.StopText, last.FinishReason);
        // Neither the stop text nor the "!" after it is ever shown.
        Assert.Equal("Hi ", Encoding.UTF8.GetString([.. visible, .. last.VisibleBytes]));
        // A finished controller refuses further tokens.
        Assert.Throws<InvalidOperationException>(() => controller.AcceptToken(2, "x"u8));
    }

    [Fact]
    public void ShorterStopInsideAHeldLongerStopEndsGenerationAndALimitFlushesHeldBytes()
    {
        var controller = new GenerationController(8, 0, new SamplingOptions { StopSequences = ["\nUser:", "User"] });
        // "\nUser:" cannot complete because 's' follows, but "User" matches inside it. The held
        // "\n" is released before the stop.
        GenerationStepResult stopped = controller.AcceptToken(0, "Hi\nUsers"u8);

        Assert.Equal(GenerationFinishReason.StopText, stopped.FinishReason);
        Assert.Equal("Hi\n", Encoding.UTF8.GetString(stopped.VisibleBytes));

        var limited = new GenerationController(8, 0, new SamplingOptions { StopSequences = ["END"], MaximumGeneratedTokens = 1 });
        // Reaching the token limit leaves the "E" held, and CompleteVisibleBytes flushes it.
        byte[] visible = [.. limited.AcceptToken(0, "Hi E"u8).VisibleBytes, .. limited.CompleteVisibleBytes()];

        Assert.Equal(GenerationFinishReason.TokenLimit, limited.FinishReason);
        Assert.Equal("Hi E", Encoding.UTF8.GetString(visible));
    }

    [Fact]
    public void ControllerStopsAtStopTokenAndTokenLimit()
    {
        var stopping = new GenerationController(8, 0, new SamplingOptions { StopTokenIds = new HashSet<int> { 7 } });
        Assert.Equal(GenerationFinishReason.StopToken, stopping.AcceptToken(7, "</s>"u8).FinishReason);
        // The stop token itself is not added to the output.
        Assert.Empty(stopping.OutputTokenIds);

        var limited = new GenerationController(8, 0, new SamplingOptions { MaximumGeneratedTokens = 2 });
        Assert.Equal(GenerationFinishReason.None, limited.AcceptToken(1, "a"u8).FinishReason);
        Assert.Equal(GenerationFinishReason.TokenLimit, limited.AcceptToken(2, "b"u8).FinishReason);
        // The token that reaches the limit is still counted.
        Assert.Equal(2, limited.Usage.CompletionTokens);
    }

    [Fact]
    public void OptionsRefuseOutOfRangeValues()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => new SamplingOptions { Temperature = -1f }.Validate(8));
        Assert.Throws<ArgumentOutOfRangeException>(() => new SamplingOptions { TopP = 1.5f }.Validate(8));
        // With a vocabulary of 8, the valid ids are 0 to 7.
        Assert.Throws<ArgumentException>(() => new SamplingOptions { StopTokenIds = new HashSet<int> { 8 } }.Validate(8));
        Assert.Throws<ArgumentException>(() => new SamplingOptions { StopSequences = [""] }.Validate(8));
    }

    private static int[] Draw(SamplingOptions options, int count)
    {
        var state = new SamplingState(options);
        return Enumerable.Range(0, count).Select(_ => ProbabilitySampler.Select(Logits, options, state).TokenId).ToArray();
    }
}
