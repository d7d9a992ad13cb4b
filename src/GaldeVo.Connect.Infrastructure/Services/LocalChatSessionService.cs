using System.Text;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;
using Json.Schema;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Prepares one local chat turn for its worker: the runtime readiness of the active model, the
/// model selection, the prompt assembly with the SOLVELIA profile loaded for this app instance, the
/// viability checks and the worker turn envelope (the prompt only by its SHA-256 and length). A
/// prepared turn is recorded in the episodic ledger by hashes and counts; records past the ledger's
/// cap move to the memory archive. Its included memory and file sources are kept in the semantic
/// memory index, and a turn that compacted a source in the compaction journal. Prompt, source and
/// generated text are never written.
/// </summary>
public sealed class LocalChatSessionService : ILocalChatSessionService
{
    /// <summary>
    /// These paths are relative to the app data root and use backslashes. ToPath swaps in the
    /// platform separator, but the turn result reports the paths exactly as written here.
    /// </summary>
    private const string EpisodicLedgerRelativePath = "Chat\\local-chat-episodic-ledger.json";
    private const string SemanticMemoryIndexRelativePath = "Chat\\local-chat-semantic-memory-index.json";
    private const string MemoryArchiveRelativePath = "Chat\\local-chat-memory-archive.json";
    private const string MemoryCompactionRelativePath = "Chat\\local-chat-memory-compaction.json";

    private readonly IFileSystem fileSystem;
    private readonly IAppDataPathProvider pathProvider;
    private readonly ILocalModelRuntimeHostService runtimeHost;
    private readonly ISolveliaMemoryPackageService memoryPackages;
    private readonly IDesktopAppInstanceContext appInstance;
    private readonly ILocalFileWorkspaceService fileWorkspace;
    private readonly AtomicJsonFileStore<LocalChatEpisodicLedgerDocument> ledgerStore;
    private readonly AtomicJsonFileStore<LocalChatSemanticMemoryIndexDocument> semanticIndexStore;
    private readonly AtomicJsonFileStore<LocalChatMemoryArchiveDocument> archiveStore;
    private readonly AtomicJsonFileStore<LocalChatMemoryCompactionDocument> compactionStore;
    /// <summary>
    /// One gate per service instance serializes the read-modify-write of all four files. It does
    /// not cover another instance or process writing the same files.
    /// </summary>
    private readonly SemaphoreSlim ledgerGate = new(1, 1);

    public LocalChatSessionService(
        IFileSystem fileSystem,
        IAppDataPathProvider pathProvider,
        ILocalModelRuntimeHostService runtimeHost,
        ISolveliaMemoryPackageService memoryPackages,
        IDesktopAppInstanceContext appInstance,
        ILocalFileWorkspaceService fileWorkspace)
    {
        this.fileSystem = fileSystem;
        this.pathProvider = pathProvider;
        this.runtimeHost = runtimeHost;
        this.memoryPackages = memoryPackages;
        this.appInstance = appInstance;
        this.fileWorkspace = fileWorkspace;
        ledgerStore = new(fileSystem, GaldeVoJsonContext.Default.LocalChatEpisodicLedgerDocument, static () => new());
        semanticIndexStore = new(fileSystem, GaldeVoJsonContext.Default.LocalChatSemanticMemoryIndexDocument, static () => new());
        archiveStore = new(fileSystem, GaldeVoJsonContext.Default.LocalChatMemoryArchiveDocument, static () => new());
        compactionStore = new(fileSystem, GaldeVoJsonContext.Default.LocalChatMemoryCompactionDocument, static () => new());
    }

    public LocalChatBoundary GetBoundary() => new();

    public string GetEpisodicLedgerPath() => ToPath(EpisodicLedgerRelativePath);

    public Task<LocalChatEpisodicLedgerDocument> LoadEpisodicLedgerAsync(CancellationToken cancellationToken = default) =>
        ledgerStore.ReadAsync(GetEpisodicLedgerPath(), cancellationToken);

    public string GetSemanticMemoryIndexPath() => ToPath(SemanticMemoryIndexRelativePath);

    public Task<LocalChatSemanticMemoryIndexDocument> LoadSemanticMemoryIndexAsync(CancellationToken cancellationToken = default) =>
        semanticIndexStore.ReadAsync(GetSemanticMemoryIndexPath(), cancellationToken);

    public string GetMemoryArchivePath() => ToPath(MemoryArchiveRelativePath);

    public Task<LocalChatMemoryArchiveDocument> LoadMemoryArchiveAsync(CancellationToken cancellationToken = default) =>
        archiveStore.ReadAsync(GetMemoryArchivePath(), cancellationToken);

    public string GetMemoryCompactionPath() => ToPath(MemoryCompactionRelativePath);

    public Task<LocalChatMemoryCompactionDocument> LoadMemoryCompactionAsync(CancellationToken cancellationToken = default) =>
        compactionStore.ReadAsync(GetMemoryCompactionPath(), cancellationToken);

    /// <summary>
    /// Every source is read and assembled even when the prompt or schema is already blocked, so the
    /// result always carries a full assembly. Findings decide the outcome, not whether the work is
    /// done.
    /// </summary>
    public async Task<LocalChatTurnResult> PrepareTurnAsync(LocalChatTurnRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        var boundary = GetBoundary();
        var readiness = await runtimeHost.EvaluateReadinessAsync(
            generatedUtc,
            request.UserApprovedRuntimeStart,
            request.UserApprovedLocalApi,
            request.RequestedLocalApiBinding,
            request.RuntimeOffloadPreference,
            LocalModelRuntimeBackendDeviceSelection.Create(request.RuntimePreferredBackendId, request.RuntimePreferredDeviceId),
            cancellationToken).ConfigureAwait(false);
        var selection = LocalChatModelSelectionEvidence.Create(request.RequestedModelEntryId, readiness);
        var context = await LoadSolveliaRuntimeContextAsync(cancellationToken).ConfigureAwait(false);
        var prompt = request.PromptText ?? string.Empty;
        // The smaller of the boundary's cap and the request budget applies. Example: a cap of
        // 8000, a budget of 4000 and a 1000-character prompt leave 3000 for the other sources. A
        // budget of zero or less blocks every non-empty prompt.
        var limit = Math.Min(boundary.MaximumPromptCharacters, request.PromptAssemblyBudgetCharacters);
        var findings = new List<string>();
        if (string.IsNullOrWhiteSpace(prompt))
        {
            findings.Add("Chat turn blocked: prompt text is required.");
        }
        else if (prompt.Length > limit)
        {
            findings.Add("Chat turn blocked: prompt text exceeds the prompt character limit or the prompt assembly budget.");
        }

        var schemaSha256 = string.Empty;
        if (request.StructuredOutputRequired)
        {
            // The schema hash is taken before the checks, so a rejected schema still has a hash,
            // and a missing schema hashes the empty string.
            schemaSha256 = LocalWorkerProtocolEvidenceRules.ComputeSha256(request.StructuredOutputSchemaJson ?? string.Empty);
            // Length is checked before parsing, so an oversized schema is never parsed.
            if (string.IsNullOrWhiteSpace(request.StructuredOutputSchemaJson) || request.StructuredOutputSchemaJson.Length > boundary.MaximumStructuredSchemaCharacters)
            {
                findings.Add("Chat turn blocked: structured output needs a schema within the schema character limit.");
            }
            else if (ReadSchema(request.StructuredOutputSchemaJson, out _) is { } schemaError)
            {
                findings.Add("Chat turn blocked: " + schemaError);
            }
        }

        // Required sources (the prompt, then the persona) take the budget first; the others follow
        // in reading order, each whole while it fits, then cut once, then left out. The prompt
        // closes the assembled text.
        var sources = (await ReadSourcesAsync(request, prompt, context, generatedUtc, cancellationToken).ConfigureAwait(false))
            .OrderBy(item => item.Source.Kind is not (LocalChatPromptAssemblySourceKind.UserPrompt or LocalChatPromptAssemblySourceKind.SolveliaRequiredPersona))
            .ToList();
        var remaining = limit - prompt.Length;
        var assembledText = new StringBuilder();
        // The loop starts at 1 because the user prompt is always first: it is added first, and the
        // stable sort keeps it ahead of the persona. Its length is already taken out of remaining,
        // and it is appended last without a header.
        for (var index = 1; index < sources.Count; index++)
        {
            var (source, text) = sources[index];
            var header = $"[{source.Label}]\n";
            // The 2 accounts for the trailing "\n\n". Example: with remaining 100, header "[x]\n"
            // (4 characters) and text of 200, room is 94, so the source is cut and remaining drops
            // to 0. A source that does not fit does not end the loop; a later source with a
            // shorter label and text can still fit. Empty text gives room 0, so an empty source is
            // never included.
            var room = Math.Min(text.Length, remaining - header.Length - 2);
            if (room > 0)
            {
                // A cut keeps the beginning of the text.
                assembledText.Append(header).Append(text, 0, room).Append("\n\n");
                remaining -= header.Length + room + 2;
            }

            // Nothing forces the required persona in. If it does not fit, it is marked not
            // included, and RequiredPersonaIncluded then reports false.
            sources[index] = (source with { Included = room > 0, Compacted = room > 0 && room < text.Length }, text);
        }

        var assembled = assembledText.Append(prompt).ToString();
        // The hash covers the headers and separators as well as the prompt, so it differs from the
        // raw prompt's hash.
        var promptSha256 = LocalWorkerProtocolEvidenceRules.ComputeSha256(assembled);
        var included = sources.Select(item => item.Source).Where(source => source.Included).ToList();
        var assembly = new LocalChatPromptAssembly
        {
            AssembledPromptText = assembled,
            AssembledPromptSha256 = promptSha256,
            AssembledPromptCharacterCount = assembled.Length,
            BudgetCharacters = request.PromptAssemblyBudgetCharacters,
            SourceCount = sources.Count,
            IncludedSourceCount = included.Count,
            CompactedSourceCount = included.Count(source => source.Compacted),
            RequiredPersonaIncluded = included.Any(source => source.Kind == LocalChatPromptAssemblySourceKind.SolveliaRequiredPersona),
            LongTermWikiIncluded = included.Any(source => source.Kind == LocalChatPromptAssemblySourceKind.LongTermWikiMemory),
            RegisteredFileContextIncluded = included.Any(source => source.Kind == LocalChatPromptAssemblySourceKind.RegisteredLocalFileContext),
            LoadedSolveliaProfilePresent = context.LoadedSolveliaProfilePresent,
            LoadedSolveliaProfileId = context.LoadedSolveliaProfileId,
            LoadedSolveliaProfileDisplayName = context.LoadedSolveliaProfileDisplayName,
            LoadedSolveliaLoadSessionId = context.LoadedSolveliaLoadSessionId,
            LongTermMemoryRootId = context.LongTermMemoryRootId,
            LongTermMemoryRootRelativePath = context.LongTermMemoryRootRelativePath,
            SolveliaRuntimeContext = context,
            Sources = sources.Select(item => item.Source).ToList()
        };
        var viability = LocalChatViabilityEvidence.Create(boundary, readiness, selection, assembly);
        // Precedence runs as follows. A user cancel wins over everything. Next comes any block: a
        // finding, a blocked gate or a selection that may not use the active model. Then pending
        // runtime approval applies, and viability is consulted last.
        var outcome = request.CancellationRequestedByUser ? LocalChatTurnOutcome.Cancelled
            : findings.Count > 0 || readiness.GateState == LocalModelRuntimeGateState.Blocked || !selection.TurnMayUseActiveModel ? LocalChatTurnOutcome.Blocked
            : readiness.GateState == LocalModelRuntimeGateState.ApprovalRequired ? LocalChatTurnOutcome.RuntimeApprovalRequired
            : viability.IsViableForWorker ? LocalChatTurnOutcome.ReadyForWorker
            : LocalChatTurnOutcome.Blocked;
        // The cancel finding is added after the outcome is set, so it follows any block findings
        // already collected.
        if (request.CancellationRequestedByUser)
        {
            findings.Add("Chat turn cancelled by the user before the worker started.");
        }

        var ready = outcome == LocalChatTurnOutcome.ReadyForWorker;
        // The estimate is four characters per token, rounded up, so 10 characters estimate 3
        // tokens. The remaining context is clamped at zero.
        var estimatedPromptTokens = (assembled.Length + 3) / 4;
        // Only a ready turn gets a filled envelope; other turns get an empty one, so their ledger
        // records carry its default session and turn ids. Each ready turn gets new GUIDs, so
        // SessionId does not persist across turns. Structured output validation depends only on
        // the request and the runtime, not on whether the turn is ready. Findings are
        // de-duplicated ordinally, keeping first-seen order.
        var result = new LocalChatTurnResult
        {
            GeneratedUtc = generatedUtc,
            Boundary = boundary,
            Outcome = outcome,
            RuntimeReadiness = readiness,
            ModelSelectionEvidence = selection,
            ViabilityEvidence = viability,
            WorkerTurnEnvelope = ready
                ? new LocalChatWorkerTurnEnvelope
                {
                    SessionId = "chat-" + Guid.NewGuid().ToString("N"),
                    TurnId = "turn-" + Guid.NewGuid().ToString("N"),
                    ModelEntryId = readiness.ActiveEntryId,
                    WorkerContract = readiness.WorkerContract,
                    RuntimeEvidenceReceiptSha256 = readiness.RuntimeEvidenceReceiptSha256,
                    PromptSha256 = promptSha256,
                    PromptCharacterCount = assembled.Length,
                    Sampling = request.Sampling,
                    ContextTracking = new LocalChatContextTracking
                    {
                        ContextWindowTokens = request.ContextWindowTokens,
                        EstimatedPromptTokens = estimatedPromptTokens,
                        ReservedOutputTokens = request.Sampling.MaximumOutputTokens,
                        RemainingContextTokens = Math.Max(0, request.ContextWindowTokens - estimatedPromptTokens - request.Sampling.MaximumOutputTokens)
                    },
                    StructuredOutputRequired = request.StructuredOutputRequired,
                    StructuredOutputSchemaSha256 = schemaSha256,
                    AssemblySourceCount = assembly.SourceCount,
                    AssemblyCompactedSourceCount = assembly.CompactedSourceCount,
                    SolveliaRuntimeContext = context
                }
                : new LocalChatWorkerTurnEnvelope(),
            PromptAssembly = assembly,
            StreamingEnabled = ready && readiness.StreamingSupported,
            CancellationEnabled = ready && readiness.CancellationSupported,
            StructuredOutputValidationEnabled = request.StructuredOutputRequired && readiness.StructuredOutputValidationSupported,
            EpisodicLedgerRelativePath = EpisodicLedgerRelativePath,
            SemanticMemoryIndexRelativePath = SemanticMemoryIndexRelativePath,
            MemoryArchiveRelativePath = MemoryArchiveRelativePath,
            MemoryCompactionRelativePath = MemoryCompactionRelativePath,
            Findings = findings.Concat(selection.Findings).Concat(viability.Findings).Distinct(StringComparer.Ordinal).ToList()
        };
        // When persistence is requested, blocked and cancelled turns are recorded too.
        return request.PersistPreparedTurnEvidence ? await RecordAsync(result, request, schemaSha256, cancellationToken).ConfigureAwait(false) : result;
    }

    /// <summary>
    /// The output is parsed even when the schema is unusable, so both kinds of error can appear
    /// together. Empty or missing output fails as invalid JSON. Both hashes cover the raw text.
    /// </summary>
    public Task<LocalStructuredOutputValidationResult> ValidateStructuredOutputAsync(
        LocalStructuredOutputValidationRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        var errors = new List<string>();
        var schemaError = ReadSchema(request.SchemaJson ?? string.Empty, out var schema);
        if (schemaError is not null)
        {
            errors.Add(schemaError);
        }

        try
        {
            using var output = JsonDocument.Parse(request.OutputJson ?? string.Empty);
            if (schema is not null)
            {
                var evaluation = schema.Evaluate(output.RootElement, new EvaluationOptions { OutputFormat = OutputFormat.List });
                errors.AddRange((evaluation.Details ?? [])
                    .Where(detail => detail.Errors is not null)
                    .SelectMany(detail => detail.Errors!.Select(error => $"Structured output {detail.InstanceLocation}: {error.Value}")));
                // Evaluation can report invalid without any detail carrying an error. This keeps
                // such a result from passing as valid.
                if (!evaluation.IsValid && errors.Count == 0)
                {
                    errors.Add("Structured output does not match the schema.");
                }
            }
        }
        catch (JsonException exception)
        {
            errors.Add($"Structured output is not valid JSON: {exception.Message}");
        }

        return Task.FromResult(new LocalStructuredOutputValidationResult
        {
            GeneratedUtc = generatedUtc,
            Valid = errors.Count == 0,
            Errors = errors,
            OutputSha256 = LocalWorkerProtocolEvidenceRules.ComputeSha256(request.OutputJson ?? string.Empty),
            SchemaSha256 = LocalWorkerProtocolEvidenceRules.ComputeSha256(request.SchemaJson ?? string.Empty)
        });
    }

    /// <summary>Reads a JSON schema; returns the reason when it cannot be read.</summary>
    private static string? ReadSchema(string schemaJson, out JsonSchema? schema)
    {
        // The out value stays null on failure. Exception types outside the filter reach the
        // caller.
        schema = null;
        try
        {
            schema = JsonSchema.FromText(schemaJson);
            return null;
        }
        catch (Exception exception) when (exception is JsonException or JsonSchemaException or ArgumentException or InvalidOperationException)
        {
            return $"structured output schema is not a valid JSON schema: {exception.Message}";
        }
    }

    /// <summary>
    /// The newest current load session of this app instance that points to an imported profile, as
    /// the chat screen finds it; an empty context when there is none.
    /// </summary>
    private async Task<LocalChatSolveliaRuntimeContext> LoadSolveliaRuntimeContextAsync(CancellationToken cancellationToken)
    {
        var registry = await memoryPackages.LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        var appInstanceId = appInstance.NormalizeAppInstanceId(appInstance.CurrentAppInstanceId);
        // Among this instance's current sessions, with ids normalized and compared ignoring case,
        // the newest LoadedUtc wins. Ties go to the lowest session id, so the pick is stable. Only
        // that one session is tried: if its profile is missing or not Imported, the context is
        // empty even when an older session points to an imported profile.
        var session = registry.LoadSessions
            .Where(item => item.IsCurrentForAppInstance
                           && string.Equals(appInstance.NormalizeAppInstanceId(item.AppInstanceId), appInstanceId, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(item => item.LoadedUtc)
            .ThenBy(item => item.LoadSessionId, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();
        var profile = session is null
            ? null
            : registry.Profiles.FirstOrDefault(item => string.Equals(item.ProfileId, session.ProfileId, StringComparison.OrdinalIgnoreCase)
                                                      && item.Status == SolveliaMemoryProfileStatus.Imported);
        if (session is null || profile is null)
        {
            return new LocalChatSolveliaRuntimeContext();
        }

        return new LocalChatSolveliaRuntimeContext
        {
            LoadedSolveliaProfilePresent = true,
            LoadedSolveliaProfileId = session.ProfileId,
            LoadedSolveliaProfileDisplayName = profile.DisplayName,
            LoadedSolveliaLoadSessionId = session.LoadSessionId,
            LoadedSolveliaUaiRelativePath = session.UaiRelativePath,
            LoadedSolveliaSessionRelativePath = session.SessionRelativePath,
            LongTermMemoryRootId = session.LongTermMemoryRootId,
            LongTermMemoryRootRelativePath = session.LongTermMemoryRootRelativePath,
            LongTermMemoryMode = session.LongTermMemoryMode.ToString()
        };
    }

    /// <summary>
    /// The turn's sources with their text: the user prompt; when a profile is loaded and the request
    /// asks for it, the profile's required persona and its other memory (.uai) files, as the memory
    /// package service reads them; when asked, the pages under the session's long-term wiki root; when
    /// asked, the files registered on the Files screen, from the context store.
    /// </summary>
    private async Task<List<(LocalChatPromptAssemblySource Source, string Text)>> ReadSourcesAsync(
        LocalChatTurnRequest request,
        string prompt,
        LocalChatSolveliaRuntimeContext context,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken)
    {
        // The prompt is marked included here because the assembly loop skips it.
        var sources = new List<(LocalChatPromptAssemblySource Source, string Text)> { (Source(LocalChatPromptAssemblySourceKind.UserPrompt, "User prompt", string.Empty, "Required", prompt) with { Included = true }, prompt) };
        var memoryBoundary = memoryPackages.GetBoundary();
        if (context.LoadedSolveliaProfilePresent && request.IncludeLoadedSolveliaProfileMemory)
        {
            var files = await memoryPackages.ListProfileFilesAsync(context.LoadedSolveliaProfileId, generatedUtc, cancellationToken).ConfigureAwait(false);
            // Only .uai files count, with the extension matched ignoring case. A read that does
            // not succeed is dropped without a finding. The persona match is ordinal, so a path
            // that differs only in case is read as ordinary profile memory.
            foreach (var file in files.Where(file => string.Equals(file.Extension, ".uai", StringComparison.OrdinalIgnoreCase)))
            {
                var read = await memoryPackages.ReadProfileFileAsync(context.LoadedSolveliaProfileId, file.RelativePath, generatedUtc, cancellationToken).ConfigureAwait(false);
                var persona = string.Equals(file.RelativePath, memoryBoundary.RequiredPersonaFilePath, StringComparison.Ordinal);
                if (read.Outcome == SolveliaMemoryPackageOutcome.Success)
                {
                    sources.Add((Source(
                        persona ? LocalChatPromptAssemblySourceKind.SolveliaRequiredPersona : LocalChatPromptAssemblySourceKind.SolveliaProfileMemory,
                        file.RelativePath,
                        file.RelativePath,
                        persona ? memoryBoundary.RequiredPersonaStatus : file.RequiredStatus,
                        read.Content), read.Content));
                }
            }
        }

        // Without a loaded profile, or when the session's root does not resolve, wiki pages are
        // left out silently.
        if (context.LoadedSolveliaProfilePresent && request.IncludeLongTermWikiMemory
            && SolveliaLongTermWikiPathResolver.Create(memoryPackages.GetLongTermWikiDirectory()).TryResolveRoot(context.LongTermMemoryRootRelativePath, out var wikiRoot))
        {
            // Listing is depth-first: a folder's files come first, then each subfolder's. Every
            // file counts as a page, whatever its extension.
            IEnumerable<string> Pages(string folder) => fileSystem.ListFiles(folder, "*").Concat(fileSystem.ListDirectories(folder).SelectMany(Pages));
            foreach (var page in Pages(wikiRoot.RootPath))
            {
                // Labels are relative to the documents wiki root, not the session root, and use
                // forward slashes.
                var relativePath = Path.GetRelativePath(wikiRoot.DocumentsWikiRoot, page).Replace('\\', '/');
                var text = await fileSystem.ReadAllTextAsync(page, cancellationToken).ConfigureAwait(false);
                sources.Add((Source(LocalChatPromptAssemblySourceKind.LongTermWikiMemory, relativePath, relativePath, "Optional", text), text));
            }
        }

        if (request.IncludeRegisteredLocalFileContext)
        {
            // Only Registered entries are read, and their stored paths resolve under the app data
            // root.
            foreach (var entry in (await fileWorkspace.LoadRegistryAsync(cancellationToken).ConfigureAwait(false)).Entries.Where(entry => entry.Status == LocalFileContextStatus.Registered))
            {
                var text = await fileSystem.ReadAllTextAsync(ToPath(entry.StoredRelativePath), cancellationToken).ConfigureAwait(false);
                sources.Add((Source(LocalChatPromptAssemblySourceKind.RegisteredLocalFileContext, entry.Name, entry.StoredRelativePath, "Optional", text), text));
            }
        }

        return sources;
    }

    /// <summary>
    /// The hash and count describe the whole text, so a cut source still reports its full length
    /// and hash.
    /// </summary>
    private static LocalChatPromptAssemblySource Source(LocalChatPromptAssemblySourceKind kind, string label, string relativePath, string requiredStatus, string text) => new()
    {
        Kind = kind,
        Label = label,
        RelativePath = relativePath,
        RequiredStatus = requiredStatus,
        Sha256 = LocalWorkerProtocolEvidenceRules.ComputeSha256(text),
        CharacterCount = text.Length
    };

    /// <summary>
    /// Appends the turn to the episodic ledger; records past its cap move to the archive. Its
    /// included memory and file sources enter the semantic memory index (a source seen again is
    /// re-indexed in place), and a turn that compacted a source adds a compaction journal record.
    /// </summary>
    private async Task<LocalChatTurnResult> RecordAsync(LocalChatTurnResult turn, LocalChatTurnRequest request, string schemaSha256, CancellationToken cancellationToken)
    {
        // PrepareTurnAsync always sets the assembly before recording.
        var assembly = turn.PromptAssembly!;
        var record = new LocalChatEpisodicLedgerRecord
        {
            RecordId = Guid.NewGuid().ToString("N"),
            GeneratedUtc = turn.GeneratedUtc,
            SessionId = turn.WorkerTurnEnvelope.SessionId,
            TurnId = turn.WorkerTurnEnvelope.TurnId,
            Outcome = turn.Outcome,
            PromptSha256 = assembly.AssembledPromptSha256,
            RawPromptSha256 = LocalWorkerProtocolEvidenceRules.ComputeSha256(request.PromptText ?? string.Empty),
            PromptCharacterCount = assembly.AssembledPromptCharacterCount,
            RawPromptCharacterCount = request.PromptText?.Length ?? 0,
            StructuredOutputRequired = request.StructuredOutputRequired,
            StructuredOutputSchemaSha256 = schemaSha256,
            RuntimeGateState = turn.RuntimeReadiness.GateState,
            RuntimeKind = turn.RuntimeReadiness.RuntimeKind,
            ModelEntryId = turn.RuntimeReadiness.ActiveEntryId,
            RequestedModelEntryId = turn.ModelSelectionEvidence.RequestedModelEntryId,
            ModelSelectionMatchesActiveModel = turn.ModelSelectionEvidence.SelectionMatchesActiveModel,
            ModelName = turn.RuntimeReadiness.ModelName,
            WorkerContract = turn.RuntimeReadiness.WorkerContract,
            RuntimeEvidenceReceiptSha256 = turn.RuntimeReadiness.RuntimeEvidenceReceiptSha256,
            StreamingEnabled = turn.StreamingEnabled,
            CancellationEnabled = turn.CancellationEnabled,
            StructuredOutputValidationEnabled = turn.StructuredOutputValidationEnabled,
            LoadedSolveliaProfileId = assembly.LoadedSolveliaProfileId,
            LoadedSolveliaProfileDisplayName = assembly.LoadedSolveliaProfileDisplayName,
            LoadedSolveliaLoadSessionId = assembly.LoadedSolveliaLoadSessionId,
            LongTermMemoryRootId = assembly.LongTermMemoryRootId,
            LongTermMemoryRootRelativePath = assembly.LongTermMemoryRootRelativePath,
            SourceCount = assembly.SourceCount,
            IncludedSourceCount = assembly.IncludedSourceCount,
            CompactedSourceCount = assembly.CompactedSourceCount,
            RequiredPersonaIncluded = assembly.RequiredPersonaIncluded,
            LongTermWikiIncluded = assembly.LongTermWikiIncluded,
            RegisteredFileContextIncluded = assembly.RegisteredFileContextIncluded,
            Sources = assembly.Sources.Select(source => new LocalChatEpisodicLedgerSourceRecord
            {
                Kind = source.Kind,
                Label = source.Label,
                RelativePath = source.RelativePath,
                RequiredStatus = source.RequiredStatus,
                Sha256 = source.Sha256,
                CharacterCount = source.CharacterCount,
                Included = source.Included,
                Compacted = source.Compacted
            }).ToList()
        };

        // Waiting sits outside the try, so a cancel while waiting throws without releasing a gate
        // it never took.
        await ledgerGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var ledger = await LoadEpisodicLedgerAsync(cancellationToken).ConfigureAwait(false);
            var archive = await LoadMemoryArchiveAsync(cancellationToken).ConfigureAwait(false);
            var records = ledger.Records.Append(record).ToList();
            // A cap below 1 still keeps one record. Example: with a cap of 100, 100 records stored
            // and one appended, the overflow of 1 moves the oldest record to the archive.
            var overflow = records.Count - Math.Max(1, ledger.MaximumRecordCount);
            if (overflow > 0)
            {
                // The archive trims its own oldest records to its cap, so records that pass both
                // caps are dropped.
                archive = archive with
                {
                    UpdatedUtc = turn.GeneratedUtc,
                    Records = archive.Records.Concat(records.Take(overflow)).TakeLast(Math.Max(1, archive.MaximumRecordCount)).ToList()
                };
                // The archive is written before the ledger. If the ledger write then fails, the
                // moved records appear in both files.
                await archiveStore.WriteAsync(GetMemoryArchivePath(), archive, cancellationToken).ConfigureAwait(false);
                records = records.Skip(overflow).ToList();
            }

            await ledgerStore.WriteAsync(GetEpisodicLedgerPath(), ledger with { UpdatedUtc = turn.GeneratedUtc, Records = records }, cancellationToken).ConfigureAwait(false);
            var index = await LoadSemanticMemoryIndexAsync(cancellationToken).ConfigureAwait(false);
            // The key includes the content hash, so a changed file adds a new entry, and the old
            // one stays until the cap pushes it out. The user prompt is never indexed.
            var indexed = assembly.Sources.Where(source => source.Included && source.Kind != LocalChatPromptAssemblySourceKind.UserPrompt).Select(source => new LocalChatSemanticMemoryIndexEntry
            {
                SemanticKey = $"{source.Kind}:{source.RelativePath}:{source.Sha256}",
                Kind = source.Kind,
                Label = source.Label,
                RelativePath = source.RelativePath,
                RequiredStatus = source.RequiredStatus,
                Sha256 = source.Sha256,
                CharacterCount = source.CharacterCount,
                FirstIndexedUtc = turn.GeneratedUtc,
                LastIndexedUtc = turn.GeneratedUtc,
                LoadedSolveliaProfileId = assembly.LoadedSolveliaProfileId,
                LoadedSolveliaLoadSessionId = assembly.LoadedSolveliaLoadSessionId,
                LongTermMemoryRootId = assembly.LongTermMemoryRootId,
                LongTermMemoryRootRelativePath = assembly.LongTermMemoryRootRelativePath
            }).ToList();
            if (indexed.Count > 0)
            {
                // Entries with a matching key are removed and re-added at the end, keeping their
                // first-indexed time, so the cap drops the least recently seen entries.
                index = index with
                {
                    UpdatedUtc = turn.GeneratedUtc,
                    Entries = index.Entries.Where(entry => indexed.All(item => item.SemanticKey != entry.SemanticKey))
                        .Concat(indexed.Select(item => item with { FirstIndexedUtc = index.Entries.FirstOrDefault(entry => entry.SemanticKey == item.SemanticKey)?.FirstIndexedUtc ?? item.FirstIndexedUtc }))
                        .TakeLast(Math.Max(1, index.MaximumEntryCount))
                        .ToList()
                };
                await semanticIndexStore.WriteAsync(GetSemanticMemoryIndexPath(), index, cancellationToken).ConfigureAwait(false);
            }

            // The journal is loaded even when nothing is written, so that its count can be
            // reported.
            var compaction = await LoadMemoryCompactionAsync(cancellationToken).ConfigureAwait(false);
            if (assembly.CompactedSourceCount > 0)
            {
                compaction = compaction with
                {
                    UpdatedUtc = turn.GeneratedUtc,
                    Records = compaction.Records.Append(new LocalChatMemoryCompactionRecord
                    {
                        CompactionId = Guid.NewGuid().ToString("N"),
                        GeneratedUtc = turn.GeneratedUtc,
                        Outcome = turn.Outcome,
                        PromptSha256 = assembly.AssembledPromptSha256,
                        LoadedSolveliaProfileId = assembly.LoadedSolveliaProfileId,
                        LoadedSolveliaLoadSessionId = assembly.LoadedSolveliaLoadSessionId,
                        LongTermMemoryRootId = assembly.LongTermMemoryRootId,
                        LongTermMemoryRootRelativePath = assembly.LongTermMemoryRootRelativePath,
                        SourceCount = assembly.SourceCount,
                        IncludedSourceCount = assembly.IncludedSourceCount,
                        CompactedSourceCount = assembly.CompactedSourceCount,
                        Sources = assembly.Sources.Select(source => new LocalChatMemoryCompactionSourceRecord
                        {
                            Kind = source.Kind,
                            RelativePath = source.RelativePath,
                            RequiredStatus = source.RequiredStatus,
                            Sha256 = source.Sha256,
                            CharacterCount = source.CharacterCount,
                            Included = source.Included,
                            Compacted = source.Compacted
                        }).ToList()
                    }).TakeLast(Math.Max(1, compaction.MaximumRecordCount)).ToList()
                };
                await compactionStore.WriteAsync(GetMemoryCompactionPath(), compaction, cancellationToken).ConfigureAwait(false);
            }

            // When nothing was indexed or compacted, these counts come from the files as loaded.
            return turn with
            {
                EpisodicLedgerRecordCount = records.Count,
                MemoryArchiveRecordCount = archive.Records.Count,
                SemanticMemoryEntryCount = index.Entries.Count,
                MemoryCompactionRecordCount = compaction.Records.Count
            };
        }
        finally
        {
            ledgerGate.Release();
        }
    }

    private string ToPath(string relativePath) =>
        Path.Combine(pathProvider.GetRootDirectory(), relativePath.Replace('\\', Path.DirectorySeparatorChar));
}
