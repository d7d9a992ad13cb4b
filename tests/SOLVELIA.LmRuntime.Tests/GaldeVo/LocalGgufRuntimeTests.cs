using System.Security.Cryptography;
using SOLVELIA.LmRuntime.GaldeVo;
using SOLVELIA.LmRuntime.Models.Llama;

namespace SOLVELIA.LmRuntime.Tests.GaldeVo;

public sealed class LocalGgufRuntimeTests : IDisposable
{
    /// <summary>
    /// Each test gets its own temp directory, which is deleted recursively in Dispose.
    /// </summary>
    private readonly DirectoryInfo folder = Directory.CreateTempSubdirectory("galdevo-gguf-");
    private readonly LocalGgufRuntime runtime = new();

    public void Dispose() => folder.Delete(recursive: true);

    /// <summary>
    /// In this context the profile id matches the "p1" in its paths, every path is relative without
    /// "..", and no authority flag is set. Each refusal test below changes one of these.
    /// </summary>
    private static LocalSolveliaRuntimeContext ValidContext() => new()
    {
        LoadedSolveliaProfilePresent = true,
        LoadedSolveliaProfileId = "p1",
        LoadedSolveliaProfileDisplayName = "Profile One",
        LoadedSolveliaLoadSessionId = "load-1",
        LoadedSolveliaUaiRelativePath = "Memories/Profiles/p1/.uai",
        LoadedSolveliaSessionRelativePath = "Memories/Sessions/load-1.json",
        LongTermMemoryRootId = "root-1",
        LongTermMemoryRootRelativePath = "Profiles/p1",
    };

    /// <summary>The tiny Llama with "A" as its end-of-sequence token and room for a chat prompt.</summary>
    private (string Path, LocalGgufFileExpectation Expectation) WriteModel()
    {
        // End-of-sequence is token id 1 ("A"). A context length of 64 leaves room for the chat
        // prompt.
        var path = TestGgufWriter.ForLlama(TinyLlama.Config, TinyLlama.Weights(), TinyLlama.Tokens)
            .Add("tokenizer.ggml.eos_token_id", 1u)
            .Add("llama.context_length", 64u)
            .Save(Path.Combine(folder.FullName, "tiny.gguf"));
        var bytes = File.ReadAllBytes(path);
        // The expectation is taken from the file's own bytes. ToHexString gives uppercase, while
        // the verified identity reports lowercase.
        return (path, new LocalGgufFileExpectation { ModelByteCount = bytes.Length, ModelSha256 = Convert.ToHexString(SHA256.HashData(bytes)) });
    }

    [Fact]
    public void VerifiesTheFileIdentityAndRefusesAnotherDigestOrSize()
    {
        var (path, expected) = WriteModel();

        var identity = runtime.VerifyLocalModelFile(path, expected);
        Assert.Equal((expected.ModelSha256.ToLowerInvariant(), expected.ModelByteCount), (identity.ModelSha256, identity.ModelByteCount));

        // The size is right but the digest is not the file's; the refusal carries the digest
        // actually computed.
        var otherDigest = new LocalGgufFileExpectation { ModelByteCount = expected.ModelByteCount, ModelSha256 = new string('0', 64) };
        // Loading verifies the file too, so a mismatching model is never loaded.
        var refused = Assert.Throws<LocalGgufVerificationException>(() => runtime.LoadVerifiedModel(path, otherDigest));
        Assert.Equal(identity.ModelSha256, refused.ActualSha256);

        // The digest is right but the size is off by one, which is enough to refuse; the refusal
        // reports the real byte count.
        var otherSize = new LocalGgufFileExpectation { ModelByteCount = expected.ModelByteCount + 1, ModelSha256 = expected.ModelSha256 };
        refused = Assert.Throws<LocalGgufVerificationException>(() => runtime.VerifyLocalModelFile(path, otherSize));
        Assert.Equal(expected.ModelByteCount, refused.ActualByteCount);
    }

    [Fact]
    public void VerifiedModelGeneratesFromAChatPromptUntilTheTokenLimitOrEndOfSequence()
    {
        var (path, expected) = WriteModel();
        using var model = runtime.LoadVerifiedModel(path, expected);
        Assert.Equal(1, model.TokenizerMetadata.EosTokenId);
        // A session cannot be created without a valid runtime context.
        Assert.Throws<LocalSolveliaRuntimeContextException>(() => model.CreateSession());

        using var session = model.CreateSession(new LocalGgufSessionContext { SessionId = "chat-1", SolveliaRuntimeContext = ValidContext() });
        // A chat turn whose text ends in the user's words: the tiny model continues "AB" with C, A...
        const string prompt = "user: AB";

        // With MaximumTokens of 1, generation stops after the first token, "C".
        var limited = session.GenerateGreedy(new LocalGgufGenerationRequest { Prompt = prompt, MaximumTokens = 1 });
        Assert.Equal(LlamaGenerationStopReason.MaximumTokens, limited.StopReason);
        Assert.Equal("C", limited.GeneratedText);

        // With room for 4 tokens, generation stops on end-of-sequence after two. The ids are 3 for
        // "C" and then 1, so the end-of-sequence token is included.
        var ended = session.GenerateGreedy(new LocalGgufGenerationRequest { Prompt = prompt, MaximumTokens = 4 });
        Assert.Equal(LlamaGenerationStopReason.EndOfSequence, ended.StopReason);
        Assert.Equal([3, 1], ended.GeneratedTokenIds);
    }

    [Fact]
    public void ValidatesTheRuntimeContextAndRefusesAnInvalidOne()
    {
        var evidence = LocalGgufRuntime.VerifySolveliaRuntimeContext(ValidContext());
        // The context digest is SHA-256 in hex, which is 64 characters.
        Assert.Equal(("p1", 64), (evidence.LoadedSolveliaProfileId, evidence.ContextSha256.Length));

        static LocalSolveliaRuntimeContextFailureCode Refusal(LocalSolveliaRuntimeContext context) =>
            Assert.Throws<LocalSolveliaRuntimeContextException>(() => LocalGgufRuntime.VerifySolveliaRuntimeContext(context)).FailureCode;

        // Each one-field change maps to its own failure code. A changed profile id no longer
        // matches the "p1" paths, and any granted authority counts as escalation.
        Assert.Equal(LocalSolveliaRuntimeContextFailureCode.ProfileNotLoaded, Refusal(ValidContext() with { LoadedSolveliaProfilePresent = false }));
        Assert.Equal(LocalSolveliaRuntimeContextFailureCode.ProfilePathMismatch, Refusal(ValidContext() with { LoadedSolveliaProfileId = "p2" }));
        Assert.Equal(LocalSolveliaRuntimeContextFailureCode.InvalidRelativePath, Refusal(ValidContext() with { LongTermMemoryRootRelativePath = "Profiles/../p1" }));
        Assert.Equal(LocalSolveliaRuntimeContextFailureCode.AuthorityEscalation, Refusal(ValidContext() with { NetworkAccessAllowed = true }));
    }
}
