using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// One owner-driven run from hub browse to local tokens: prompt gate, hub browse, catalog save,
/// reuse of an already verified model or an approved, SHA-256 verified download through intake,
/// approved activation, then a local provider turn and its worker stream. Each phase is recorded
/// (and reported) as it passes, blocks or is skipped; the first block ends the run.
/// </summary>
public sealed class LocalModelHubRunWorkflowService : ILocalModelHubRunWorkflowService
{
    /// <summary>
    /// One shared boundary instance. GetBoundary and every result return this same object, and its
    /// approval flags decide whether the download and activation gates apply at all.
    /// </summary>
    private static readonly LocalModelHubRunWorkflowBoundary Boundary = new();
    private readonly ILocalModelHubCatalogService hubCatalogService;
    private readonly ILocalModelCatalogDownloadService catalogDownloadService;
    private readonly ILocalModelIntakeService intakeService;
    private readonly ILocalModelProviderSdk providerSdk;
    private readonly IUtcClock clock;

    public LocalModelHubRunWorkflowService(
        ILocalModelHubCatalogService hubCatalogService,
        ILocalModelCatalogDownloadService catalogDownloadService,
        ILocalModelIntakeService intakeService,
        ILocalModelProviderSdk providerSdk,
        IUtcClock clock)
    {
        this.hubCatalogService = hubCatalogService;
        this.catalogDownloadService = catalogDownloadService;
        this.intakeService = intakeService;
        this.providerSdk = providerSdk;
        this.clock = clock;
    }

    public LocalModelHubRunWorkflowBoundary GetBoundary() => Boundary;

    public async Task<LocalModelHubRunWorkflowResult> RunAsync(
        LocalModelHubRunWorkflowRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default,
        IProgress<LocalModelHubRunWorkflowPhaseEvidence>? progress = null)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Phases are recorded in run order. Every block returns at once, so the recorded list
        // always ends at the phase that stopped the run.
        var recorder = new LocalModelHubRunProgressRecorder(generatedUtc, clock.UtcNow, progress);
        // RuntimeExecutionAllowed starts false and no later step in this method sets it, so even a
        // completed run grants no runtime execution.
        var result = new LocalModelHubRunWorkflowResult { GeneratedUtc = generatedUtc, Boundary = Boundary, RuntimeExecutionAllowed = false };
        // The phase list is copied when the run blocks, so the result holds exactly the phases
        // recorded up to that point.
        LocalModelHubRunWorkflowResult Blocked(string message, IReadOnlyList<string> findings) =>
            result with { Outcome = LocalModelHubRunWorkflowOutcome.Blocked, Message = message, Findings = findings, ProgressPhases = [.. recorder.Phases] };
        // A gate records its own blocked phase before returning, so the copied phase list ends
        // with that gate.
        LocalModelHubRunWorkflowResult Gate(LocalModelHubRunGateRequirement gate)
        {
            gate.RecordBlocked(recorder, clock.UtcNow());
            return Blocked(gate.ResultMessage, [gate.BlockedFinding]);
        }

        void Record(LocalModelHubRunWorkflowPhaseDefinition phase, LocalModelHubRunWorkflowPhaseStateDefinition state, DateTimeOffset startedUtc, string finding) =>
            recorder.Record(phase, state, startedUtc, finding);

        // An empty or whitespace-only prompt stops the run before any hub search, catalog write or
        // download.
        if (string.IsNullOrWhiteSpace(request.PromptText))
        {
            return Gate(LocalModelHubRunGateRequirement.PromptText);
        }

        Record(LocalModelHubRunWorkflowPhaseDefinition.PromptGate, LocalModelHubRunWorkflowPhaseStateDefinition.Passed, clock.UtcNow(), "Prompt text stays local.");
        var started = clock.UtcNow();
        var browse = await hubCatalogService.SearchAsync(request.Search, generatedUtc, cancellationToken).ConfigureAwait(false);
        // The first catalog-ready candidate in browse order wins. An empty requested id accepts
        // any ready candidate. Otherwise the entry id must match ignoring case, and a match that
        // is not catalog-ready is still passed over.
        var selected = browse.Candidates.FirstOrDefault(candidate =>
            candidate.CatalogReady &&
            (request.RequestedCatalogEntryId.Length == 0 || string.Equals(candidate.CatalogEntry.EntryId, request.RequestedCatalogEntryId, StringComparison.OrdinalIgnoreCase)));
        result = result with { HubBrowseResult = browse, SelectedCandidate = selected };
        Record(LocalModelHubRunWorkflowPhaseDefinition.HubBrowse, LocalModelHubRunWorkflowPhaseStateDefinition.PassedWhen(selected is not null), started, selected is null ? "No catalog-ready hub candidate matched the request." : "Selected " + selected.CatalogEntry.DisplayName + ".");
        if (selected is null)
        {
            // The block returns the browse findings rather than a finding of its own.
            return Blocked("Hub run blocked: no catalog-ready hub candidate matched the request.", browse.Findings);
        }

        started = clock.UtcNow();
        var catalog = await catalogDownloadService.LoadCatalogAsync(cancellationToken).ConfigureAwait(false);
        // The selected entry is merged into the stored catalog and saved before any approval
        // check. A run later blocked at download or activation still leaves the entry saved.
        await catalogDownloadService.SaveCatalogAsync(LocalModelCatalogMergePolicy.Merge(catalog, new LocalModelCatalogDocument { Entries = [selected.CatalogEntry] }, generatedUtc), cancellationToken).ConfigureAwait(false);
        result = result with { CatalogSaved = true, SelectedCatalogEntryId = selected.CatalogEntry.EntryId };
        Record(LocalModelHubRunWorkflowPhaseDefinition.CatalogSave, LocalModelHubRunWorkflowPhaseStateDefinition.Passed, started, "Catalog identity saved.");

        started = clock.UtcNow();
        // Reuse needs a registry entry with a verified stored snapshot whose SHA-256 equals the
        // candidate's, ignoring case.
        var entry = FindVerified(await intakeService.LoadRegistryAsync(cancellationToken).ConfigureAwait(false), selected.Sha256);
        // This phase passes on both branches; its finding records whether a download follows.
        Record(LocalModelHubRunWorkflowPhaseDefinition.RegistryReuseReview, LocalModelHubRunWorkflowPhaseStateDefinition.Passed, started, entry is null ? "No verified stored copy; download required." : "A verified stored copy is reused.");
        if (entry is null)
        {
            // The download gate applies only when no verified copy exists, so reusing a stored
            // copy never asks for download approval.
            if (Boundary.DownloadApprovalRequired && !request.UserApprovedDownload)
            {
                return Gate(LocalModelHubRunGateRequirement.DownloadApproval);
            }

            Record(LocalModelHubRunWorkflowPhaseDefinition.DownloadApproval, LocalModelHubRunWorkflowPhaseStateDefinition.Passed, clock.UtcNow(), "Owner approved the download.");
            started = clock.UtcNow();
            // The approval flag is forwarded as given, so the download request sees the owner's
            // own answer even when the boundary does not require approval.
            var download = await catalogDownloadService.DownloadToIntakeAsync(
                LocalModelDownloadRequestFactory.FromCatalogEntry(selected.CatalogEntry, request.UserApprovedDownload),
                generatedUtc,
                cancellationToken).ConfigureAwait(false);
            result = result with { DownloadResult = download };
            // Any outcome other than Completed blocks the run with the download's own message and
            // findings.
            Record(LocalModelHubRunWorkflowPhaseDefinition.DownloadVerifyIntake, LocalModelHubRunWorkflowPhaseStateDefinition.PassedWhen(download.Outcome == LocalModelDownloadOutcome.Completed), started, download.Message);
            if (download.Outcome != LocalModelDownloadOutcome.Completed)
            {
                return Blocked(download.Message, download.Findings);
            }

            started = clock.UtcNow();
            // A completed download with no intake processing result is resolved against an empty
            // registry. It finds nothing and blocks below.
            entry = FindVerified(download.IntakeProcessingResult?.Registry ?? new LocalModelRegistryDocument(), selected.Sha256);
            Record(LocalModelHubRunWorkflowPhaseDefinition.RegistryEntryResolution, LocalModelHubRunWorkflowPhaseStateDefinition.PassedWhen(entry is not null), started, entry is null ? "Intake did not store the download." : "Resolved " + entry.EntryId + ".");
            if (entry is null)
            {
                return Blocked("Hub run blocked: intake did not store the downloaded model.", download.Findings);
            }
        }
        else
        {
            // On reuse the download phases are still recorded as Skipped, so both branches report
            // the same phase sequence.
            result = result with { DownloadReusedExistingVerifiedModel = true };
            Record(LocalModelHubRunWorkflowPhaseDefinition.DownloadApproval, LocalModelHubRunWorkflowPhaseStateDefinition.Skipped, clock.UtcNow(), "Reused a verified stored copy.");
            Record(LocalModelHubRunWorkflowPhaseDefinition.DownloadVerifyIntake, LocalModelHubRunWorkflowPhaseStateDefinition.Skipped, clock.UtcNow(), "Reused a verified stored copy.");
            Record(LocalModelHubRunWorkflowPhaseDefinition.RegistryEntryResolution, LocalModelHubRunWorkflowPhaseStateDefinition.Passed, clock.UtcNow(), "Resolved " + entry.EntryId + ".");
        }

        // Activation approval is required on both branches, including reuse of an already stored
        // copy.
        if (Boundary.ActivationApprovalRequired && !request.UserApprovedActivation)
        {
            return Gate(LocalModelHubRunGateRequirement.ActivationApproval);
        }

        Record(LocalModelHubRunWorkflowPhaseDefinition.ActivationApproval, LocalModelHubRunWorkflowPhaseStateDefinition.Passed, clock.UtcNow(), "Owner approved activation.");
        started = clock.UtcNow();
        // Activation uses the resolved registry entry id, not the catalog entry id.
        var activation = await intakeService.ActivateAsync(entry.EntryId, generatedUtc, "Hub run activation.", cancellationToken).ConfigureAwait(false);
        result = result with { ActivationResult = activation };
        Record(LocalModelHubRunWorkflowPhaseDefinition.Activation, LocalModelHubRunWorkflowPhaseStateDefinition.PassedWhen(activation.Outcome == LocalModelLifecycleOutcome.Succeeded), started, activation.Message);
        if (activation.Outcome != LocalModelLifecycleOutcome.Succeeded)
        {
            return Blocked(activation.Message, activation.Findings);
        }

        started = clock.UtcNow();
        // This one request goes to both StartTurnAsync and StreamTurnAsync, so the stream runs
        // with the prompt and approvals the turn started with. RequestedModelEntryId names the
        // entry just activated.
        var turnRequest = new LocalModelProviderTurnRequest
        {
            PromptText = request.PromptText,
            UseRequestPromptTextForWorker = true,
            UserApprovedRuntimeStart = request.UserApprovedRuntimeStart,
            UserApprovedWorkerStart = request.UserApprovedWorkerStart,
            UserApprovedLocalApi = request.UserApprovedLocalApi,
            RequestedLocalApiBinding = request.RequestedLocalApiBinding,
            RuntimeOffloadPreference = request.RuntimeOffloadPreference,
            RuntimePreferredBackendId = request.RuntimePreferredBackendId,
            RuntimePreferredDeviceId = request.RuntimePreferredDeviceId,
            Sampling = request.Sampling,
            ContextWindowTokens = request.ContextWindowTokens,
            IncludeLoadedSolveliaProfileMemory = request.IncludeLoadedSolveliaProfileMemory,
            IncludeLongTermWikiMemory = request.IncludeLongTermWikiMemory,
            IncludeRegisteredLocalFileContext = request.IncludeRegisteredLocalFileContext,
            PromptAssemblyBudgetCharacters = request.PromptAssemblyBudgetCharacters,
            RequestedModelEntryId = entry.EntryId
        };
        var turn = await providerSdk.StartTurnAsync(turnRequest, generatedUtc, cancellationToken).ConfigureAwait(false);
        result = result with { ProviderTurn = turn, StreamingReady = turn.StreamingReady };
        Record(LocalModelHubRunWorkflowPhaseDefinition.ProviderStart, LocalModelHubRunWorkflowPhaseStateDefinition.PassedWhen(turn.StreamingReady), started, turn.Outcome.ToString());
        // Without a ready stream the run blocks before any worker event is read.
        if (!turn.StreamingReady)
        {
            return Blocked("Hub run blocked: the local provider did not start a stream.", turn.Findings);
        }

        started = clock.UtcNow();
        var events = new List<LocalModelWorkerStreamEvent>();
        // All events are buffered first. Token count, terminal kind and text are worked out only
        // after the stream ends.
        await foreach (var streamEvent in providerSdk.StreamTurnAsync(turn, turnRequest, generatedUtc, cancellationToken).ConfigureAwait(false))
        {
            events.Add(streamEvent);
        }

        var tokens = events.Where(item => item.Kind == LocalModelWorkerStreamEventKind.Token).ToList();
        // The last terminal event decides the kind, and a stream with no terminal event counts as
        // Blocked. For example, events Token, Token, Completed give two tokens and Completed.
        var terminal = events.LastOrDefault(item => item.Terminal)?.Kind ?? LocalModelWorkerStreamEventKind.Blocked;
        var completed = terminal == LocalModelWorkerStreamEventKind.Completed;
        // WorkerStream passes on at least one token, but Terminal passes only on Completed. A
        // stream with tokens that ends Blocked passes the first and fails the second.
        Record(LocalModelHubRunWorkflowPhaseDefinition.WorkerStream, LocalModelHubRunWorkflowPhaseStateDefinition.PassedWhen(tokens.Count > 0), started, $"{tokens.Count} token event(s).");
        Record(LocalModelHubRunWorkflowPhaseDefinition.Terminal, LocalModelHubRunWorkflowPhaseStateDefinition.PassedWhen(completed), clock.UtcNow(), "Terminal event: " + terminal + ".");
        // Only a Completed terminal event makes the outcome Completed. Any other ending is Blocked
        // but still returns the events and the partial text.
        return result with
        {
            Outcome = completed ? LocalModelHubRunWorkflowOutcome.Completed : LocalModelHubRunWorkflowOutcome.Blocked,
            Message = completed ? "Hub run completed locally." : "Hub run stream ended without completing.",
            StreamEvents = events,
            TokenEventCount = tokens.Count,
            TerminalKind = terminal,
            GeneratedText = string.Concat(tokens.Select(item => item.Content)),
            ProgressPhases = [.. recorder.Phases],
            Findings = [.. turn.Findings, .. events.SelectMany(item => item.Findings)]
        };
    }

    /// <summary>
    /// Returns the first matching entry in registry order.
    /// </summary>
    private static LocalModelRegistryEntry? FindVerified(LocalModelRegistryDocument registry, string sha256) =>
        registry.Entries.FirstOrDefault(entry =>
            entry.Status.HasVerifiedStoredSnapshot() &&
            string.Equals(entry.Sha256, sha256, StringComparison.OrdinalIgnoreCase));
}
