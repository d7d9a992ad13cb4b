/*
 * Chooses and activates a verified local GGUF model lane for dogfood runs, then runs single queued
 * dogfood prompts through the provider SDK and turns each into a scored row or a failure row.
 * EnsureDogfoodModelLaneAsync loads the model registry, picks the smallest compatible candidate,
 * and activates it only when it is not already active. RunDogfoodPromptThroughFullModelAsync sends
 * a short five-bit prompt, streams the tokens, and tries to parse the accumulated text after every
 * token. When that parse never succeeds, it falls back to validating the output as JSON against
 * the prompt's schema once the stream completes. The per-run counters and PromptFullModelResults
 * are updated on every path, and CancelFullModelDogfoodAsync stops an active run through
 * activeFullModelDogfoodCancellation.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed partial class UxSmokeTestViewModel : ViewModelBase
{
    /// <summary>
    /// Has three outcomes: blocked when no candidate exists, ready with no registry change when the
    /// candidate is already active, and otherwise ready or blocked depending on whether
    /// ActivateAsync succeeded. The active entry is read from the same registry snapshot before
    /// selection.
    /// </summary>
    private async Task<DogfoodModelLaneSelection> EnsureDogfoodModelLaneAsync(CancellationToken cancellationToken)
    {
        var registry = await modelIntakeService.LoadRegistryAsync(cancellationToken).ConfigureAwait(true);
        // The entry id is matched case-insensitively, and the result is null when ActiveEntryId
        // matches no entry.
        var activeEntry = registry.Entries.FirstOrDefault(entry =>
            string.Equals(entry.EntryId, registry.ActiveEntryId, StringComparison.OrdinalIgnoreCase));
        var candidate = SelectDogfoodModelLaneCandidate(registry);
        if (candidate is null)
        {
            return DogfoodModelLaneSelection.CreateBlocked(
                "No verified Llama-family GGUF model lane is available for dogfood. Add or activate a verified full local Llama-family GGUF, then rerun the prompt bundle.",
                new[]
                {
                    "Dogfood model lane selection requires an already verified stored GGUF that matches the managed Llama runtime compatibility policy.",
                    "No model was downloaded, imported, activated, or executed by the selector."
                });
        }

        // Ids are compared case-insensitively, as in the lookup above, so differing case still
        // counts as the same lane.
        if (activeEntry is not null &&
            string.Equals(activeEntry.EntryId, candidate.EntryId, StringComparison.OrdinalIgnoreCase))
        {
            return DogfoodModelLaneSelection.CreateReady(
                $"Dogfood model lane ready: active model {FormatDogfoodModelName(candidate)} is the smallest verified Llama-family GGUF candidate.",
                candidate,
                new[]
                {
                    "Dogfood model lane selected the active verified model; no activation change was needed.",
                    CreateCompatibilityFinding(candidate)
                });
        }

        // Captured for the ready message; it is "none" when the registry had no resolvable active
        // entry.
        var previous = activeEntry is null ? "none" : FormatDogfoodModelName(activeEntry);
        var activation = await modelIntakeService.ActivateAsync(
            candidate.EntryId,
            clock.UtcNow(),
            "Dogfood model lane selected the smallest verified Llama-family GGUF so the app-owned prompt queue can return bounded local-model results.",
            cancellationToken).ConfigureAwait(true);
        // Any outcome other than Succeeded blocks the lane. When activation returned no findings,
        // a single generic finding takes their place.
        if (activation.Outcome != LocalModelLifecycleOutcome.Succeeded)
        {
            return DogfoodModelLaneSelection.CreateBlocked(
                "Dogfood model lane activation blocked: " + activation.Message,
                activation.Findings.Count > 0
                    ? activation.Findings
                    : new[] { "Dogfood could not activate the selected compatible local model lane before provider start." });
        }

        // Distinct with ordinal comparison drops the compatibility finding if activation already
        // reported the exact same text.
        return DogfoodModelLaneSelection.CreateReady(
            $"Dogfood model lane activated {FormatDogfoodModelName(candidate)} for this run; previous active model was {previous}.",
            candidate,
            activation.Findings
                .Append(CreateCompatibilityFinding(candidate))
                .Distinct(StringComparer.Ordinal)
                .ToList());
    }

    /// <summary>
    /// A candidate must pass activation readiness, be GGUF, and be judged ready by the managed
    /// runtime policy. The smallest size wins, with negative sizes counted as zero, and ties are
    /// broken by name ignoring case. Example: entries A (-1 bytes), C (0 bytes) and B (4 GB) give
    /// keys 0, 0 and 4 GB; A and C tie, and A wins on name.
    /// </summary>
    private static LocalModelRegistryEntry? SelectDogfoodModelLaneCandidate(LocalModelRegistryDocument registry)
    {
        ArgumentNullException.ThrowIfNull(registry);

        return registry.Entries
            .Where(entry => LocalModelRegistryActivationReadinessProjection.Create(entry).CanActivateSelectedEntry)
            .Where(entry => entry.Format == LocalModelArtifactFormat.Gguf)
            .Select(entry => new
            {
                Entry = entry,
                Compatibility = LocalModelHubManagedRuntimeCompatibilityPolicy.Evaluate(
                    entry.Name,
                    entry.StoredArtifactRelativePath,
                    entry.SizeBytes)
            })
            .Where(item => item.Compatibility.ManagedRuntimeReady)
            .OrderBy(item => Math.Max(item.Entry.SizeBytes, 0L))
            .ThenBy(item => item.Entry.Name, StringComparer.OrdinalIgnoreCase)
            .Select(item => item.Entry)
            .FirstOrDefault();
    }

    /// <summary>
    /// Evaluates the compatibility policy again for the chosen entry and joins its findings with
    /// spaces after a fixed prefix.
    /// </summary>
    private static string CreateCompatibilityFinding(LocalModelRegistryEntry entry)
    {
        var compatibility = LocalModelHubManagedRuntimeCompatibilityPolicy.Evaluate(
            entry.Name,
            entry.StoredArtifactRelativePath,
            entry.SizeBytes);
        return "Dogfood model lane compatibility: " + string.Join(" ", compatibility.Findings);
    }

    /// <summary>
    /// Builds the display label used in lane messages. The entry id is always appended, so two
    /// entries with the same name still show different labels.
    /// </summary>
    private static string FormatDogfoodModelName(LocalModelRegistryEntry entry)
    {
        var name = entry.Name?.Trim() ?? string.Empty;
        // A blank name, or one containing a scheme separator such as "://", is replaced by a
        // generic label. Example: a name of "  " with id "x1" gives "verified local GGUF (x1)".
        if (name.Length == 0 || name.Contains("://", StringComparison.OrdinalIgnoreCase))
        {
            name = "verified local GGUF";
        }

        return name + " (" + entry.EntryId + ")";
    }

    /// <summary>
    /// Finishes synchronously and returns an already-completed task. Nothing is cancelled unless a
    /// token source exists and the running flag is set; otherwise only the status text is updated.
    /// </summary>
    public Task CancelFullModelDogfoodAsync()
    {
        if (activeFullModelDogfoodCancellation is null || !IsFullModelDogfoodRunning)
        {
            PromptBundleFullModelRunStatus = "No full-model dogfood run is active.";
            PromptBundleStatus = PromptBundleFullModelRunStatus;
            PromptBundleNextAction = "Start a full-model dogfood run before using cancel, or generate the 1000-prompt queue first.";
            return Task.CompletedTask;
        }

        // The flag is set before Cancel, so it already reads true when cancellation callbacks run
        // synchronously inside Cancel.
        FullModelDogfoodCancellationRequested = true;
        activeFullModelDogfoodCancellation.Cancel();
        PromptBundleFullModelRunStatus = "Cancellation requested. Completed prompt results will be saved before the run stops.";
        FullModelCurrentPromptStatus = PromptBundleFullModelRunStatus;
        PromptBundleStatus = PromptBundleFullModelRunStatus;
        PromptBundleNextAction = "Wait for completed prompt results to save, then open the Codex handoff checklist or build a failed-prompt rerun.";
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns a run row on every path except cancellation by the caller's token, which is
    /// rethrown. A successful parse can end the prompt before the stream sends its terminal event.
    /// </summary>
    private async Task<LocalUiDogfoodPromptRunItemResult> RunDogfoodPromptThroughFullModelAsync(
        LocalUiDogfoodPromptQueueItem prompt,
        CancellationToken cancellationToken)
    {
        var providerRequest = CreateDogfoodProviderTurnRequest(prompt);
        LocalModelProviderTurnStartResult? startedTurn = null;
        var generatedCharacterCount = 0;
        var observedTokenEventCount = 0;
        var observedProgressEventCount = 0;
        // Holds Error until a terminal event is seen, and is meaningful only when terminalObserved
        // is true.
        var terminalKind = LocalModelWorkerStreamEventKind.Error;
        var terminalObserved = false;
        var terminalFindings = new List<string>();
        var progressFindings = new List<string>();

        try
        {
            // The start step and the stream step each get their own linked source with the full
            // timeout, so one prompt can spend up to twice FullModelPromptTimeoutSeconds in total.
            using var promptStartTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            promptStartTimeout.CancelAfter(TimeSpan.FromSeconds(FullModelPromptTimeoutSeconds));
            startedTurn = await providerSdk.StartTurnAsync(providerRequest, clock.UtcNow(), promptStartTimeout.Token)
                .ConfigureAwait(true);
            // Counted as soon as StartTurnAsync returns, whether or not the turn is
            // streaming-ready.
            FullModelStartedPromptCount++;

            // A turn that is not streaming-ready becomes a failure row carrying the outcome and
            // the start diagnostics, and no stream is opened.
            if (!startedTurn.StreamingReady)
            {
                return CreateFullModelFailureResult(
                    prompt,
                    "Provider outcome was " + startedTurn.Outcome.ToString() + "." + FormatCalibrationStartDiagnostics(startedTurn),
                    "Full model dogfood prompt did not reach streaming-ready local worker execution; prompt queue returned a provider/runtime failure row.",
                    startedTurn.Findings);
            }

            FullModelStreamingReadyPromptCount++;
            var generated = new StringBuilder();
            using var promptTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            promptTimeout.CancelAfter(TimeSpan.FromSeconds(FullModelPromptTimeoutSeconds));
            await foreach (var streamEvent in providerSdk.StreamTurnAsync(
                               startedTurn,
                               providerRequest,
                               clock.UtcNow(),
                               promptTimeout.Token).ConfigureAwait(true))
            {
                // A terminal event records its kind and findings and ends the loop. Only the
                // Completed kind adds to the completed count here.
                if (streamEvent.Terminal)
                {
                    terminalObserved = true;
                    terminalKind = streamEvent.Kind;
                    terminalFindings.AddRange(streamEvent.Findings);
                    if (streamEvent.Kind == LocalModelWorkerStreamEventKind.Completed)
                    {
                        FullModelCompletedPromptCount++;
                    }

                    break;
                }

                // Checks the per-prompt timeout between events as well as inside the stream
                // enumeration.
                promptTimeout.Token.ThrowIfCancellationRequested();
                // Progress and Warning events add their content and findings to the diagnostics
                // shown if the prompt fails; they then reach the continue below because they are
                // not tokens.
                if (streamEvent.Kind is LocalModelWorkerStreamEventKind.Progress or LocalModelWorkerStreamEventKind.Warning)
                {
                    observedProgressEventCount++;
                    if (!string.IsNullOrWhiteSpace(streamEvent.Content))
                    {
                        progressFindings.Add(streamEvent.Content);
                    }

                    progressFindings.AddRange(streamEvent.Findings);
                }

                if (streamEvent.Kind != LocalModelWorkerStreamEventKind.Token)
                {
                    continue;
                }

                observedTokenEventCount++;
                generated.Append(streamEvent.Content);
                generatedCharacterCount = generated.Length;
                // The whole accumulated text is parsed again after every token, so the first token
                // that completes a parsable answer ends the prompt without waiting for the
                // terminal event.
                if (!TryCreateDogfoodResultFromCompactStream(prompt, generated.ToString(), out var compactResult, out _))
                {
                    continue;
                }

                // Cancels the stream's token to stop generation. This early exit counts as both
                // completed and structured-valid, because the terminal event that would add to the
                // completed count never arrives.
                promptTimeout.Cancel();
                FullModelCompletedPromptCount++;
                FullModelStructuredValidPromptCount++;
                PromptFullModelResults.Add(
                    prompt.QueuePosition.ToString("0000", CultureInfo.InvariantCulture)
                    + " "
                    + prompt.RouteDisplayName
                    + ": "
                    + compactResult.CompactResult);
                return compactResult;
            }

            // A missing terminal event, or one other than Completed, gives a failure row. Terminal
            // findings come first and are followed by progress findings, with duplicates removed.
            if (!terminalObserved || terminalKind != LocalModelWorkerStreamEventKind.Completed)
            {
                var diagnostics = FormatCalibrationStreamDiagnostics(
                    startedTurn,
                    observedTokenEventCount,
                    observedProgressEventCount,
                    generatedCharacterCount,
                    terminalObserved,
                    terminalKind,
                    terminalFindings,
                    progressFindings);
                return CreateFullModelFailureResult(
                    prompt,
                    "Provider stream terminal was " + (terminalObserved ? terminalKind.ToString() : "missing") + "." + diagnostics,
                    "Full model dogfood prompt did not complete a local worker stream." + diagnostics,
                    terminalFindings.Concat(progressFindings).Distinct(StringComparer.Ordinal).ToList());
            }

            // Parses the final text again, which also captures the compact failure reason for use
            // if the JSON fallback below also fails.
            var generatedText = generated.ToString();
            if (TryCreateDogfoodResultFromCompactStream(prompt, generatedText, out var result, out var compactFailure))
            {
                FullModelStructuredValidPromptCount++;
                PromptFullModelResults.Add(
                    prompt.QueuePosition.ToString("0000", CultureInfo.InvariantCulture)
                    + " "
                    + prompt.RouteDisplayName
                    + ": "
                    + result.CompactResult);
                return result;
            }

            // The fallback uses the first JSON object found in the output, or the trimmed raw text
            // when none is found, and checks it against the prompt's full response schema.
            var generatedJson = TryExtractFirstJsonObject(generatedText, out var extractedJson)
                ? extractedJson
                : generatedText.Trim();
            // promptTimeout has not been cancelled on this path, but its timer still runs, so
            // validation shares what is left of the stream budget.
            var validation = await chatSessionService.ValidateStructuredOutputAsync(
                new LocalStructuredOutputValidationRequest
                {
                    OutputJson = generatedJson,
                    SchemaJson = prompt.StructuredResponseSchemaJson
                },
                clock.UtcNow(),
                promptTimeout.Token).ConfigureAwait(true);
            // Returns the schema errors, plus the compact parse reason when there is one, as the
            // clarity issue.
            if (!validation.Valid)
            {
                var failureFindings = validation.Errors.ToList();
                if (!string.IsNullOrWhiteSpace(compactFailure))
                {
                    failureFindings.Add(compactFailure);
                }

                return CreateFullModelFailureResult(
                    prompt,
                    "Local model returned invalid structured dogfood JSON.",
                    string.Join(" ", failureFindings),
                    new[] { "Tighten the prompt or UI affordance so the full local model returns the required functionality, clarity, easy-to-find, easy-to-understand, and easy-to-do JSON object." });
            }

            // The validated JSON is turned into a run row and counted as structured-valid, just
            // like a row from a compact parse.
            var projected = promptBundleService.CreatePromptRunResultFromStructuredResponse(prompt, generatedJson);
            FullModelStructuredValidPromptCount++;
            PromptFullModelResults.Add(
                prompt.QueuePosition.ToString("0000", CultureInfo.InvariantCulture)
                + " "
                + prompt.RouteDisplayName
                + ": "
                + projected.CompactResult);
            return projected;
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // Reached when cancellation occurs while the caller's token is not cancelled, which
            // means one of the per-prompt timeouts fired; this is reported as a timeout row with
            // stream diagnostics.
            var diagnostics = FormatCalibrationStreamDiagnostics(
                startedTurn,
                observedTokenEventCount,
                observedProgressEventCount,
                generatedCharacterCount,
                terminalObserved,
                terminalKind,
                terminalFindings,
                progressFindings);
            return CreateFullModelFailureResult(
                prompt,
                "Full model dogfood prompt timed out after " + FullModelPromptTimeoutSeconds.ToString(CultureInfo.InvariantCulture) + " second(s)." + diagnostics,
                "Full model dogfood prompt did not return bounded terminal evidence." + diagnostics,
                new[]
                {
                    "Local model did not return a bounded structured dogfood result before the per-prompt timeout.",
                    "Reduce output tokens or repair runtime responsiveness, then rerun the prompt bundle."
                });
        }
        catch (OperationCanceledException)
        {
            // Cancellation by the caller is passed on so the whole run stops instead of recording
            // a row.
            throw;
        }
        catch (Exception ex)
        {
            // Any other exception becomes a failure row showing the exception type name and
            // message.
            return CreateFullModelFailureResult(
                prompt,
                ex.GetType().Name + ": " + ex.Message,
                "Full model dogfood prompt could not be scored.",
                new[] { "Repair the provider run path or rerun after model/runtime readiness is fixed." });
        }
    }

    /// <summary>
    /// Builds a failure row through the prompt bundle service and always appends a "provider/model
    /// fail" line to PromptFullModelResults. An empty findings list is replaced by one generic
    /// rerun finding.
    /// </summary>
    private LocalUiDogfoodPromptRunItemResult CreateFullModelFailureResult(
        LocalUiDogfoodPromptQueueItem prompt,
        string functionalityIssue,
        string clarityIssue,
        IReadOnlyList<string> findings)
    {
        var result = promptBundleService.CreatePromptRunResultFromFailure(
            prompt,
            functionalityIssue,
            clarityIssue,
            findings.Count == 0
                ? new[] { "Rerun the full model dogfood prompt after repairing local model readiness or prompt clarity." }
                : findings);
        // The queue position is zero-padded to four digits, so position 7 appears as "0007".
        PromptFullModelResults.Add(prompt.QueuePosition.ToString("0000", CultureInfo.InvariantCulture) + " " + prompt.RouteDisplayName + ": provider/model fail - " + functionalityIssue);
        return result;
    }

    /// <summary>
    /// Builds a chat-turn request that requires structured output against the prompt's own schema.
    /// Profile, wiki and file context are all turned off, output is capped at 512 tokens, and the
    /// context window is 4096.
    /// </summary>
    private static LocalChatTurnRequest CreateDogfoodChatTurnRequest(LocalUiDogfoodPromptQueueItem prompt)
    {
        return new LocalChatTurnRequest
        {
            PromptText = prompt.PromptText,
            StructuredOutputRequired = true,
            StructuredOutputSchemaJson = prompt.StructuredResponseSchemaJson,
            IncludeLoadedSolveliaProfileMemory = false,
            IncludeLongTermWikiMemory = false,
            IncludeRegisteredLocalFileContext = false,
            PersistPreparedTurnEvidence = false,
            PromptAssemblyBudgetCharacters = 12000,
            UserApprovedRuntimeStart = true,
            UserApprovedLocalApi = false,
            RequestedLocalApiBinding = LocalModelLocalApiBinding.Disabled,
            RuntimeOffloadPreference = LocalModelRuntimeOffloadPreference.Auto,
            Sampling = new LocalChatSamplingOptions
            {
                Temperature = 0.1,
                TopP = 0.8,
                TopK = 20,
                MaximumOutputTokens = 512,
                RepeatPenalty = 1.05
            },
            ContextWindowTokens = 4096
        };
    }

    /// <summary>
    /// Unlike the chat request, this one sends the compact prompt text to the worker with no
    /// structured-output requirement. It includes loaded profile memory, caps output at 8 tokens
    /// for the short bit answer, and uses a 2048-token context window.
    /// </summary>
    private static LocalModelProviderTurnRequest CreateDogfoodProviderTurnRequest(LocalUiDogfoodPromptQueueItem prompt)
    {
        var providerPromptText = BuildCompactDogfoodProviderPromptText(prompt);
        return new LocalModelProviderTurnRequest
        {
            PromptText = providerPromptText,
            UseRequestPromptTextForWorker = true,
            StructuredOutputRequired = false,
            StructuredOutputSchemaJson = string.Empty,
            IncludeLoadedSolveliaProfileMemory = true,
            IncludeLongTermWikiMemory = false,
            IncludeRegisteredLocalFileContext = false,
            PromptAssemblyBudgetCharacters = 6000,
            UserApprovedRuntimeStart = true,
            UserApprovedWorkerStart = true,
            UserApprovedLocalApi = false,
            RequestedLocalApiBinding = LocalModelLocalApiBinding.Disabled,
            RuntimeOffloadPreference = LocalModelRuntimeOffloadPreference.Auto,
            Sampling = new LocalChatSamplingOptions
            {
                Temperature = 0.1,
                TopP = 0.8,
                TopK = 20,
                MaximumOutputTokens = 8,
                RepeatPenalty = 1.05
            },
            ContextWindowTokens = 2048
        };
    }

    /// <summary>
    /// Example: route "Settings page." and action "Open  the theme picker" give "...Route=Settings
    /// page; action=Open the theme picker. Example: 11111".
    /// </summary>
    private static string BuildCompactDogfoodProviderPromptText(LocalUiDogfoodPromptQueueItem prompt)
    {
        return "Return five bits only: f,c,find,understand,do. 1 pass, 0 fail. Route="
            + CompactDogfoodPromptValue(prompt.RouteDisplayName)
            + "; action="
            + CompactDogfoodPromptValue(prompt.ExpectedAction)
            + ". Example: 11111";
    }

    /// <summary>
    /// Joins values as index=value pairs with "; " as the separator, for example "0=a; 1=b", and
    /// returns "none" for an empty list.
    /// </summary>
    private static string FormatIndexedDogfoodList(IReadOnlyList<string> values)
    {
        return values.Count == 0
            ? "none"
            : string.Join(
                "; ",
                values.Select((value, index) => index.ToString(CultureInfo.InvariantCulture) + "=" + value));
    }

    /// <summary>
    /// Same as the indexed list above, but each value is compacted first and the separator has no
    /// space, for example "0=a;1=b".
    /// </summary>
    private static string FormatCompactIndexedDogfoodList(IReadOnlyList<string> values)
    {
        return values.Count == 0
            ? "none"
            : string.Join(
                ";",
                values.Select((value, index) => index.ToString(CultureInfo.InvariantCulture) + "=" + CompactDogfoodPromptValue(value)));
    }

    /// <summary>
    /// Examples: a count of 0 or less gives "none", 1 gives "0", and 5 gives "0-4".
    /// </summary>
    private static string FormatCompactIndexRange(int count)
    {
        return count <= 0
            ? "none"
            : count == 1
                ? "0"
                : "0-" + (count - 1).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Treats null as empty, trims the text, strips trailing periods and collapses runs of
    /// whitespace; text longer than 48 characters is cut and "..." is added. Example: "  Open   the
    /// menu.. " becomes "Open the menu".
    /// </summary>
    private static string CompactDogfoodPromptValue(string value)
    {
        var cleaned = string.Join(
            " ",
            (value ?? string.Empty)
                .Trim()
                .TrimEnd('.')
                .Split(default(char[]), StringSplitOptions.RemoveEmptyEntries));
        return cleaned.Length <= 48
            ? cleaned
            : cleaned[..48].TrimEnd() + "...";
    }

    /// <summary>
    /// Describes an object made of string, boolean and integer-array properties and allows extra
    /// properties, so keys the schema does not list still pass validation.
    /// </summary>
    private static string BuildCompactDogfoodResponseSchemaJson()
    {
        return "{\"type\":\"object\",\"additionalProperties\":true,\"properties\":{\"v\":{\"type\":\"string\"},\"os\":{},\"oe\":{},\"fix\":{},\"p\":{\"type\":\"string\"},\"next\":{\"type\":\"string\"},\"f\":{\"type\":\"boolean\"},\"c\":{\"type\":\"boolean\"},\"find\":{\"type\":\"boolean\"},\"understand\":{\"type\":\"boolean\"},\"do\":{\"type\":\"boolean\"},\"ms\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"}},\"me\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"}}}}";
    }

    /// <summary>
    /// Tries the bit form first and a compact JSON object second. Only the listed exception types
    /// become failure text; any other exception reaches the caller's general catch. On false,
    /// result is null and failure holds the reason.
    /// </summary>
    private bool TryCreateDogfoodResultFromCompactStream(
        LocalUiDogfoodPromptQueueItem prompt,
        string generatedText,
        out LocalUiDogfoodPromptRunItemResult result,
        out string failure)
    {
        result = null!;
        failure = string.Empty;
        // When the text yields lane bits, the JSON path is never tried, even if the bits cannot be
        // expanded.
        if (TryExtractCompactLaneBits(generatedText, out var laneBits))
        {
            try
            {
                var expandedBitJson = ExpandBitDogfoodResponseJson(prompt, laneBits);
                result = promptBundleService.CreatePromptRunResultFromStructuredResponse(prompt, expandedBitJson);
                return true;
            }
            catch (Exception ex) when (ex is FormatException or InvalidOperationException or ArgumentException)
            {
                failure = "Compact dogfood lane bits could not be expanded: " + ex.Message;
                return false;
            }
        }

        if (!TryExtractFirstJsonObject(generatedText, out var compactJson))
        {
            failure = "No complete compact JSON object was found in the local model stream.";
            return false;
        }

        try
        {
            var expandedJson = ExpandCompactDogfoodResponseJson(prompt, compactJson);
            result = promptBundleService.CreatePromptRunResultFromStructuredResponse(prompt, expandedJson);
            return true;
        }
        catch (Exception ex) when (ex is JsonException or FormatException or InvalidOperationException or ArgumentException)
        {
            failure = "Compact dogfood JSON could not be expanded: " + ex.Message;
            return false;
        }
    }
}
