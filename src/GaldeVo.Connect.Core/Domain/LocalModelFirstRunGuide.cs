/*
 * Builds an immutable guide for a first local model run. Create accepts three optional boundary
 * records and substitutes a default instance for any that is null. It collects their statements
 * plus conditional findings, then fills the step texts with fixed wording. It attaches a fixed
 * eleven-item checklist from CreateChecklistItems and passes that same list to the evidence
 * formatter, so the listed items and their rendered evidence come from one source. Property
 * defaults hold titles only, so a guide built with new instead of Create has empty step texts, an
 * empty checklist and no findings.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelFirstRunGuide
{
    /// <summary>
    /// The Display names supply labels for each property to any component that reads
    /// DataAnnotations metadata.
    /// </summary>
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For First-Time Local Model Run Clarity";
    [Display(Name = "Title")]
    public string Title { get; init; } = "First local model run";
    [Display(Name = "Summary")]
    public string Summary { get; init; } = string.Empty;
    [Display(Name = "Browse Step Title")]
    public string BrowseStepTitle { get; init; } = "Find a local-ready GGUF model";
    [Display(Name = "Browse Step Text")]
    public string BrowseStepText { get; init; } = string.Empty;
    [Display(Name = "Download Step Title")]
    public string DownloadStepTitle { get; init; } = "Download and verify locally";
    [Display(Name = "Download Step Text")]
    public string DownloadStepText { get; init; } = string.Empty;
    [Display(Name = "Activate Step Title")]
    public string ActivateStepTitle { get; init; } = "Activate the verified model";
    [Display(Name = "Activate Step Text")]
    public string ActivateStepText { get; init; } = string.Empty;
    [Display(Name = "Run Step Title")]
    public string RunStepTitle { get; init; } = "Run locally after verification";
    [Display(Name = "Run Step Text")]
    public string RunStepText { get; init; } = string.Empty;
    [Display(Name = "Checklist Title")]
    public string ChecklistTitle { get; init; } = "Required For First Local Chat";
    [Display(Name = "Checklist Items")]
    public IReadOnlyList<LocalModelFirstRunChecklistItem> ChecklistItems { get; init; } = [];
    [Display(Name = "Checklist Evidence Text")]
    public string ChecklistEvidenceText { get; init; } = string.Empty;
    [Display(Name = "Boundary Summary")]
    public string BoundarySummary { get; init; } = string.Empty;
    [Display(Name = "Advanced Controls Summary")]
    public string AdvancedControlsSummary { get; init; } = string.Empty;
    /// <summary>
    /// These are ordered, de-duplicated statements gathered by Create; the list is empty for a
    /// guide constructed directly.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// Null arguments are allowed. Each is replaced by a default-constructed boundary, so the
    /// findings then depend on that default's statements and flags.
    /// </summary>
    public static LocalModelFirstRunGuide Create(
        LocalModelHubCatalogBoundary? hubBoundary,
        LocalModelCatalogBoundary? downloadBoundary,
        LocalModelHubRunWorkflowBoundary? runBoundary)
    {
        var effectiveHubBoundary = hubBoundary ?? new LocalModelHubCatalogBoundary();
        var effectiveDownloadBoundary = downloadBoundary ?? new LocalModelCatalogBoundary();
        var effectiveRunBoundary = runBoundary ?? new LocalModelHubRunWorkflowBoundary();
        // This seeds the findings with one statement from each boundary, in hub, download, run
        // order, and these always lead the result.
        var findings = new List<string>
        {
            effectiveHubBoundary.RequiredForStatement,
            effectiveDownloadBoundary.NoRuntimeStatement,
            effectiveRunBoundary.RequiredForStatement
        };

        // This finding is added only when all four hosted or provider flags are false. If any one
        // flag is true, nothing is added in its place.
        if (!effectiveHubBoundary.HostedInferenceAllowed
            && !effectiveHubBoundary.InferenceProviderApiAllowed
            && !effectiveHubBoundary.SpacesApiAllowed
            && !effectiveRunBoundary.ProviderApisAllowed)
        {
            findings.Add("Hosted inference, provider APIs, Spaces APIs, and prompt upload are outside the first local model run.");
        }

        // This finding is added only when all three approval flags are true. A boundary that skips
        // either the download or the activation approval drops the statement entirely.
        if (effectiveDownloadBoundary.UserApprovalRequired
            && effectiveRunBoundary.DownloadApprovalRequired
            && effectiveRunBoundary.ActivationApprovalRequired)
        {
            findings.Add("Owner approval gates are required before download and activation; runtime and worker start use verified local readiness without a separate local approval prompt.");
        }

        // The list is built once and reused for both ChecklistItems and ChecklistEvidenceText, so
        // the two cannot drift apart within one guide.
        var checklistItems = CreateChecklistItems();
        // This finding is unconditional, so it appears even when neither preceding conditional
        // finding was added.
        findings.Add("Required For First Local Chat checklist names prompt, .solvelia package, persona.uai, Documents wiki root, model choice, CPU/GPU compatibility, download, activation, runtime, worker, and privacy gates.");

        // Distinct with an ordinal comparer drops exact repeats and keeps each first occurrence in
        // place. For example, if the hub and run boundaries return identical statements and both
        // conditions hold, six collected entries become five. Strings differing only in case are
        // kept separately.
        return new LocalModelFirstRunGuide
        {
            Summary = "Search public model metadata, pick one local-ready GGUF artifact, download it into app-local storage, verify it, activate it with owner approval when needed, then run locally without extra runtime approval prompts.",
            BrowseStepText = "Use Hub browse to inspect public metadata for GGUF artifacts. This does not upload prompts or call hosted inference.",
            DownloadStepText = "Approve the selected artifact download, then GaldeVo verifies SHA-256, byte count, license, hardware fit, and app-local intake evidence.",
            ActivateStepText = "Activation selects a verified local registry entry for this desktop. The public website and .solvelia package content cannot activate a model.",
            RunStepText = "The prompt is held in this desktop session, local runtime and worker starts use verified local readiness, and evidence excludes prompt and response text.",
            ChecklistItems = checklistItems,
            ChecklistEvidenceText = LocalModelChecklistEvidenceTextFormatter.FormatFirstRun(checklistItems),
            BoundarySummary = "GaldeVo uses Hugging Face for public metadata and artifact download only. The actual model run stays local to this desktop.",
            AdvancedControlsSummary = "Advanced source-root discovery, sidecar writing, converted-output intake, registry repair, and raw evidence remain below this guide for technical review.",
            Findings = [.. findings.Distinct(StringComparer.Ordinal)]
        };
    }

    /// <summary>
    /// This returns a new list on each call, in a fixed order from prompt text through worker
    /// approval. That order is what the formatter and any displayed checklist receive.
    /// </summary>
    private static IReadOnlyList<LocalModelFirstRunChecklistItem> CreateChecklistItems()
    {
        return
        [
            new LocalModelFirstRunChecklistItem
            {
                // Each item has a distinct RequiredFor label, so items can be told apart by that
                // text alone.
                RequiredFor = "Required For Prompt Text",
                Action = "Enter the prompt in the local desktop session.",
                Evidence = "Prompt text stays in session memory and is excluded from registry and audit evidence."
            },
            new LocalModelFirstRunChecklistItem
            {
                RequiredFor = "Required For .solvelia Package",
                Action = "Load the agent's .solvelia package from the Memory page or create one from the SOLVELIA wizard.",
                Evidence = ".solvelia package memory is context only and cannot grant model activation, tools, network access, provider APIs, command execution, telemetry, or public-site control."
            },
            new LocalModelFirstRunChecklistItem
            {
                RequiredFor = "Required For persona.uai",
                Action = "Confirm the loaded package contains .uai/persona.uai before the first local chat.",
                Evidence = ".uai/persona.uai is Required For All GaldeVo Desktop Packages and missing persona evidence blocks prompt assembly for loaded SOLVELIA profiles."
            },
            new LocalModelFirstRunChecklistItem
            {
                RequiredFor = "Required For Documents Wiki Root",
                Action = "Choose an isolated or shared LLM Wiki root under Documents for copyable long-term memory.",
                Evidence = "Wiki memory is a Documents-backed Markdown folder so it can be backed up, copied, shared, or kept separate from other agents."
            },
            new LocalModelFirstRunChecklistItem
            {
                RequiredFor = "Required For Local-Ready Model Choice",
                Action = "Choose a GGUF artifact from Hub browse or keep the active verified local model.",
                Evidence = "Catalog entries must pass local-download readiness before download or reuse."
            },
            new LocalModelFirstRunChecklistItem
            {
                RequiredFor = "Required For Systems Without GPUs",
                Action = "Use a CPU-compatible quantization that fits available memory.",
                Evidence = "Hardware-fit evidence is reviewed before activation so CPU-only systems remain supported."
            },
            new LocalModelFirstRunChecklistItem
            {
                RequiredFor = "Required For Systems With GPUs",
                Action = "Use GPU acceleration only when the reviewed runtime backend and device evidence match this desktop.",
                Evidence = "GPU availability changes performance expectations, not local-only privacy boundaries."
            },
            new LocalModelFirstRunChecklistItem
            {
                RequiredFor = "Required For Model Download Approval",
                Action = "Approve the artifact download when no verified active model satisfies the run.",
                Evidence = "Download evidence records SHA-256, byte count, license, and app-local intake."
            },
            new LocalModelFirstRunChecklistItem
            {
                RequiredFor = "Required For Activation Approval",
                Action = "Activate the verified registry entry for this desktop.",
                Evidence = ".solvelia packages and the public website cannot activate a model."
            },
            new LocalModelFirstRunChecklistItem
            {
                RequiredFor = "Required For Local Runtime Approval",
                Action = "Approve local runtime start after model identity and hardware fit are reviewed.",
                Evidence = "Runtime startup happens on this desktop and does not call provider APIs."
            },
            new LocalModelFirstRunChecklistItem
            {
                RequiredFor = "Required For Worker Approval",
                Action = "Approve worker start before the first generated token event.",
                Evidence = "Token and session observations can be recorded without storing prompt or response text."
            }
        ];
    }
}
