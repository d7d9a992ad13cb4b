using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Tests.Core;

namespace GaldeVo.Connect.Tests.GgufWorker;

public sealed class GgufWorkerProcessTests
{
    [Fact]
    public async Task WorkerStreamsTokenEventsAndOneTerminalEventWithItsGeneratedOutputEvidence()
    {
        using var folder = new TempFolder();
        var model = GgufWorkerProcess.WriteModel(folder.File("tiny.gguf"));

        var (exitCode, events) = await GgufWorkerProcess.RunAsync(GgufWorkerProcess.Request(model));

        Assert.Equal(0, exitCode);
        Assert.All(events, item => Assert.Equal("session-1", item.SessionId));
        var tokens = events.Where(item => item.Kind == LocalModelWorkerStreamEventKind.Token).ToList();
        // "A" is the end-of-sequence token, yet it is still streamed: "C" then "A".
        Assert.Equal("CA", string.Concat(tokens.Select(item => item.Content)));
        var terminal = Assert.Single(events, item => item.Terminal);
        // The terminal event must come last and be the only one.
        Assert.Same(events[^1], terminal);
        Assert.Equal(LocalModelWorkerStreamEventKind.Completed, terminal.Kind);
        var evidence = terminal.GeneratedOutputEvidence!;
        // Two one-character tokens give 2 generated tokens, 2 token events and 2 streamed
        // characters.
        Assert.Equal((2, tokens.Count, 2, true), (evidence.GeneratedTokenCount, evidence.EmittedTokenEventCount, evidence.StreamedContentCharacterCount, evidence.Completed));
        Assert.False(evidence.PromptTextPersisted || evidence.GeneratedTextPersisted);
        Assert.True(evidence.RuntimeAdapterDeviceObservation.CpuExecutionObserved);
    }

    [Fact]
    public async Task WorkerRefusesBadSettingsWithTheGenerationFindingsAndABlockedTerminalEvent()
    {
        using var folder = new TempFolder();
        var model = GgufWorkerProcess.WriteModel(folder.File("tiny.gguf"));
        // Each field breaks one rule: 2.5 is above 2, top-p 0 is not above 0, zero output tokens,
        // a negative window, and 2 compacted sources for 1.
        var request = GgufWorkerProcess.Request(model) with
        {
            Temperature = 2.5,
            TopP = 0,
            MaximumOutputTokens = 0,
            ContextWindowTokens = -1,
            AssemblySourceCount = 1,
            AssemblyCompactedSourceCount = 2,
        };

        var (exitCode, events) = await GgufWorkerProcess.RunAsync(request);

        // Refused settings exit with 2, where a completed run exits with 0.
        Assert.Equal(2, exitCode);
        var blocked = Assert.Single(events);
        Assert.Equal((LocalModelWorkerStreamEventKind.Blocked, true, "session-1"), (blocked.Kind, blocked.Terminal, blocked.SessionId));
        Assert.Null(blocked.GeneratedOutputEvidence);
        // Assert.Equal on the list fixes both the wording and the order in which the findings are
        // reported.
        Assert.Equal(
        [
            "GGUF worker adapter blocked: sampling temperature must be between 0 and 2.",
            "GGUF worker adapter blocked: sampling top-p must be greater than 0 and less than or equal to 1.",
            "GGUF worker adapter blocked: maximum output token count must be greater than 0.",
            "GGUF worker adapter blocked: context window token count cannot be negative.",
            "GGUF worker adapter blocked: compacted prompt assembly count cannot exceed source count.",
        ], blocked.Findings);
    }
}
