/*
 * Evaluates a local model run request into per-gate flags, an overall ready flag, checklist
 * progress and display text. Create derives each flag from the request and packs them into a gate
 * state. The shared gate definitions then decide overall readiness, the first blocked gate and the
 * checklist items. Progress counts and text are computed from that checklist. The next required
 * action gives precedence to any recorded progress phases over the gate order. Findings report
 * only booleans and counts.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Summarizes the explicit local gates required before an In-Memory SOLVELIA run can proceed.
/// </summary>
public sealed record LocalModelHubRunReadinessSummary
{
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For First-Time Local Model Run Readiness";

    [Display(Name = "Prompt Ready")]
    public bool PromptReady { get; init; }

    [Display(Name = "Model Identity Ready")]
    public bool ModelIdentityReady { get; init; }

    [Display(Name = "Download Gate Ready")]
    public bool DownloadGateReady { get; init; }

    [Display(Name = "SOLVELIA Package Gate Ready")]
    public bool SolveliaPackageGateReady { get; init; }

    [Display(Name = "Persona Gate Ready")]
    public bool PersonaGateReady { get; init; }

    [Display(Name = "Wiki Root Gate Ready")]
    public bool WikiRootGateReady { get; init; }

    [Display(Name = "Activation Gate Ready")]
    public bool ActivationGateReady { get; init; }

    [Display(Name = "Runtime Gate Ready")]
    public bool RuntimeGateReady { get; init; }

    [Display(Name = "Worker Gate Ready")]
    public bool WorkerGateReady { get; init; }

    [Display(Name = "Ready")]
    public bool Ready { get; init; }

    [Display(Name = "Next Required Action")]
    public string NextRequiredAction { get; init; } = string.Empty;

    [Display(Name = "Display Text")]
    public string DisplayText { get; init; } = string.Empty;

    [Display(Name = "Checklist Items")]
    public IReadOnlyList<LocalModelHubRunReadinessChecklistItem> ChecklistItems { get; init; } =
        Array.Empty<LocalModelHubRunReadinessChecklistItem>();

    [Display(Name = "Checklist Evidence Text")]
    public string ChecklistEvidenceText { get; init; } = string.Empty;

    [Display(Name = "Ready Checklist Item Count")]
    public int ReadyChecklistItemCount { get; init; }

    [Display(Name = "Total Checklist Item Count")]
    public int TotalChecklistItemCount { get; init; }

    [Display(Name = "Progress Text")]
    public string ProgressText { get; init; } = string.Empty;

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Creates a readiness summary from the supplied non-secret evidence flags.
    /// </summary>
    /// <param name="request">The readiness request.</param>
    /// <returns>The readiness summary.</returns>
    public static LocalModelHubRunReadinessSummary Create(LocalModelHubRunReadinessRequest request)
    {
        // A null request throws ArgumentNullException before any flag is read.
        ArgumentNullException.ThrowIfNull(request);

        // A prompt that is empty or only whitespace counts as missing.
        var promptReady = !string.IsNullOrWhiteSpace(request.PromptText);
        var activeVerifiedModelReady = !string.IsNullOrWhiteSpace(request.ActiveEntryId);
        // Any one of three signals satisfies model identity: an active entry id, a selected
        // catalog entry id, or at least one hub candidate. For example, an empty ActiveEntryId
        // with SelectedCatalogEntryId "x" gives true here, but activeVerifiedModelReady stays
        // false.
        var modelIdentityReady = activeVerifiedModelReady ||
                                 !string.IsNullOrWhiteSpace(request.SelectedCatalogEntryId) ||
                                 request.HubCatalogCandidateCount > 0;
        // The package, persona and wiki root gates are copied unchanged from the request's
        // SOLVELIA memory readiness.
        var solveliaPackageGateReady = request.SolveliaMemoryReadiness.LoadedSolveliaPackageReady;
        var personaGateReady = request.SolveliaMemoryReadiness.RequiredPersonaReady;
        var wikiRootGateReady = request.SolveliaMemoryReadiness.DocumentsWikiRootReady;

        // Download approval is waived when a verified model is already active. Activation approval
        // has no such waiver and always needs its checkbox.
        var downloadGateReady = activeVerifiedModelReady || request.DownloadApprovalChecked;
        var activationGateReady = request.ActivationApprovalChecked;

        // The owner-controlled run path may verify/activate the selected model or
        // reuse an already activated model. The runtime and worker must still exist;
        // explicit approval checkboxes protect the owner-controlled actions.
        var runtimeGateReady = true;
        var workerGateReady = true;
        // The gate state also carries ActiveVerifiedModelReady and ProgressPhaseCount, which are
        // not exposed on the returned summary, so the gate definitions and
        // DetermineNextRequiredAction can use them.
        var readinessGateState = new LocalModelHubRunReadinessGateState
        {
            PromptReady = promptReady,
            SolveliaPackageGateReady = solveliaPackageGateReady,
            PersonaGateReady = personaGateReady,
            WikiRootGateReady = wikiRootGateReady,
            ModelIdentityReady = modelIdentityReady,
            ActiveVerifiedModelReady = activeVerifiedModelReady,
            DownloadGateReady = downloadGateReady,
            ActivationGateReady = activationGateReady,
            RuntimeGateReady = runtimeGateReady,
            WorkerGateReady = workerGateReady,
            ProgressPhaseCount = request.ProgressPhaseCount
        };
        // Ready requires every defined gate to pass. It ignores ProgressPhaseCount, so a summary
        // can be Ready while its next action still asks for a progress review.
        var ready = LocalModelHubRunReadinessGateDefinition.All.All(gate => gate.IsReady(readinessGateState));
        var nextRequiredAction = DetermineNextRequiredAction(readinessGateState);

        // Checklist items come from the same gate state, so counts and evidence text follow the
        // same gate rules as Ready.
        var checklistItems = LocalModelHubRunReadinessGateDefinition.CreateChecklistItems(readinessGateState);
        var readyChecklistItemCount = checklistItems.Count(item => item.Ready);
        var progressText = CreateProgressText(ready, readyChecklistItemCount, checklistItems.Count);

        // DisplayText and ProgressText take their prefix from ready rather than from comparing
        // counts. The findings list flags and counts only, never the prompt or other request text.
        return new LocalModelHubRunReadinessSummary
        {
            PromptReady = promptReady,
            ModelIdentityReady = modelIdentityReady,
            SolveliaPackageGateReady = solveliaPackageGateReady,
            PersonaGateReady = personaGateReady,
            WikiRootGateReady = wikiRootGateReady,
            DownloadGateReady = downloadGateReady,
            ActivationGateReady = activationGateReady,
            RuntimeGateReady = runtimeGateReady,
            WorkerGateReady = workerGateReady,
            Ready = ready,
            NextRequiredAction = nextRequiredAction,
            DisplayText = ready
                ? "Ready For Local Run: local run gates are ready; GaldeVo will verify local model identity, activate locally when needed, then run with prompt text held in this desktop session."
                : $"Required For Local Run: {nextRequiredAction}",
            ChecklistItems = checklistItems,
            ChecklistEvidenceText = LocalModelChecklistEvidenceTextFormatter.FormatHubRunReadiness(checklistItems),
            ReadyChecklistItemCount = readyChecklistItemCount,
            TotalChecklistItemCount = checklistItems.Count,
            ProgressText = progressText,
            Findings =
            [
                $"PromptTextPresent: {promptReady.ToString(CultureInfo.InvariantCulture)}",
                $"LoadedSolveliaPackageReady: {solveliaPackageGateReady.ToString(CultureInfo.InvariantCulture)}",
                $"RequiredPersonaReady: {personaGateReady.ToString(CultureInfo.InvariantCulture)}",
                $"DocumentsWikiRootReady: {wikiRootGateReady.ToString(CultureInfo.InvariantCulture)}",
                $"ModelIdentityVisible: {modelIdentityReady.ToString(CultureInfo.InvariantCulture)}",
                $"ExistingVerifiedModelActive: {activeVerifiedModelReady.ToString(CultureInfo.InvariantCulture)}",
                $"ReadinessChecklistReadyCount: {readyChecklistItemCount.ToString(CultureInfo.InvariantCulture)}",
                $"ReadinessChecklistTotalCount: {checklistItems.Count.ToString(CultureInfo.InvariantCulture)}",
                $"ProgressPhaseCount: {request.ProgressPhaseCount.ToString(CultureInfo.InvariantCulture)}",
                "No prompt text, generated text, source URI, credential, provider API, hosted inference, or telemetry authority is included in this readiness summary."
            ]
        };
    }

    /// <summary>
    /// Counts use invariant culture so the text is stable. For example, ready false with 7 of 9
    /// gives "Required For Local Run: 7 of 9 required gates ready."
    /// </summary>
    private static string CreateProgressText(bool ready, int readyChecklistItemCount, int totalChecklistItemCount)
    {
        var progress = $"{readyChecklistItemCount.ToString(CultureInfo.InvariantCulture)} of {totalChecklistItemCount.ToString(CultureInfo.InvariantCulture)} required gates ready.";
        return ready
            ? $"Ready For Local Run: {progress}"
            : $"Required For Local Run: {progress}";
    }

    /// <summary>
    /// A positive phase count takes precedence even when every gate is ready. A phase count of zero
    /// or less falls through to the gate order.
    /// </summary>
    private static string DetermineNextRequiredAction(LocalModelHubRunReadinessGateState state)
    {
        if (state.ProgressPhaseCount > 0)
        {
            return "review the display-safe progress phases and terminal status before starting another local run.";
        }

        // With no blocked gate, FirstBlocked yields null and the all-ready sentence is returned
        // instead.
        return LocalModelHubRunReadinessGateDefinition.FirstBlocked(state)?.NextRequiredAction
               ?? "all gates are ready for a local-only model run.";
    }
}
