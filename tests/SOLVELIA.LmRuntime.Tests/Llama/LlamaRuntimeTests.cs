using SOLVELIA.LmRuntime.Models.Llama;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Tests.Llama;

public sealed class LlamaRuntimeTests : IDisposable
{
    private readonly DirectoryInfo folder = Directory.CreateTempSubdirectory("tiny-llama-");

    public void Dispose() => folder.Delete(recursive: true);

    [Fact]
    public void ArrayModelGeneratesGreedilyAndStopsOnEachRule()
    {
        var session = new LlamaReferenceSession(TinyLlama.Config, TinyLlama.Weights());
        var tokens = new int[8];
        var logits = new float[4];

        // MaximumTokens 4 fills only the first four slots of the eight-slot buffer.
        var result = session.GenerateGreedy([1, 2], tokens, logits, new LlamaGreedyGenerationOptions { MaximumTokens = 4 });
        Assert.Equal([3, 1, 2, 3], tokens[..4]);
        Assert.Equal(LlamaGenerationStopReason.MaximumTokens, result.StopReason);
        // Two prompt tokens plus three generated tokens fed back give position 5. The fourth token
        // is chosen but not yet evaluated.
        Assert.Equal(5, result.Position);
        // The logits are those of the last step, whose highest score is the final token, 3.
        Assert.Equal(3, Array.IndexOf(logits, logits.Max()));

        result = session.GenerateGreedy([1, 2], tokens, logits, new LlamaGreedyGenerationOptions { MaximumTokens = 4, StopTokenIds = [1] });
        // Token 1 is the second token chosen, and it counts toward GeneratedTokenCount.
        Assert.Equal((LlamaGenerationStopReason.StopToken, 2), (result.StopReason, result.GeneratedTokenCount));

        // Eight positions: two prompt tokens, then a token is chosen at each of positions 2..8.
        result = session.GenerateGreedy([1, 2], tokens, logits, new LlamaGreedyGenerationOptions { MaximumTokens = 8 });
        Assert.Equal((LlamaGenerationStopReason.ContextCapacity, 7), (result.StopReason, result.GeneratedTokenCount));
    }

    [Fact]
    public void GgufModelMapsAndMatchesTheArrayModelInF32AndF16()
    {
        var f32 = TinyLlama.Write(Path.Combine(folder.FullName, "tiny-f32.gguf"));
        var f16 = TinyLlama.Write(Path.Combine(folder.FullName, "tiny-f16.gguf"), matrixType: GgmlTensorType.F16);

        // The F32 file is the reference and the F16 file the only candidate; both run on the
        // prompt "AB".
        var parity = new LlamaStorageParityRunner().Run(f32, [f16], "AB", new LlamaParityTolerance());
        Assert.True(parity.Passed);
        Assert.Equal([1, 2], parity.ReferenceResult.PromptTokenIds);
        Assert.Equal((3, "C"), (parity.ReferenceResult.TokenId, parity.ReferenceResult.TokenText));
        Assert.StartsWith("F32:", parity.ReferenceResult.StorageSummary);
        Assert.Contains("F16:", parity.Candidates[0].StorageSummary);

        var array = new LlamaReferenceSession(TinyLlama.Config, TinyLlama.Weights());
        array.Prefill([1, 2]);
        var arrayLogits = new float[4];
        array.CopyLastLogitsTo(arrayLogits);
        // The mapped F32 model must give the same logits as the array model it was written from,
        // within tolerance.
        Assert.True(LlamaLogitComparator.Compare(arrayLogits, parity.ReferenceResult.Logits, new LlamaParityTolerance()).IsWithinTolerance);

        using var model = new LlamaMappedModelLoader().Load(f16);
        using var session = model.CreateReferenceSession();
        var tokens = new int[4];
        session.GenerateGreedy("AB", tokens, new float[4], new LlamaGreedyGenerationOptions { MaximumTokens = 4 });
        Assert.Equal([3, 1, 2, 3], tokens);
        // The F16 weights are used from the mapped file without copying any bytes into managed
        // arrays.
        Assert.Equal(0, model.WeightSource.ManagedCopiedByteCount);
    }

    [Fact]
    public void Q8_0ModelWhoseRowsAreNotWholeBlocksGeneratesAsItsF32Copy()
    {
        var generated = new[] { GgmlTensorType.F32, GgmlTensorType.Q8_0 }.Select(type =>
        {
            // The writer chunks each flat tensor into 32-value Q8_0 blocks, so with WideConfig a
            // block spans two rows.
            var path = TestGgufWriter.ForLlama(TinyLlama.WideConfig, TinyLlama.WideWeights(), TinyLlama.Tokens, type).Save(Path.Combine(folder.FullName, $"wide-{type}.gguf"));
            using var model = new LlamaMappedModelLoader().Load(path);
            using var session = model.CreateReferenceSession();
            var tokens = new int[4];
            session.GenerateGreedy("AB", tokens, new float[4], new LlamaGreedyGenerationOptions { MaximumTokens = 4 });
            return tokens;
        }).ToArray();

        Assert.Equal([3, 1, 2, 3], generated[0]);
        // Q8_0 rounding must not change any greedy choice.
        Assert.Equal(generated[0], generated[1]);
    }

    [Fact]
    public void MissingOutputTensorIsTiedToTheTokenEmbeddings()
    {
        // tiedOutput leaves output.weight out of the file.
        using var model = new LlamaMappedModelLoader().Load(TinyLlama.Write(Path.Combine(folder.FullName, "tied.gguf"), tiedOutput: true));
        Assert.Equal(TensorBindingStorageKind.Alias, model.Weights.Output.Binding.StorageKind);
        Assert.True(model.WeightSource.UsesTiedOutputProjection);

        // The embeddings are the identity, so the tied projection repeats the last token.
        using var session = model.CreateReferenceSession();
        Assert.Equal(2, session.DecodeOneGreedy("AB").TokenId);
    }

    [Fact]
    public void SavedSessionReloadsToTheSameContinuationAndRefusesTampering()
    {
        var path = TinyLlama.Write(Path.Combine(folder.FullName, "tiny.gguf"));
        using var model = new LlamaMappedModelLoader().Load(path, new LlamaMappedModelLoadOptions { ComputeModelSha256 = true });
        // The state folder does not exist yet, so SaveState has to create it.
        var statePath = Path.Combine(folder.FullName, "state", "session.bin");

        using var first = model.CreateReferenceSession();
        first.DecodeOneGreedy("AB");
        var saved = first.SaveState(statePath);
        // DecodeOneGreedy evaluates only the two prompt tokens; the chosen token is not yet in the
        // cache.
        Assert.Equal((2, 2), (saved.Snapshot.Position, saved.Snapshot.KeyValueCache.UsedTokenCount));
        // The first session keeps going after saving. This gives the continuation that the
        // restored session must reproduce.
        var (expectedTokens, expectedLogits) = Continue(first);

        using var second = model.CreateReferenceSession();
        second.LoadState(statePath);
        var (tokens, logits) = Continue(second);
        Assert.Equal([3, 1, 2], expectedTokens);
        Assert.Equal(expectedTokens, tokens);
        // Logits must match exactly, not within a tolerance.
        Assert.Equal(expectedLogits, logits);

        var tampered = File.ReadAllBytes(statePath);
        // Flipping one bit in the middle of the file must make RestoreState refuse the whole
        // state.
        tampered[tampered.Length / 2] ^= 1;
        Assert.Throws<InvalidDataException>(() => second.RestoreState(tampered));
    }

    private static (int[] Tokens, float[] Logits) Continue(LlamaMappedReferenceSession session)
    {
        var tokens = new int[3];
        var logits = new float[4];
        // An empty prompt with ResetSession false continues from the state already in the session.
        session.GenerateGreedy(string.Empty, tokens, logits, new LlamaGreedyGenerationOptions { MaximumTokens = 3, ResetSession = false });
        return (tokens, logits);
    }
}
