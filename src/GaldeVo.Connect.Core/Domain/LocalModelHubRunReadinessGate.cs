/*
 * Models the ordered readiness gates a local model hub run must pass, from prompt text through
 * worker start. A state record holds one boolean per gate and is built from a readiness summary. A
 * definition record pairs each gate's user-facing texts with a predicate over that state. Nine
 * static definitions are listed in All in a fixed order: FirstBlocked walks that order to find the
 * first gate whose predicate fails, and CreateChecklistItems turns every gate into one checklist
 * row. The Download gate alone can swap its checklist action text when the state reports an active
 * verified model.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Immutable snapshot that the gate predicates read. Each predicate below checks one flag here,
/// while ActiveVerifiedModelReady only changes the action text on the Download row and never
/// decides readiness.
/// </summary>
public sealed record LocalModelHubRunReadinessGateState
{
    [Display(Name = "Prompt Ready")]
    public bool PromptReady { get; init; }

    [Display(Name = "SOLVELIA Package Gate Ready")]
    public bool SolveliaPackageGateReady { get; init; }

    [Display(Name = "Persona Gate Ready")]
    public bool PersonaGateReady { get; init; }

    [Display(Name = "Wiki Root Gate Ready")]
    public bool WikiRootGateReady { get; init; }

    [Display(Name = "Model Identity Ready")]
    public bool ModelIdentityReady { get; init; }

    [Display(Name = "Active Verified Model Ready")]
    public bool ActiveVerifiedModelReady { get; init; }

    [Display(Name = "Download Gate Ready")]
    public bool DownloadGateReady { get; init; }

    [Display(Name = "Activation Gate Ready")]
    public bool ActivationGateReady { get; init; }

    [Display(Name = "Runtime Gate Ready")]
    public bool RuntimeGateReady { get; init; }

    [Display(Name = "Worker Gate Ready")]
    public bool WorkerGateReady { get; init; }

    [Display(Name = "Progress Phase Count")]
    public int ProgressPhaseCount { get; init; }

    /// <summary>
    /// Throws ArgumentNullException on a null summary. Otherwise it copies the named gate flags
    /// into a new state, and any property not assigned in the initializer keeps its default of
    /// false or zero.
    /// </summary>
    public static LocalModelHubRunReadinessGateState FromSummary(LocalModelHubRunReadinessSummary summary)
    {
        ArgumentNullException.ThrowIfNull(summary);

        return new LocalModelHubRunReadinessGateState
        {
            PromptReady = summary.PromptReady,
            SolveliaPackageGateReady = summary.SolveliaPackageGateReady,
            PersonaGateReady = summary.PersonaGateReady,
            WikiRootGateReady = summary.WikiRootGateReady,
            ModelIdentityReady = summary.ModelIdentityReady,
            DownloadGateReady = summary.DownloadGateReady,
            ActivationGateReady = summary.ActivationGateReady,
            RuntimeGateReady = summary.RuntimeGateReady,
            WorkerGateReady = summary.WorkerGateReady
        };
    }
}

/// <summary>
/// A single gate: the texts shown to the user plus the predicate that decides whether the gate is
/// satisfied for a given state.
/// </summary>
public sealed record LocalModelHubRunReadinessGateDefinition
{
    /// <summary>
    /// Defaults to never ready, so a definition built without a predicate would block every run.
    /// Create always supplies one, and the private init means only this record can set it.
    /// </summary>
    private Func<LocalModelHubRunReadinessGateState, bool> ReadyEvaluator { get; init; } = _ => false;

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = string.Empty;

    [Display(Name = "Primary Action Label")]
    public string PrimaryActionLabel { get; init; } = string.Empty;

    [Display(Name = "Checklist Action")]
    public string ChecklistAction { get; init; } = string.Empty;

    [Display(Name = "Next Required Action")]
    public string NextRequiredAction { get; init; } = string.Empty;

    [Display(Name = "Evidence")]
    public string Evidence { get; init; } = string.Empty;

    [Display(Name = "Active Verified Action")]
    public string ActiveVerifiedAction { get; init; } = string.Empty;

    /// <summary>
    /// The null check runs first, so a null state throws here rather than inside the gate's lambda.
    /// </summary>
    public bool IsReady(LocalModelHubRunReadinessGateState state)
    {
        ArgumentNullException.ThrowIfNull(state);

        return ReadyEvaluator(state);
    }

    /// <summary>
    /// Builds one checklist row. Status is either "Ready" or "Required Action", taken from the same
    /// predicate result as Ready, so the two always agree.
    /// </summary>
    public LocalModelHubRunReadinessChecklistItem CreateChecklistItem(LocalModelHubRunReadinessGateState state)
    {
        ArgumentNullException.ThrowIfNull(state);

        var ready = IsReady(state);
        return new LocalModelHubRunReadinessChecklistItem
        {
            RequiredFor = RequiredFor,
            Ready = ready,
            Status = ready ? "Ready" : "Required Action",
            Action = ResolveChecklistAction(state),
            Evidence = Evidence
        };
    }

    /// <summary>
    /// Every gate below is built through Create with a predicate that reads exactly one state flag.
    /// For example, PromptText is ready exactly when PromptReady is true.
    /// </summary>
    public static LocalModelHubRunReadinessGateDefinition PromptText { get; } = Create(
        requiredFor: "Required For Prompt Text",
        primaryActionLabel: "Enter Prompt",
        checklistAction: "Enter prompt text held only for this desktop session.",
        nextRequiredAction: "enter prompt text held only for this desktop session.",
        evidence: "Prompt content is not copied into readiness findings, registry records, or audit text.",
        readyEvaluator: state => state.PromptReady);

    public static LocalModelHubRunReadinessGateDefinition SolveliaPackage { get; } = Create(
        requiredFor: "Required For .solvelia Package",
        primaryActionLabel: "Load .solvelia",
        checklistAction: "Load an imported .solvelia package for this app instance from the Memory page.",
        nextRequiredAction: "load an imported .solvelia package for this app instance from the Memory page.",
        evidence: ".solvelia package memory supplies context only and cannot grant runtime, network, provider API, command, tool, telemetry, or website authority.",
        readyEvaluator: state => state.SolveliaPackageGateReady);

    public static LocalModelHubRunReadinessGateDefinition Persona { get; } = Create(
        requiredFor: "Required For persona.uai",
        primaryActionLabel: "Confirm persona.uai",
        checklistAction: "Confirm the loaded package contains .uai/persona.uai before local prompt assembly.",
        nextRequiredAction: "confirm the loaded package contains .uai/persona.uai before local prompt assembly.",
        evidence: ".uai/persona.uai is Required For All GaldeVo Desktop Packages.",
        readyEvaluator: state => state.PersonaGateReady);

    public static LocalModelHubRunReadinessGateDefinition WikiRoot { get; } = Create(
        requiredFor: "Required For Documents Wiki Root",
        primaryActionLabel: "Bind Wiki Root",
        checklistAction: "Bind an isolated or shared Documents-backed LLM Wiki root for this loaded package.",
        nextRequiredAction: "bind a Documents-backed LLM Wiki root for this loaded package.",
        evidence: "Documents wiki memory stays copyable and backup-friendly while remaining separate per load when needed.",
        readyEvaluator: state => state.WikiRootGateReady);

    public static LocalModelHubRunReadinessGateDefinition LocalModelIdentity { get; } = Create(
        requiredFor: "Required For Local Model Identity",
        primaryActionLabel: "Browse Models",
        checklistAction: "Browse public GGUF metadata, select a catalog-ready entry, or use the active verified local model.",
        nextRequiredAction: "browse public GGUF metadata or run with current search terms so GaldeVo can choose a catalog-ready local model.",
        evidence: "Readiness exposes only whether a local model identity is visible; it does not expose source URLs or credentials.",
        readyEvaluator: state => state.ModelIdentityReady);

    /// <summary>
    /// This is the only gate that passes activeVerifiedAction. The other gates get an empty string,
    /// which ResolveChecklistAction treats as no override.
    /// </summary>
    public static LocalModelHubRunReadinessGateDefinition Download { get; } = Create(
        requiredFor: "Required For Download Gate",
        primaryActionLabel: "Approve Download",
        checklistAction: "Check download approval before model bytes are downloaded into app-local storage.",
        nextRequiredAction: "check download approval or activate an existing verified local model before model bytes are downloaded.",
        evidence: "Download readiness is satisfied by owner approval or by an active verified local model.",
        readyEvaluator: state => state.DownloadGateReady,
        activeVerifiedAction: "Use the active verified local model or change the selected model before approving another download.");

    public static LocalModelHubRunReadinessGateDefinition Activation { get; } = Create(
        requiredFor: "Required For Activation Gate",
        primaryActionLabel: "Approve Activation",
        checklistAction: "Check activation approval before the verified local model is selected for this desktop.",
        nextRequiredAction: "check activation approval before the verified local model is selected for this desktop.",
        evidence: "Activation stays local; the public website and .solvelia package content cannot activate a model.",
        readyEvaluator: state => state.ActivationGateReady);

    public static LocalModelHubRunReadinessGateDefinition Runtime { get; } = Create(
        requiredFor: "Required For Runtime Gate",
        primaryActionLabel: "Runtime Ready",
        checklistAction: "Runtime start is verified from the selected local model.",
        nextRequiredAction: "select a verified local model so runtime readiness can be verified.",
        evidence: "Runtime start remains local, approval-free, and does not call hosted inference or provider APIs.",
        readyEvaluator: state => state.RuntimeGateReady);

    public static LocalModelHubRunReadinessGateDefinition Worker { get; } = Create(
        requiredFor: "Required For Worker Gate",
        primaryActionLabel: "Worker Ready",
        checklistAction: "Worker start is verified by the local provider path.",
        nextRequiredAction: "select a verified local model so worker readiness can be verified.",
        evidence: "Worker evidence can record token/session observations without storing prompt or response text, and no local approval prompt is required.",
        readyEvaluator: state => state.WorkerGateReady);

    /// <summary>
    /// This order is the order FirstBlocked checks and the order of checklist rows. Static property
    /// initializers run in textual order, so this list must stay after the nine gates; placed above
    /// them, it would capture nulls.
    /// </summary>
    public static IReadOnlyList<LocalModelHubRunReadinessGateDefinition> All { get; } =
    [
        PromptText,
        SolveliaPackage,
        Persona,
        WikiRoot,
        LocalModelIdentity,
        Download,
        Activation,
        Runtime,
        Worker
    ];

    /// <summary>
    /// Returns null when every gate is ready. Example: if PromptReady is true and
    /// SolveliaPackageGateReady is false, it returns SolveliaPackage even when later gates such as
    /// Download also fail.
    /// </summary>
    public static LocalModelHubRunReadinessGateDefinition? FirstBlocked(LocalModelHubRunReadinessGateState state)
    {
        ArgumentNullException.ThrowIfNull(state);

        // FirstOrDefault stops at the first failing gate, so predicates of later gates are not
        // evaluated.
        return All.FirstOrDefault(gate => !gate.IsReady(state));
    }

    /// <summary>
    /// Produces one item per gate in All order, nine rows in total. The rows are wrapped read-only
    /// over a freshly built list, so each call gets an independent result that callers cannot add
    /// to or remove from.
    /// </summary>
    public static IReadOnlyList<LocalModelHubRunReadinessChecklistItem> CreateChecklistItems(
        LocalModelHubRunReadinessGateState state)
    {
        ArgumentNullException.ThrowIfNull(state);

        var items = new List<LocalModelHubRunReadinessChecklistItem>();
        // Each row is evaluated against the same state instance, so the whole checklist reflects
        // one snapshot.
        items.AddRange(All.Select(gate => gate.CreateChecklistItem(state)));
        return items.AsReadOnly();
    }

    /// <summary>
    /// Picks the action text for a row. Example: for Download with ActiveVerifiedModelReady true,
    /// it returns the "Use the active verified local model…" text instead of the approval
    /// instruction. The Ready status still comes only from DownloadGateReady.
    /// </summary>
    private string ResolveChecklistAction(LocalModelHubRunReadinessGateState state)
    {
        // ReferenceEquals ties the override to the shared Download instance rather than to record
        // value equality. A copy made with a with-expression is a different object and therefore
        // falls back to ChecklistAction. The whitespace check keeps an empty override from
        // blanking the row.
        if (ReferenceEquals(this, Download)
            && state.ActiveVerifiedModelReady
            && !string.IsNullOrWhiteSpace(ActiveVerifiedAction))
        {
            return ActiveVerifiedAction;
        }

        return ChecklistAction;
    }

    /// <summary>
    /// Single construction path for the static gates, so each one receives its predicate.
    /// activeVerifiedAction is optional and defaults to empty, which disables the Download-style
    /// override for that gate.
    /// </summary>
    private static LocalModelHubRunReadinessGateDefinition Create(
        string requiredFor,
        string primaryActionLabel,
        string checklistAction,
        string nextRequiredAction,
        string evidence,
        Func<LocalModelHubRunReadinessGateState, bool> readyEvaluator,
        string activeVerifiedAction = "")
    {
        return new LocalModelHubRunReadinessGateDefinition
        {
            RequiredFor = requiredFor,
            PrimaryActionLabel = primaryActionLabel,
            ChecklistAction = checklistAction,
            NextRequiredAction = nextRequiredAction,
            Evidence = evidence,
            ActiveVerifiedAction = activeVerifiedAction,
            ReadyEvaluator = readyEvaluator
        };
    }
}
