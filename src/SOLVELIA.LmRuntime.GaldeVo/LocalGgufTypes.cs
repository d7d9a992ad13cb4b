/*
 * Declares the configuration, identity, request, result and error types for loading one local GGUF
 * model file and generating text from it. The init-only option classes carry caller limits and
 * expectations in. The identity classes and the generated-token struct validate their values in
 * their constructors and expose them read-only. Generation results carry CPU device evidence by
 * default. Verification failures become a dedicated IOException whose inner exception is replaced
 * by a generic message.
 */
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using SOLVELIA.LmRuntime.Gguf;
using SOLVELIA.LmRuntime.Models.Llama;
using SOLVELIA.LmRuntime.Tokenization;

namespace SOLVELIA.LmRuntime.GaldeVo;

/// <summary>
/// Identifies the host-owned scope for one local GGUF runtime instance.
/// </summary>
public sealed class LocalGgufRuntimeScope
{
    [Display(Name = "Application Instance")]
    public string ApplicationInstanceId { get; init; } = "unscoped";

    [Display(Name = "SOLVELIA Package")]
    public string SolveliaPackageId { get; init; } = "unscoped";
}

/// <summary>
/// Describes the deliberately narrow capability surface supplied by the local runtime.
/// </summary>
public sealed class LocalGgufRuntimeCapabilities
{
    /// <summary>
    /// Every capability is an expression-bodied getter returning a constant, so every instance
    /// reports the same values and no object initializer can change them.
    /// </summary>
    [Display(Name = "Supports Explicit File Verification")]
    public bool SupportsExplicitFileVerification => true;

    [Display(Name = "Supports Associated Artifact Verification")]
    public bool SupportsAssociatedArtifactVerification => true;

    [Display(Name = "Uses Associated Artifacts For Generation")]
    public bool UsesAssociatedArtifactsForGeneration => false;

    [Display(Name = "Supports Synchronous Token Observation")]
    public bool SupportsSynchronousTokenObservation => true;

    [Display(Name = "Uses Subprocesses")]
    public bool UsesSubprocesses => false;

    [Display(Name = "Uses Network Access")]
    public bool UsesNetworkAccess => false;

    [Display(Name = "Persists Runtime Content")]
    public bool PersistsRuntimeContent => false;

    [Display(Name = "Managed Execution")]
    public bool IsManagedExecution => true;

    [Display(Name = "Uses Native Inference")]
    public bool UsesNativeInference => false;

    [Display(Name = "Uses GPU Acceleration")]
    public bool UsesGpuAcceleration => false;

    [Display(Name = "Uses Telemetry")]
    public bool UsesTelemetry => false;

    [Display(Name = "Hosts Server")]
    public bool HostsServer => false;

    [Display(Name = "Supports SOLVELIA Runtime Context Validation")]
    public bool SupportsSolveliaRuntimeContextValidation => true;

    [Display(Name = "Uses Global SOLVELIA Profile")]
    public bool UsesGlobalSolveliaProfile => false;

    [Display(Name = "Parses SOLVELIA Packages")]
    public bool ParsesSolveliaPackages => false;

    [Display(Name = "SOLVELIA Memory Grants Authority")]
    public bool SolveliaMemoryGrantsAuthority => false;

    [Display(Name = "Emits Worker JSONL Events")]
    public bool EmitsWorkerJsonlEvents => false;
}

/// <summary>
/// Configures mandatory no-model execution guards independent of materialized file size.
/// </summary>
public sealed class LocalGgufExecutionLimits
{
    /// <summary>
    /// Default cap is 1024 * 1024 = 1,048,576 prompt characters.
    /// </summary>
    [Display(Name = "Maximum Prompt Characters")]
    public int MaximumPromptCharacters { get; init; } = 1024 * 1024;

    /// <summary>
    /// Default cap of 4096 generated tokens per request.
    /// </summary>
    [Display(Name = "Maximum Generated Tokens")]
    public int MaximumGeneratedTokens { get; init; } = 4096;

    /// <summary>
    /// Default cap of 256 stop token identifiers.
    /// </summary>
    [Display(Name = "Maximum Stop Token Count")]
    public int MaximumStopTokenCount { get; init; } = 256;
}

/// <summary>
/// Configures bounded, caller-authorized loading of one local GGUF model file.
/// </summary>
public sealed class LocalGgufModelLoadOptions
{
    [Display(Name = "Allowed Root Directory")]
    public string? AllowedRootDirectory { get; init; }

    /// <summary>
    /// The L suffixes make the product 64-bit: 1024^4 = 1,099,511,627,776 bytes. In int arithmetic
    /// the same product would overflow.
    /// </summary>
    [Display(Name = "Maximum Model Bytes")]
    public long MaximumModelBytes { get; init; } = 1024L * 1024L * 1024L * 1024L;

    [Display(Name = "Reject Reparse Points")]
    public bool RejectReparsePoints { get; init; } = true;

    /// <summary>
    /// Default is 16 * 1024 * 1024 = 16,777,216 bytes, which fits in an int.
    /// </summary>
    [Display(Name = "Maximum Reference Materialization Bytes")]
    public int MaximumReferenceMaterializationBytes { get; init; } = 16 * 1024 * 1024;

    /// <summary>
    /// Each options object gets its own new parse, binding and execution-limit instances, so
    /// changing one options object's nested settings never affects another's.
    /// </summary>
    [Display(Name = "Parse Options")]
    public GgufParseOptions ParseOptions { get; init; } = new();

    [Display(Name = "Binding Options")]
    public TensorBindingOptions BindingOptions { get; init; } = new();

    [Display(Name = "Execution Limits")]
    public LocalGgufExecutionLimits ExecutionLimits { get; init; } = new();
}

/// <summary>
/// Presents bounded model metadata available without exposing token ids or tensor data.
/// </summary>
public sealed class LocalGgufModelMetadata
{
    [Display(Name = "Model Byte Count")]
    public long ModelByteCount { get; init; }

    [Display(Name = "Model Sha256")]
    public string ModelSha256 { get; init; } = string.Empty;

    [Display(Name = "Associated Artifacts")]
    public IReadOnlyList<LocalGgufAssociatedArtifactIdentity> AssociatedArtifacts { get; init; } =
        Array.Empty<LocalGgufAssociatedArtifactIdentity>();

    [Display(Name = "Gguf Version")]
    public uint GgufVersion { get; init; }

    [Display(Name = "Architecture")]
    public string Architecture { get; init; } = string.Empty;

    [Display(Name = "Model Name")]
    public string? ModelName { get; init; }

    [Display(Name = "Context Length")]
    public int ContextLength { get; init; }

    [Display(Name = "Vocabulary Size")]
    public int VocabularySize { get; init; }

    [Display(Name = "Tokenizer")]
    public string Tokenizer { get; init; } = string.Empty;

    [Display(Name = "Storage Summary")]
    public string StorageSummary { get; init; } = string.Empty;

    [Display(Name = "Bound Tensor Count")]
    public int BoundTensorCount { get; init; }
}

/// <summary>
/// Carries an asynchronously compared size and SHA-256 expectation for the exact model file.
/// </summary>
public sealed class LocalGgufFileExpectation
{
    /// <summary>
    /// This class does no validation; any byte count and any hash string are accepted exactly as
    /// initialized.
    /// </summary>
    [Display(Name = "Model Byte Count")]
    public long ModelByteCount { get; init; }

    [Display(Name = "Model Sha256")]
    public string ModelSha256 { get; init; } = string.Empty;
}

/// <summary>
/// Presents the verified size and SHA-256 identity of the exact model file.
/// </summary>
public sealed class LocalGgufFileIdentity
{
    /// <summary>
    /// Rejects a null, empty or whitespace hash and a byte count of zero or below. Unlike the
    /// associated-artifact identity, it does not check hash length or hex digits and does not
    /// change case, so the hash is stored exactly as passed.
    /// </summary>
    internal LocalGgufFileIdentity(string modelSha256, long modelByteCount)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(modelSha256);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(modelByteCount);
        ModelSha256 = modelSha256;
        ModelByteCount = modelByteCount;
    }

    [Display(Name = "Model Sha256")]
    public string ModelSha256 { get; }

    [Display(Name = "Model Byte Count")]
    public long ModelByteCount { get; }
}

/// <summary>
/// Identifies one local artifact supplied for asynchronous role-bound verification.
/// </summary>
public sealed class LocalGgufAssociatedArtifactLoadInput
{
    /// <summary>
    /// These are caller-declared values with no checks here. The role, file name, hash format and
    /// positive size rules are enforced only when an associated-artifact identity is constructed.
    /// </summary>
    [Display(Name = "Artifact Path")]
    public string ArtifactPath { get; init; } = string.Empty;

    [Display(Name = "Role")]
    public string Role { get; init; } = string.Empty;

    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    [Display(Name = "Artifact Sha256")]
    public string ArtifactSha256 { get; init; } = string.Empty;

    [Display(Name = "Artifact Byte Count")]
    public long ArtifactByteCount { get; init; }
}

/// <summary>
/// Presents the identity of an associated artifact whose declared bytes were verified.
/// </summary>
public sealed class LocalGgufAssociatedArtifactIdentity
{
    internal LocalGgufAssociatedArtifactIdentity(
        string role,
        string fileName,
        string artifactSha256,
        long artifactByteCount)
    {
        // The checks run in a fixed order: role, file name, hash presence, hash format, then byte
        // count. The first failing argument decides which exception is thrown.
        ArgumentException.ThrowIfNullOrWhiteSpace(role);
        ArgumentException.ThrowIfNullOrWhiteSpace(fileName);
        ArgumentException.ThrowIfNullOrWhiteSpace(artifactSha256);

        // The length test runs first, so a 63-character value fails without scanning its
        // characters. For a 64-character value, Any stops at the first character that
        // Uri.IsHexDigit rejects, such as 'g'. Both upper- and lower-case a-f pass.
        if (artifactSha256.Length != 64 || artifactSha256.Any(character => !Uri.IsHexDigit(character)))
        {
            throw new ArgumentException(
                "A SHA-256 value must contain exactly 64 hexadecimal characters.",
                nameof(artifactSha256));
        }

        // A zero-byte artifact is rejected along with negative counts.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(artifactByteCount);
        Role = role;
        FileName = fileName;
        // Lower-casing makes "ABCD..." and "abcd..." store the same string, so later ordinal
        // comparisons of two identities for the same bytes agree whatever case the caller
        // supplied.
        ArtifactSha256 = artifactSha256.ToLowerInvariant();
        ArtifactByteCount = artifactByteCount;
    }

    [Display(Name = "Role")]
    public string Role { get; }

    [Display(Name = "File Name")]
    public string FileName { get; }

    [Display(Name = "Artifact Sha256")]
    public string ArtifactSha256 { get; }

    [Display(Name = "Artifact Byte Count")]
    public long ArtifactByteCount { get; }
}

/// <summary>
/// Supplies the GGUF tokenizer values required by SOLVELIA.LmRuntime.Tokenization.
/// </summary>
public sealed class LocalGgufTokenizerMetadata
{
    [Display(Name = "Tokenizer Model")]
    public string TokenizerModel { get; init; } = string.Empty;

    [Display(Name = "Pre Tokenizer")]
    public string? PreTokenizer { get; init; }

    [Display(Name = "Vocabulary Size")]
    public int VocabularySize { get; init; }

    /// <summary>
    /// The special-token ids and flags are nullable, so an absent value stays distinguishable from
    /// token 0 or false.
    /// </summary>
    [Display(Name = "Bos Token")]
    public int? BosTokenId { get; init; }

    [Display(Name = "Eos Token")]
    public int? EosTokenId { get; init; }

    [Display(Name = "Unknown Token")]
    public int? UnknownTokenId { get; init; }

    [Display(Name = "Add Bos")]
    public bool? AddBos { get; init; }

    [Display(Name = "Add Eos")]
    public bool? AddEos { get; init; }

    [Display(Name = "Chat Template")]
    public string? ChatTemplate { get; init; }
}

/// <summary>
/// Describes bounded prompt generation against the already-open local GGUF runtime.
/// </summary>
public sealed class LocalGgufGenerationRequest
{
    [Display(Name = "Prompt")]
    public string Prompt { get; init; } = string.Empty;

    /// <summary>
    /// Without an explicit value, a request asks for at most one token.
    /// </summary>
    [Display(Name = "Maximum Tokens")]
    public int MaximumTokens { get; init; } = 1;

    /// <summary>
    /// By default each request starts from a reset session rather than continuing the previous one.
    /// </summary>
    [Display(Name = "Reset Session")]
    public bool ResetSession { get; init; } = true;

    /// <summary>
    /// Defaults to an empty list, meaning no caller stop tokens.
    /// </summary>
    [Display(Name = "Stop Tokens")]
    public IReadOnlyList<int> StopTokenIds { get; init; } = Array.Empty<int>();

    [Display(Name = "Add Special Tokens")]
    public bool AddSpecialTokens { get; init; }

    [Display(Name = "Parse Special Tokens")]
    public bool ParseSpecialTokens { get; init; }

    [Display(Name = "Remove Special Tokens")]
    public bool RemoveSpecialTokens { get; init; } = true;

    [Display(Name = "Unparse Special Tokens")]
    public bool UnparseSpecialTokens { get; init; }

    [Display(Name = "Clean Spaces")]
    public bool CleanSpaces { get; init; } = true;

    [Display(Name = "Emit Tokenizer Trace")]
    public bool EmitTokenizerTrace { get; init; }

    /// <summary>
    /// Left unset, this holds the enum's zero-valued member.
    /// </summary>
    [Display(Name = "Invalid Utf16 Policy")]
    public InvalidUtf16Policy InvalidUtf16Policy { get; init; }

    [Display(Name = "End Of Sequence Token")]
    public int? EndOfSequenceTokenId { get; init; }
}

/// <summary>
/// Observes one generated token before the complete generation returns.
/// </summary>
public readonly record struct LocalGgufGeneratedToken
{
    /// <summary>
    /// Writing default(LocalGgufGeneratedToken) skips this constructor and yields sequence 0, token
    /// 0 and logit 0 without any checks.
    /// </summary>
    public LocalGgufGeneratedToken(int sequence, int tokenId, float selectedLogit)
    {
        // Zero is valid for both sequence and token id; only values below zero throw.
        ArgumentOutOfRangeException.ThrowIfNegative(sequence);
        ArgumentOutOfRangeException.ThrowIfNegative(tokenId);

        // Only NaN is rejected. Positive and negative infinity pass, so a token observed with
        // float.NegativeInfinity is accepted.
        if (float.IsNaN(selectedLogit))
        {
            throw new ArgumentOutOfRangeException(
                nameof(selectedLogit),
                "A generated-token observation cannot contain a NaN selected logit.");
        }

        Sequence = sequence;
        TokenId = tokenId;
        SelectedLogit = selectedLogit;
    }

    [Display(Name = "Sequence")]
    public int Sequence { get; }

    [Display(Name = "Token Identifier")]
    public int TokenId { get; }

    [Display(Name = "Selected Logit")]
    public float SelectedLogit { get; }
}

/// <summary>
/// Preserves requireless runtime-device evidence without converting it into authority.
/// </summary>
public sealed class LocalGgufRuntimeDeviceUseEvidence
{
    /// <summary>
    /// The two device-kind strings a caller can compare DeviceKind against; ForManagedCpu uses the
    /// CPU one.
    /// </summary>
    public const string CpuDeviceKind = "Cpu";
    public const string GpuDeviceKind = "Gpu";

    /// <summary>
    /// The evidence is plain data: IsAccepted and the observed flags are whatever the creator
    /// initialized, and nothing in this class checks that they agree with each other.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Evidence Present")]
    public bool EvidencePresent { get; init; }

    [Display(Name = "Device Kind")]
    public string DeviceKind { get; init; } = string.Empty;

    [Display(Name = "Device Name")]
    public string DeviceName { get; init; } = string.Empty;

    [Display(Name = "Backend Name")]
    public string BackendName { get; init; } = string.Empty;

    [Display(Name = "Backend ID")]
    public string BackendId { get; init; } = string.Empty;

    [Display(Name = "Device ID")]
    public string DeviceId { get; init; } = string.Empty;

    [Display(Name = "Device Ordinal")]
    public string DeviceOrdinal { get; init; } = string.Empty;

    [Display(Name = "CPU Execution Observed")]
    public bool CpuExecutionObserved { get; init; }

    [Display(Name = "GPU Execution Observed")]
    public bool GpuExecutionObserved { get; init; }

    [Display(Name = "Uses Managed Execution")]
    public bool UsesManagedExecution { get; init; }

    [Display(Name = "Uses Native Inference")]
    public bool UsesNativeInference { get; init; }

    [Display(Name = "Uses GPU Acceleration")]
    public bool UsesGpuAcceleration { get; init; }

    /// <summary>
    /// This default text applies to evidence built with an object initializer that does not set it,
    /// because ForManagedCpu leaves it unchanged.
    /// </summary>
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Runtime Device-Use Evidence";

    /// <summary>
    /// Defaults to an empty list; the managed CPU factory replaces it with two findings.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Creates ordinary systems-without-GPUs runtime-device evidence for managed CPU execution.
    /// </summary>
    public static LocalGgufRuntimeDeviceUseEvidence ForManagedCpu() => new()
    {
        IsAccepted = true,
        EvidencePresent = true,
        DeviceKind = CpuDeviceKind,
        DeviceName = "Managed CPU",
        BackendName = ".NET managed CPU",
        BackendId = "solvelia.lmruntime.cpu-managed",
        DeviceId = "cpu:managed:default",
        DeviceOrdinal = string.Empty,
        CpuExecutionObserved = true,
        GpuExecutionObserved = false,
        UsesManagedExecution = true,
        UsesNativeInference = false,
        UsesGpuAcceleration = false,
        Findings =
        [
            "Required For systems without GPUs: managed CPU generation completed.",
            "Required For actual GPU execution claims: no GPU execution is claimed by this result."
        ]
    };
}

/// <summary>
/// Presents bounded generation results without exposing tokenizer states or tensor memory.
/// </summary>
public sealed class LocalGgufGenerationResult
{
    [Display(Name = "Prompt Token Count")]
    public int PromptTokenCount { get; init; }

    [Display(Name = "Generated Token Identifiers")]
    public IReadOnlyList<int> GeneratedTokenIds { get; init; } = Array.Empty<int>();

    [Display(Name = "Generated Text")]
    public string GeneratedText { get; init; } = string.Empty;

    /// <summary>
    /// Left unset, this holds the stop-reason enum's zero-valued member.
    /// </summary>
    [Display(Name = "Stop Reason")]
    public LlamaGenerationStopReason StopReason { get; init; }

    [Display(Name = "Position")]
    public int Position { get; init; }

    /// <summary>
    /// Defaults to negative infinity rather than 0, which a generated-token observation would also
    /// accept as a logit because only NaN is rejected there.
    /// </summary>
    [Display(Name = "Final Selected Logit")]
    public float FinalSelectedLogit { get; init; } = float.NegativeInfinity;

    /// <summary>
    /// The initializer calls ForManagedCpu for each result that is not given evidence, so each such
    /// result gets its own new CPU evidence object.
    /// </summary>
    [Display(Name = "Runtime Device-Use Evidence")]
    public LocalGgufRuntimeDeviceUseEvidence RuntimeDeviceUseEvidence { get; init; } =
        LocalGgufRuntimeDeviceUseEvidence.ForManagedCpu();
}

/// <summary>
/// Reports local GGUF file verification failure without revealing read exception bytes.
/// </summary>
public sealed class LocalGgufVerificationException : IOException
{
    /// <summary>
    /// The cause passes through the sanitizing helper before the base constructor stores it. The
    /// exception chain therefore holds only a generic IOException, and the original message and
    /// stack trace are dropped.
    /// </summary>
    public LocalGgufVerificationException(
        string message,
        string? expectedSha256 = null,
        string? actualSha256 = null,
        Exception? cause = null,
        long? expectedByteCount = null,
        long? observedByteCount = null)
        : base(message, CreateSanitizedInnerException(cause))
    {
        ExpectedSha256 = expectedSha256;
        ActualSha256 = actualSha256;
        ExpectedByteCount = expectedByteCount;
        // The observedByteCount parameter is stored in ActualByteCount, the property paired with
        // ExpectedByteCount.
        ActualByteCount = observedByteCount;
    }

    [Display(Name = "Expected Sha256")]
    public string? ExpectedSha256 { get; }

    [Display(Name = "Expected Byte Count")]
    public long? ExpectedByteCount { get; }

    [Display(Name = "Actual Sha256")]
    public string? ActualSha256 { get; }

    [Display(Name = "Actual Byte Count")]
    public long? ActualByteCount { get; }

    /// <summary>
    /// Returns null for a null cause, so an exception created without a cause has no inner
    /// exception at all.
    /// </summary>
    private static Exception? CreateSanitizedInnerException(Exception? innerException)
    {
        if (innerException is null)
        {
            return null;
        }

        // Arms are tested top to bottom. The file-not-found and directory-not-found types derive
        // from IOException, so they must come before the IOException arm; otherwise C# rejects
        // them as already handled. Example: a FileNotFoundException matches the first arm, a
        // PathTooLongException reaches the IOException arm, and an InvalidOperationException falls
        // to the discard.
        var sanitizedMessage = innerException switch
        {
            FileNotFoundException => "The local GGUF file became unavailable during verification.",
            DirectoryNotFoundException => "The approved local GGUF directory became unavailable during verification.",
            UnauthorizedAccessException => "The local filesystem denied access during GGUF verification.",
            SecurityException => "The local security policy denied GGUF verification.",
            IOException => "A lower-level local I/O operation failed during GGUF verification.",
            _ => "A lower-level operation failed during local GGUF verification."
        };

        // The replacement IOException carries only the chosen message and no inner exception, so
        // the chain ends here.
        return new IOException(sanitizedMessage);
    }
}
