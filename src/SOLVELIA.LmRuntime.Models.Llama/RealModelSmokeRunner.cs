/*
 * Runs a gated, staged smoke check of a local GGUF model and reports how far it got. Run creates a
 * RealModelSmokeExecution, which validates options, checks the gate variable and resolves the
 * model path. It then passes the execution through the stages from RealModelSmokeStagePipeline in
 * order: parse, tokenizer, tensor binding and one-token decode. Stages read and write shared state
 * on the execution, and the tokenizer and binding stages need the catalog stored by the parse
 * stage. A NotSupportedException ends the run with a recorded diagnostic, any other exception
 * escapes Run, and BuildArtifact turns the shared state into a RealModelSmokeArtifact.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using SOLVELIA.LmRuntime.Gguf;
using SOLVELIA.LmRuntime.Tokenization;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// Runs the real-model smoke stages in order up to the requested stage and builds the
/// resulting artifact.
/// </summary>
public sealed class RealModelSmokeRunner
{
    /// <summary>
    /// Stages beyond options.Stage are cut off by comparing enum values, so the pipeline order must
    /// match the order of the RealModelSmokeStage values. With the values in pipeline order,
    /// requesting Tokenizer runs parse and tokenizer and stops before binding.
    /// </summary>
    public RealModelSmokeArtifact Run(RealModelSmokeOptions options)
    {
        var execution = RealModelSmokeExecution.Create(options);
        foreach(var stage in RealModelSmokeStagePipeline.OrderedStages)
        {
            if(stage.Stage > options.Stage){
                break;
            }
            if(!execution.TryExecute(stage)){
                break;
            }
        }
        // If the parse stage itself reports NotSupportedException, no catalog is stored, and
        // BuildArtifact throws InvalidOperationException instead of returning an artifact.
        return execution.BuildArtifact();
    }
}

internal static class RealModelSmokeStagePipeline
{
    /// <summary>
    /// The tokenizer and binding stages read the catalog left by the parse stage, so parse must
    /// stay first in this list.
    /// </summary>
    private static readonly IReadOnlyList<IRealModelSmokeStage> Stages =
    [
        new RealModelParseStage(),
        new RealModelTokenizerStage(),
        new RealModelTensorBindingStage(),
        new RealModelOneTokenStage()
    ];

    internal static IReadOnlyList<IRealModelSmokeStage> OrderedStages => Stages;
}

internal sealed partial class RealModelSmokeExecution
{
    /// <summary>
    /// Caps each unsupported diagnostic; the diagnostic holds only the stage evidence name and the
    /// exception type name, never the exception message.
    /// </summary>
    private const int MaximumUnsupportedDiagnosticCharacters = 384;
    private readonly List<string> _diagnostics;
    private readonly List<string> _unsupportedDiagnostics;
    private readonly List<RealModelSmokeStageEvidence> _stageEvidence;

    internal RealModelSmokeOptions Options { get; }
    internal string ModelPath { get; }
    internal GgufModel? Catalog { get; set; }
    internal string Architecture { get; set; } = string.Empty;
    internal string? ModelSha256 { get; set; }
    internal IReadOnlyDictionary<string, int>? StorageTypeCounts { get; set; }
    internal string? TokenizerFamily { get; set; }
    internal IReadOnlyList<int>? PromptTokenIds { get; set; }
    internal IReadOnlyList<string>? BindingDiagnostics { get; set; }
    internal int? SelectedTokenId { get; set; }
    internal string? SelectedTokenText { get; set; }
    internal bool? ExpectedTokenIdsMatched { get; set; }
    internal bool? ExpectedOneTokenMatched { get; set; }
    /// <summary>
    /// Starts at ParseOnly and advances only after a stage returns without throwing; BuildArtifact
    /// compares it with the requested stage to decide success.
    /// </summary>
    internal RealModelSmokeStage CompletedStage { get; private set; } = RealModelSmokeStage.ParseOnly;

    private RealModelSmokeExecution(RealModelSmokeOptions options, string modelPath)
    {
        Options = options;
        ModelPath = modelPath;
        _diagnostics = [];
        _unsupportedDiagnostics = [];
        _stageEvidence = [];
    }

    /// <summary>
    /// The checks run in order: options, a defined stage value, the environment gate, then path
    /// resolution. When RequireEnvironmentGate is set, the gate variable must equal exactly 1, so a
    /// closed gate fails before any file is opened.
    /// </summary>
    internal static RealModelSmokeExecution Create(RealModelSmokeOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentException.ThrowIfNullOrWhiteSpace(options.EnvironmentGateName);
        ArgumentNullException.ThrowIfNull(options.Prompt);
        if(!Enum.IsDefined(options.Stage)){
            throw new ArgumentOutOfRangeException(
                nameof(options),
                "The requested real-model smoke stage is not defined.");
        }
        if(options.RequireEnvironmentGate
            && !string.Equals(
                Environment.GetEnvironmentVariable(options.EnvironmentGateName),
                "1",
                StringComparison.Ordinal)){
            throw new InvalidOperationException(
                "Real-model smoke is disabled. Set " + options.EnvironmentGateName
                + "=1 explicitly to enable local execution.");
        }

        var modelPath = RealModelPathPolicy.Resolve(
            options.ModelPath,
            options.AllowedRoot,
            options.MaximumFileByteCount);
        return new RealModelSmokeExecution(options, modelPath);
    }

    internal bool TryExecute(IRealModelSmokeStage stage)
    {
        ArgumentNullException.ThrowIfNull(stage);
        // Allocation is measured for the current thread only, so work a stage hands to other
        // threads is not counted; the Math.Max clamp keeps the reported count from going negative.
        var startingAllocatedBytes = GC.GetAllocatedBytesForCurrentThread();
        var startingTimestamp = Stopwatch.GetTimestamp();
        try
        {
            stage.Execute(this);
            // Success is recorded only after Execute returns, so a stage that throws leaves
            // CompletedStage at the last finished stage and adds no evidence entry.
            CompletedStage = stage.Stage;
            _stageEvidence.Add(new RealModelSmokeStageEvidence
            {
                Stage = stage.EvidenceName,
                ElapsedStopwatchTicks = Stopwatch.GetTimestamp() - startingTimestamp,
                ManagedAllocatedByteCount = Math.Max(
                    0,
                    GC.GetAllocatedBytesForCurrentThread() - startingAllocatedBytes)
            });
            return true;
        }
        catch(NotSupportedException exception)
        {
            // Only NotSupportedException becomes a false result; any other exception, such as an
            // evidence mismatch, propagates out of Run and no artifact is built.
            var diagnostic = stage.EvidenceName + ":" + exception.GetType().Name;
            _unsupportedDiagnostics.Add(diagnostic[..Math.Min(
                diagnostic.Length,
                MaximumUnsupportedDiagnosticCharacters)]);
            return false;
        }
    }

    /// <summary>
    /// Called by stages that need parsed metadata; it also throws from BuildArtifact when the parse
    /// stage never succeeded.
    /// </summary>
    internal GgufModel RequireCatalog()
        => Catalog ?? throw new InvalidOperationException(
            "The GGUF parse stage must complete before dependent stages execute.");

    /// <summary>
    /// A null or blank path means there is no expected evidence, so the calling stage skips its
    /// comparison. A path that is set must resolve inside AllowedRoot, and no size limit is applied
    /// to it.
    /// </summary>
    internal string? ResolveExpectedEvidencePath(string? path)
        => string.IsNullOrWhiteSpace(path)
            ? null
            : RealModelPathPolicy.Resolve(path, Options.AllowedRoot);

    internal RealModelSmokeArtifact BuildArtifact()
    {
        var catalog = RequireCatalog();
        // Records the final stage as a plain diagnostic line, for example stage:Tokenizer.
        _diagnostics.Add($"stage:{CompletedStage}");
        // Falls back to 32 when TryGetUInt32 fails for the general.alignment key.
        var alignment = catalog.TryGetUInt32("general.alignment", out var parsedAlignment)
            ? parsedAlignment
            : 32u;
        // Succeeded needs both the requested stage reached and no unsupported diagnostics. The
        // file length is read again from the resolved path, and RedactModelPath reduces the
        // reported path to its file name.
        return new RealModelSmokeArtifact
        {
            PackageVersion = Options.PackageVersion,
            CommitIdentity = Options.CommitIdentity,
            ProvenanceLabel = Options.ProvenanceLabel,
            LicenseReviewStatus = Options.LicenseReviewStatus,
            GeneratedUtc = DateTimeOffset.UtcNow,
            Succeeded = CompletedStage == Options.Stage && _unsupportedDiagnostics.Count == 0,
            CompletedStage = CompletedStage,
            ModelPath = Options.RedactModelPath
                ? Path.GetFileName(ModelPath)
                : ModelPath,
            FileByteCount = new FileInfo(ModelPath).Length,
            ModelSha256 = ModelSha256,
            GgufVersion = catalog.Version,
            Architecture = Architecture,
            TokenizerFamily = TokenizerFamily,
            StorageTypeCounts = StorageTypeCounts,
            BindingDiagnostics = BindingDiagnostics,
            PromptTokenIds = PromptTokenIds,
            SelectedTokenId = SelectedTokenId,
            SelectedTokenText = SelectedTokenText,
            ExpectedTokenIdsMatched = ExpectedTokenIdsMatched,
            ExpectedOneTokenMatched = ExpectedOneTokenMatched,
            Alignment = alignment,
            PromptSha256 = RealModelSmokeEvidence.ComputeTextSha256(Options.Prompt),
            StageEvidence = _stageEvidence.ToArray(),
            UnsupportedDiagnostics = _unsupportedDiagnostics.ToArray(),
            EnvironmentVariableNames = RealModelSmokeEnvironmentNames.For(Options.EnvironmentGateName),
            Diagnostics = _diagnostics.ToArray()
        };
    }
}

internal sealed class RealModelParseStage : IRealModelSmokeStage
{
    [System.ComponentModel.DataAnnotations.Display(Name = "Stage")]
    public RealModelSmokeStage Stage => RealModelSmokeStage.ParseOnly;

    [System.ComponentModel.DataAnnotations.Display(Name = "Evidence Name")]
    public string EvidenceName => "parse";

    /// <summary>
    /// Loads the GGUF catalog that later stages depend on and records the architecture, which is
    /// empty when the key is missing. It hashes the whole file only when ComputeModelSha256 is set,
    /// and counts tensors per storage type name.
    /// </summary>
    public void Execute(RealModelSmokeExecution execution)
    {
        ArgumentNullException.ThrowIfNull(execution);
        var catalog = GgufModel.Load(execution.ModelPath);
        execution.Catalog = catalog;
        execution.Architecture = catalog.TryGetString(
            "general.architecture",
            out var architecture)
            ? architecture
            : string.Empty;
        execution.ModelSha256 = execution.Options.ComputeModelSha256
            ? RealModelSmokeEvidence.ComputeFileSha256(execution.ModelPath)
            : null;
        // Groups tensors by GgmlType name with ordinal keys, so two tensors of one type and five
        // of another give two entries with counts 2 and 5.
        execution.StorageTypeCounts = catalog.Tensors
            .GroupBy(tensor => tensor.GgmlType.ToString(), StringComparer.Ordinal)
            .OrderBy(group => group.Key, StringComparer.Ordinal)
            .ToDictionary(
                group => group.Key,
                group => group.Count(),
                StringComparer.Ordinal);
    }
}

internal sealed class RealModelTokenizerStage : IRealModelSmokeStage
{
    [System.ComponentModel.DataAnnotations.Display(Name = "Stage")]
    public RealModelSmokeStage Stage => RealModelSmokeStage.Tokenizer;

    [System.ComponentModel.DataAnnotations.Display(Name = "Evidence Name")]
    public string EvidenceName => "tokenizer";

    /// <summary>
    /// Reads tokenizer metadata strictly and encodes the prompt with AddSpecialTokens on and
    /// ParseSpecialTokens off. It then compares the ids with expected evidence, but only when an
    /// evidence path is configured.
    /// </summary>
    public void Execute(RealModelSmokeExecution execution)
    {
        ArgumentNullException.ThrowIfNull(execution);
        var catalog = execution.RequireCatalog();
        var metadata = GgufTokenizerMetadataReader.ReadStrict(catalog);
        execution.TokenizerFamily = metadata.TokenizerModel;
        var tokenizer = new MetadataDrivenGgufTokenizer(metadata);
        var result = tokenizer.Encode(execution.Options.Prompt, new TokenizationOptions
        {
            AddSpecialTokens = true,
            ParseSpecialTokens = false
        });
        execution.PromptTokenIds = result.TokenIds;

        var expectedPath = execution.ResolveExpectedEvidencePath(
            execution.Options.ExpectedTokenIdsPath);
        if(expectedPath is null){
            return;
        }
        var expected = RealModelSmokeEvidence.ReadExpectedTokenIds(expectedPath);
        // The ids are compared element by element in order. A mismatch throws
        // InvalidDataException, which TryExecute does not catch, so the run ends without an
        // artifact.
        execution.ExpectedTokenIdsMatched = expected.SequenceEqual(execution.PromptTokenIds);
        if(execution.ExpectedTokenIdsMatched != true){
            throw new InvalidDataException(
                $"Prompt token identifiers did not match expected evidence '{expectedPath}'.");
        }
    }
}

internal sealed class RealModelTensorBindingStage : IRealModelSmokeStage
{
    [System.ComponentModel.DataAnnotations.Display(Name = "Stage")]
    public RealModelSmokeStage Stage => RealModelSmokeStage.TensorBinding;

    [System.ComponentModel.DataAnnotations.Display(Name = "Evidence Name")]
    public string EvidenceName => "binding";

    /// <summary>
    /// Builds the model config and binds tensors from the catalog. Diagnostics are copied as
    /// Code:TensorName:Message strings before ThrowIfIncomplete, so they are already on the
    /// execution if that check throws.
    /// </summary>
    public void Execute(RealModelSmokeExecution execution)
    {
        ArgumentNullException.ThrowIfNull(execution);
        var catalog = execution.RequireCatalog();
        var config = LlamaModelConfig.FromGguf(catalog);
        var manifest = new LlamaTensorBinder().Bind(catalog, config);
        execution.BindingDiagnostics = manifest.Diagnostics
            .Select(diagnostic => $"{diagnostic.Code}:{diagnostic.TensorName}:{diagnostic.Message}")
            .ToArray();
        manifest.ThrowIfIncomplete();
    }
}

internal sealed class RealModelOneTokenStage : IRealModelSmokeStage
{
    [System.ComponentModel.DataAnnotations.Display(Name = "Stage")]
    public RealModelSmokeStage Stage => RealModelSmokeStage.OneToken;

    [System.ComponentModel.DataAnnotations.Display(Name = "Evidence Name")]
    public string EvidenceName => "one-token";

    /// <summary>
    /// Maps the model file on its own instead of reusing the parsed catalog and decodes one token
    /// greedily from the prompt. It then overwrites PromptTokenIds with the ids the session used.
    /// </summary>
    public void Execute(RealModelSmokeExecution execution)
    {
        ArgumentNullException.ThrowIfNull(execution);
        using var mapped = new LlamaMappedModelLoader().Load(
            execution.ModelPath,
            new LlamaMappedModelLoadOptions
            {
                ComputeModelSha256 = execution.Options.ComputeModelSha256
            });
        using var session = mapped.CreateReferenceSession();
        var result = session.DecodeOneGreedy(execution.Options.Prompt);
        execution.PromptTokenIds = result.PromptTokenIds;
        execution.SelectedTokenId = result.TokenId;
        execution.SelectedTokenText = result.TokenText;

        var expectedPath = execution.ResolveExpectedEvidencePath(
            execution.Options.ExpectedOneTokenPath);
        if(expectedPath is null){
            return;
        }
        var (expectedTokenId, expectedTokenText) =
            RealModelSmokeEvidence.ReadExpectedOneToken(expectedPath);
        // The token id must always match; the text is compared ordinally only when the evidence
        // supplies a string token_text.
        execution.ExpectedOneTokenMatched = expectedTokenId == execution.SelectedTokenId
            && (expectedTokenText is null
                || string.Equals(
                    expectedTokenText,
                    execution.SelectedTokenText,
                    StringComparison.Ordinal));
        if(execution.ExpectedOneTokenMatched != true){
            throw new InvalidDataException(
                $"One-token result did not match expected evidence '{expectedPath}'.");
        }
    }
}

internal static class RealModelSmokeEvidence
{
    /// <summary>
    /// Accepts either a bare array such as [1, 2, 3] or an object with a token_ids array such as
    /// {"token_ids": [1, 2, 3]}. Any element that is not an Int32, such as 1.5 or "1", throws with
    /// its index.
    /// </summary>
    internal static IReadOnlyList<int> ReadExpectedTokenIds(string path)
    {
        using var document = JsonDocument.Parse(File.ReadAllText(path));
        var root = document.RootElement;
        if(root.ValueKind != JsonValueKind.Array){
            if(!root.TryGetProperty("token_ids", out root)){
                throw new InvalidDataException(
                    "Expected-token evidence must be a JSON array or expose a token_ids array.");
            }
        }
        if(root.ValueKind != JsonValueKind.Array){
            throw new InvalidDataException("Expected-token evidence token_ids must be a JSON array.");
        }
        var result = new int[root.GetArrayLength()];
        var index = 0;
        foreach(var element in root.EnumerateArray()){
            if(!element.TryGetInt32(out result[index])){
                throw new InvalidDataException(
                    $"Expected-token evidence contains a non-Int32 value at index {index}.");
            }
            index++;
        }
        return result;
    }

    /// <summary>
    /// Requires an object with an Int32 token_id. token_text is optional and counts as absent when
    /// it is not a JSON string, which turns off the text check.
    /// </summary>
    internal static (int TokenId, string? TokenText) ReadExpectedOneToken(string path)
    {
        using var document = JsonDocument.Parse(File.ReadAllText(path));
        var root = document.RootElement;
        if(root.ValueKind != JsonValueKind.Object
            || !root.TryGetProperty("token_id", out var tokenIdElement)
            || !tokenIdElement.TryGetInt32(out var tokenId)){
            throw new InvalidDataException(
                "Expected one-token evidence must expose an Int32 token_id property.");
        }
        var tokenText = root.TryGetProperty("token_text", out var tokenTextElement)
            && tokenTextElement.ValueKind == JsonValueKind.String
            ? tokenTextElement.GetString()
            : null;
        return (tokenId, tokenText);
    }

    /// <summary>
    /// Streams the file through SHA-256 and returns 64 lowercase hex characters.
    /// </summary>
    internal static string ComputeFileSha256(string path)
    {
        using var stream = File.OpenRead(path);
        return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
    }

    internal static string ComputeTextSha256(string value)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value))).ToLowerInvariant();
}

internal static class RealModelSmokeEnvironmentNames
{
    private static readonly IReadOnlyList<string> FixedNames =
    [
        "UAI_LLM_REAL_GGUF_PATH",
        "UAI_LLM_REAL_PROMPT",
        "UAI_LLM_REAL_EXPECTED_TOKEN_IDS_PATH",
        "UAI_LLM_REAL_EXPECTED_ONE_TOKEN_PATH",
        "UAI_LLM_REAL_ALLOWED_ROOT",
        "UAI_LLM_REAL_MAX_BYTES"
    ];

    /// <summary>
    /// The gate name comes first and duplicates are dropped ordinally, so a gate name equal to one
    /// of the fixed names appears only once, at the front.
    /// </summary>
    internal static IReadOnlyList<string> For(string environmentGateName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(environmentGateName);
        return FixedNames.Prepend(environmentGateName).Distinct(StringComparer.Ordinal).ToArray();
    }
}
