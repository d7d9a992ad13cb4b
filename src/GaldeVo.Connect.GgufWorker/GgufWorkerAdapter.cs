using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using SOLVELIA.LmRuntime.GaldeVo;
using SOLVELIA.LmRuntime.Models.Llama;
using RuntimeFileExpectation = SOLVELIA.LmRuntime.GaldeVo.LocalGgufFileExpectation;
using RuntimeSessionContext = SOLVELIA.LmRuntime.GaldeVo.LocalGgufSessionContext;
using ReviewedFileExpectation = GaldeVo.Connect.Core.Domain.LocalGgufFileExpectation;

/// <summary>
/// The GGUF worker's side of galdevo.worker.stdin-stdout-jsonl.v1: reads one
/// galdevo.worker.request.v1 line from standard input, checks it before any model byte is loaded,
/// runs the reviewed GGUF model through the GaldeVo runtime, and writes one JSON event a line to
/// standard output: a token event for each generated token that adds text, then exactly one
/// terminal event. Prompt and generated text are never written anywhere else.
/// </summary>
internal static class GgufWorkerAdapter
{
    private const string WorkerContract = LocalModelWorkerHandoffIntegrityEvidence.GgufChatInstructWorkerContract;
    private const string AdapterPrefix = "GGUF worker adapter";
    private const string BlockedPrefix = "GGUF worker adapter blocked";
    private const string FailedPrefix = "GGUF worker adapter failed";

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Returns 0 after a completed or cancelled run, 1 after a runtime failure and 2 when the
    /// request is refused. The arguments carry nothing: the whole request comes on standard input.
    /// </summary>
    public static async Task<int> RunAsync(
        string[] args,
        TextReader input,
        TextWriter output,
        TextWriter error,
        CancellationToken cancellationToken)
    {
        LocalWorkerProtocolRequest? request;
        try
        {
            var line = await input.ReadLineAsync(cancellationToken).ConfigureAwait(false);
            request = string.IsNullOrWhiteSpace(line)
                ? null
                : JsonSerializer.Deserialize<LocalWorkerProtocolRequest>(line, JsonOptions);
        }
        catch (JsonException)
        {
            request = null;
        }

        if (request is null)
        {
            Write(output, LocalGgufWorkerJsonlEventFactory.CreateProtocolTerminal(
                string.Empty,
                LocalModelWorkerStreamEventKind.Blocked,
                [$"{BlockedPrefix}: standard input must hold one {LocalWorkerProtocolRequest.CurrentSchemaVersion} JSON line."]));
            return 2;
        }

        var findings = new List<string>();
        var handoff = Review(request, findings, out var selectedAdapter);
        if (findings.Count > 0)
        {
            Write(output, LocalGgufWorkerJsonlEventFactory.CreateProtocolTerminal(
                request.SessionId,
                LocalModelWorkerStreamEventKind.Blocked,
                findings));
            return 2;
        }

        var events = LocalGgufWorkerJsonlEventFactory.ForSession(handoff.SessionContext);
        var observations = new List<LocalGgufGeneratedTokenObservation>();
        var streamed = string.Empty;
        try
        {
            using var model = new LocalGgufRuntime().LoadVerifiedModel(
                request.ModelPath,
                new RuntimeFileExpectation { ModelSha256 = handoff.ModelExpectation.Sha256, ModelByteCount = handoff.ModelExpectation.ByteCount },
                request.AssociatedArtifacts.Select(static artifact => new LocalGgufAssociatedArtifactLoadInput
                {
                    ArtifactPath = artifact.Path,
                    Role = artifact.Role,
                    FileName = artifact.FileName,
                    ArtifactSha256 = artifact.Sha256,
                    ArtifactByteCount = artifact.ByteCount
                }).ToList());
            var digest = handoff.ValidateMappedModelDigest(model.Metadata.ModelSha256, BlockedPrefix);
            if (!digest.IsAccepted)
            {
                Write(output, events.Blocked(0, digest.Findings));
                return 2;
            }

            using var session = model.CreateSession(new RuntimeSessionContext
            {
                SessionId = handoff.SessionId,
                SolveliaRuntimeContext = ToRuntimeContext(handoff.SolveliaRuntimeContext)
            });
            var generatedIds = new List<int>();
            var tokenEventCount = 0;
            // The output is bounded by the request, the model context and the runtime's own limit.
            var maximumTokens = Math.Min(
                request.MaximumOutputTokens,
                Math.Min(model.Metadata.ContextLength, model.ExecutionLimits.MaximumGeneratedTokens));
            var result = session.GenerateGreedy(
                new LocalGgufGenerationRequest { Prompt = request.PromptText, MaximumTokens = maximumTokens },
                token =>
                {
                    // Each token's text is what decoding the whole output so far adds to what was
                    // streamed; a token that adds nothing yet (a split UTF-8 sequence, a removed
                    // special token) emits no event.
                    generatedIds.Add(token.TokenId);
                    var text = model.Decode(generatedIds);
                    var content = text.EndsWith('\uFFFD') || !text.StartsWith(streamed, StringComparison.Ordinal)
                        ? string.Empty
                        : text[streamed.Length..];
                    observations.Add(new LocalGgufGeneratedTokenObservation(token.Sequence, token.TokenId, content.Length > 0, content.Length));
                    if (content.Length > 0)
                    {
                        streamed += content;
                        Write(output, events.Token(tokenEventCount++, content));
                    }
                },
                cancellationToken);

            var completion = LocalGgufGeneratedTokenCompletionEvidence.Create(
                result.GeneratedTokenIds.ToArray(),
                observations,
                terminalCompletionEventCount: 1,
                FailedPrefix);
            var device = result.RuntimeDeviceUseEvidence;
            var terminalDevice = LocalGgufManagedRuntimeTerminalDeviceEvidence.Create(
                selectedAdapter,
                LocalModelRuntimeAdapterDeviceObservation.Create(
                    device.EvidencePresent,
                    device.DeviceKind,
                    device.CpuExecutionObserved,
                    device.GpuExecutionObserved,
                    AdapterPrefix,
                    device.DeviceName,
                    device.BackendName,
                    device.DeviceOrdinal,
                    device.BackendId,
                    device.DeviceId),
                runtimeGenerationReturned: true,
                completion.IsAccepted,
                completion.CompletedReadOnlyTokenCount,
                completion.EmittedTokenEventCount,
                AdapterPrefix);
            var kind = !completion.IsAccepted
                ? LocalModelWorkerStreamEventKind.Error
                : result.StopReason == LlamaGenerationStopReason.Cancelled
                    ? LocalModelWorkerStreamEventKind.Cancelled
                    : LocalModelWorkerStreamEventKind.Completed;
            Write(output, events.RuntimeTerminal(
                kind,
                tokenEventCount,
                completion.CompletedReadOnlyTokenCount,
                completion.EmittedTokenEventCount,
                completion.StreamedContentCharacterCount,
                completion.Findings.Concat(terminalDevice.Findings).ToList(),
                terminalDevice.AdapterObservation));
            return kind == LocalModelWorkerStreamEventKind.Error ? 1 : 0;
        }
        catch (Exception exception) when (exception is IOException or ArgumentException or InvalidOperationException or UnauthorizedAccessException)
        {
            // The runtime's exceptions carry sanitized messages only; the type name goes to
            // standard error for the operator, the message into the terminal finding.
            await error.WriteLineAsync(exception.GetType().Name).ConfigureAwait(false);
            Write(output, events.TerminalWithoutGeneratedOutput(
                LocalModelWorkerStreamEventKind.Error,
                observations.Count(static observation => observation.TokenEventEmitted),
                [$"{FailedPrefix}: {exception.Message}"]));
            return 1;
        }
    }

    /// <summary>
    /// Runs every request gate and collects all their findings, so one refusal names every
    /// problem: contract, generation settings, prompt identity, receipts, session context, model
    /// expectation, runtime offload, associated artifacts and the CPU adapter preflight.
    /// </summary>
    private static LocalGgufManagedRuntimeHandoff Review(
        LocalWorkerProtocolRequest request,
        List<string> findings,
        out LocalModelRuntimeAdapterDeviceObservation selectedAdapter)
    {
        if (!string.Equals(request.SchemaVersion, LocalWorkerProtocolRequest.CurrentSchemaVersion, StringComparison.Ordinal))
        {
            findings.Add($"{BlockedPrefix}: worker request schema version is not supported.");
        }

        if (!string.Equals(request.WorkerContract, WorkerContract, StringComparison.Ordinal))
        {
            findings.Add($"{BlockedPrefix}: worker contract must be {WorkerContract}.");
        }

        findings.AddRange(GgufWorkerGenerationProtocolEvidence.Create(
            request.Temperature,
            request.TopP,
            request.MaximumOutputTokens,
            request.ContextWindowTokens,
            request.AssemblySourceCount,
            request.AssemblyCompactedSourceCount).Findings);
        findings.AddRange(new LocalWorkerProtocolPromptEvidence(request.PromptText, request.PromptSha256, request.PromptCharacterCount).Validate(
            BlockedPrefix,
            $"{BlockedPrefix}: prompt SHA-256 does not match the prompt text.",
            $"{BlockedPrefix}: prompt character count does not match the prompt text.",
            compareWhenHashMissing: true).Findings);
        findings.AddRange(new LocalWorkerProtocolRuntimeReceiptEvidence(
            request.RuntimeEvidenceReceiptSha256,
            request.WorkerEngineManifestEvidenceReceiptSha256,
            request.WorkerEngineManifestSha256,
            request.WorkerEngineExecutableSha256).Validate(BlockedPrefix, "worker manifest evidence receipt", "worker manifest", "worker executable").Findings);
        if (string.IsNullOrWhiteSpace(request.ModelPath) || !Path.IsPathFullyQualified(request.ModelPath))
        {
            findings.Add($"{BlockedPrefix}: model path must be an absolute app-local path.");
        }

        findings.AddRange(LocalWorkerProtocolAssociatedArtifactSetEvidence.Create(
            request.ArtifactLoadContract,
            request.AssociatedArtifacts,
            BlockedPrefix).Findings);
        var runtimeOffload = LocalWorkerProtocolRuntimeOffloadEvidence.Create(request.RuntimeOffload, request.RuntimeOffload is not null, BlockedPrefix);
        var handoff = LocalGgufManagedRuntimeHandoff.Create(
            LocalGgufSessionContextEvidence.Create(
                request.SessionId ?? string.Empty,
                request.TurnId ?? string.Empty,
                request.RuntimeEvidenceReceiptSha256,
                request.WorkerEngineManifestEvidenceReceiptSha256,
                request.SolveliaRuntimeContext ?? new LocalChatSolveliaRuntimeContext(),
                request.SolveliaRuntimeContext is not null,
                BlockedPrefix),
            ReviewedFileExpectation.Create(request.ModelRelativePath, request.ModelSha256, request.ModelByteCount, BlockedPrefix),
            runtimeOffload,
            BlockedPrefix);
        findings.AddRange(handoff.Findings);
        // This worker runs on the managed CPU path only, so a plan that requires a GPU is refused
        // before the model is mapped.
        var preflight = LocalGgufManagedRuntimeAdapterPreflightEvidence.Create(runtimeOffload, LocalModelRuntimeAdapterDeviceObservation.CpuDeviceKind, BlockedPrefix);
        findings.AddRange(preflight.Findings);
        selectedAdapter = preflight.AdapterObservation;
        return handoff.Handoff;
    }

    /// <summary>The 17 protocol fields of the reviewed context, in the runtime's own type.</summary>
    private static LocalSolveliaRuntimeContext ToRuntimeContext(LocalChatSolveliaRuntimeContext context) => new()
    {
        LoadedSolveliaProfilePresent = context.LoadedSolveliaProfilePresent,
        LoadedSolveliaProfileId = context.LoadedSolveliaProfileId,
        LoadedSolveliaProfileDisplayName = context.LoadedSolveliaProfileDisplayName,
        LoadedSolveliaLoadSessionId = context.LoadedSolveliaLoadSessionId,
        LoadedSolveliaUaiRelativePath = context.LoadedSolveliaUaiRelativePath,
        LoadedSolveliaSessionRelativePath = context.LoadedSolveliaSessionRelativePath,
        LongTermMemoryRootId = context.LongTermMemoryRootId,
        LongTermMemoryRootRelativePath = context.LongTermMemoryRootRelativePath,
        // The session context review accepts only the isolated mode, the runtime's one value.
        LongTermMemoryMode = LocalSolveliaLongTermMemoryMode.Isolated,
        RuntimeExecutionAllowed = context.RuntimeExecutionAllowed,
        MemoryCanOverridePolicy = context.MemoryCanOverridePolicy,
        CommandExecutionAllowed = context.CommandExecutionAllowed,
        NetworkAccessAllowed = context.NetworkAccessAllowed,
        ProviderApisAllowed = context.ProviderApisAllowed,
        WebsitePromptIntakeAllowed = context.WebsitePromptIntakeAllowed,
        TelemetryEnabled = context.TelemetryEnabled,
        AutoExportAllowed = context.AutoExportAllowed
    };

    /// <summary>One event a line, flushed at once so that the app streams it as it comes.</summary>
    private static void Write(TextWriter output, LocalGgufWorkerJsonlEvent workerEvent)
    {
        output.WriteLine(JsonSerializer.Serialize(workerEvent, JsonOptions));
        output.Flush();
    }
}
