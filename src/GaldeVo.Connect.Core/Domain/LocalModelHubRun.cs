/*
 * Defines fixed sets of workflow phases and gate requirements for a local model hub run, plus a
 * recorder that timestamps and collects evidence for each phase. Each gate requirement points at
 * one phase and carries its user-facing texts. RecordBlocked hands that phase to a recorder in the
 * Blocked state. The recorder's three Record overloads all end in the string-based overload. That
 * overload validates key, label, state and UTC timestamps, computes elapsed time, appends the
 * evidence to the run's ordered list and reports it to an optional IProgress.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.Runtime.CompilerServices;

/// <summary>
/// Pairs a gate that can block the run with its phase and three texts: a blocked finding, a result
/// message and a progress finding.
/// </summary>
public sealed record LocalModelHubRunGateRequirement
{
    public static LocalModelHubRunGateRequirement PromptText { get; } = Create(
        "Required For Prompt Text",
        "Enter Prompt",
        LocalModelHubRunWorkflowPhaseDefinition.PromptGate,
        "Hub run blocked: prompt text is required before local worker execution.",
        "Hub run blocked before browse.",
        "Hub run blocked before browse because local worker execution requires prompt text.");

    public static LocalModelHubRunGateRequirement DownloadApproval { get; } = Create(
        "Required For Model Download Approval",
        "Approve Download",
        LocalModelHubRunWorkflowPhaseDefinition.DownloadApproval,
        "Hub run blocked: owner approval is required before downloading model bytes.",
        "Hub run blocked before download approval.",
        "Owner approval is required before downloading model bytes.");

    public static LocalModelHubRunGateRequirement ActivationApproval { get; } = Create(
        "Required For Activation Approval",
        "Approve Activation",
        LocalModelHubRunWorkflowPhaseDefinition.ActivationApproval,
        "Hub run blocked: owner approval is required before activating the verified local model.",
        "Hub run blocked before activation approval.",
        "Owner approval is required before activating the verified local model.");

    /// <summary>
    /// Static property initializers run in textual order, so this list must stay below the three
    /// gates it names; declared above them, it would hold nulls.
    /// </summary>
    public static IReadOnlyList<LocalModelHubRunGateRequirement> All { get; } = [
        PromptText,
        DownloadApproval,
        ActivationApproval];

    [System.ComponentModel.DataAnnotations.Display(Name = "Required For")]
    public string RequiredFor { get; init; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Display(Name = "Action Label")]
    public string ActionLabel { get; init; } = string.Empty;

    /// <summary>
    /// The default phase has an empty key and label, so a requirement left with it fails the
    /// whitespace checks when it reaches Record.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Phase")]
    public LocalModelHubRunWorkflowPhaseDefinition Phase { get; init; } = new();

    [System.ComponentModel.DataAnnotations.Display(Name = "Blocked Finding")]
    public string BlockedFinding { get; init; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Display(Name = "Result Message")]
    public string ResultMessage { get; init; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Display(Name = "Progress Finding")]
    public string ProgressFinding { get; init; } = string.Empty;

    /// <summary>
    /// Records this gate's phase as Blocked with ProgressFinding, not BlockedFinding. The evidence
    /// is appended to the recorder's Phases and reported before it is returned. The recorder throws
    /// if startedUtc is not UTC.
    /// </summary>
    public LocalModelHubRunWorkflowPhaseEvidence RecordBlocked(
        LocalModelHubRunProgressRecorder progressRecorder,
        DateTimeOffset startedUtc)
    {
        ArgumentNullException.ThrowIfNull(progressRecorder);

        return progressRecorder.Record(
            Phase,
            LocalModelHubRunWorkflowPhaseStateDefinition.Blocked,
            startedUtc,
            ProgressFinding);
    }

    /// <summary>
    /// Builds the requirement from positional texts; the static gates above are built through it.
    /// </summary>
    private static LocalModelHubRunGateRequirement Create(
        string requiredFor,
        string actionLabel,
        LocalModelHubRunWorkflowPhaseDefinition phase,
        string blockedFinding,
        string resultMessage,
        string progressFinding)
    {
        return new LocalModelHubRunGateRequirement
        {
            RequiredFor = requiredFor,
            ActionLabel = actionLabel,
            Phase = phase,
            BlockedFinding = blockedFinding,
            ResultMessage = resultMessage,
            ProgressFinding = progressFinding
        };
    }
}

/// <summary>
/// Value equality of the record means a phase built elsewhere with the same key and label compares
/// equal to these instances.
/// </summary>
public sealed record LocalModelHubRunWorkflowPhaseDefinition
{
    public static LocalModelHubRunWorkflowPhaseDefinition PromptGate { get; } = Create("prompt-gate", "Prompt Gate");

    public static LocalModelHubRunWorkflowPhaseDefinition HubBrowse { get; } = Create("hub-browse", "Hub Metadata Browse");

    public static LocalModelHubRunWorkflowPhaseDefinition CatalogSave { get; } = Create("catalog-save", "Catalog Identity Save");

    public static LocalModelHubRunWorkflowPhaseDefinition RegistryReuseReview { get; } = Create(
        "registry-reuse-review",
        "Registry Reuse Review");

    public static LocalModelHubRunWorkflowPhaseDefinition DownloadApproval { get; } = Create(
        "download-approval",
        "Download Approval");

    public static LocalModelHubRunWorkflowPhaseDefinition DownloadVerifyIntake { get; } = Create(
        "download-verify-intake",
        "Download Verify Intake");

    public static LocalModelHubRunWorkflowPhaseDefinition RegistryEntryResolution { get; } = Create(
        "registry-entry-resolution",
        "Downloaded Registry Entry Resolution");

    public static LocalModelHubRunWorkflowPhaseDefinition ActivationApproval { get; } = Create(
        "activation-approval",
        "Activation Approval");

    public static LocalModelHubRunWorkflowPhaseDefinition Activation { get; } = Create(
        "activation",
        "Verified Model Activation");

    public static LocalModelHubRunWorkflowPhaseDefinition ProviderStart { get; } = Create(
        "provider-start",
        "Local Provider Start");

    public static LocalModelHubRunWorkflowPhaseDefinition WorkerStream { get; } = Create(
        "worker-stream",
        "Local Worker Stream");

    public static LocalModelHubRunWorkflowPhaseDefinition Terminal { get; } = Create(
        "terminal",
        "Terminal Evaluation");

    /// <summary>
    /// Lists the phases in the order they are declared; like the gate list, it must follow the
    /// properties it reads.
    /// </summary>
    public static IReadOnlyList<LocalModelHubRunWorkflowPhaseDefinition> All { get; } = [
        PromptGate,
        HubBrowse,
        CatalogSave,
        RegistryReuseReview,
        DownloadApproval,
        DownloadVerifyIntake,
        RegistryEntryResolution,
        ActivationApproval,
        Activation,
        ProviderStart,
        WorkerStream,
        Terminal];

    [System.ComponentModel.DataAnnotations.Display(Name = "Phase Key")]
    public string PhaseKey { get; init; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Display(Name = "Phase Label")]
    public string PhaseLabel { get; init; } = string.Empty;

    private static LocalModelHubRunWorkflowPhaseDefinition Create(string phaseKey, string phaseLabel)
    {
        return new LocalModelHubRunWorkflowPhaseDefinition
        {
            PhaseKey = phaseKey,
            PhaseLabel = phaseLabel
        };
    }
}

public sealed class LocalModelHubRunProgressRecorder
{
    /// <summary>
    /// Grows by one entry per successful Record call. Phases exposes this same list read-only, so
    /// callers holding it see later additions.
    /// </summary>
    private readonly List<LocalModelHubRunWorkflowPhaseEvidence> phases = [];
    /// <summary>
    /// Called once per Record to stamp ObservedUtc; its result must have a zero offset or Record
    /// throws.
    /// </summary>
    private readonly Func<DateTimeOffset> observedUtcProvider;
    /// <summary>
    /// When null, phases are only stored, never reported.
    /// </summary>
    private readonly IProgress<LocalModelHubRunWorkflowPhaseEvidence>? progress;
    private readonly DateTimeOffset workflowStartedUtc;

    public LocalModelHubRunProgressRecorder(
        DateTimeOffset workflowStartedUtc,
        Func<DateTimeOffset> observedUtcProvider,
        IProgress<LocalModelHubRunWorkflowPhaseEvidence>? progress = null)
    {
        // Validated here and exposed, but elapsed time is measured from each phase's own
        // startedUtc, not from this value.
        EnsureUtc(workflowStartedUtc, nameof(workflowStartedUtc));
        this.workflowStartedUtc = workflowStartedUtc;
        this.observedUtcProvider = observedUtcProvider ?? throw new ArgumentNullException(nameof(observedUtcProvider));
        this.progress = progress;
    }

    public DateTimeOffset WorkflowStartedUtc => workflowStartedUtc;

    public IReadOnlyList<LocalModelHubRunWorkflowPhaseEvidence> Phases => phases;

    public LocalModelHubRunWorkflowPhaseEvidence Record(
        LocalModelHubRunWorkflowPhaseDefinition phase,
        string phaseState,
        DateTimeOffset startedUtc,
        string finding)
    {
        ArgumentNullException.ThrowIfNull(phase);
        // The string state goes through FromValue into a state definition; the string-based
        // overload checks its Value again.
        return Record(phase, LocalModelHubRunWorkflowPhaseStateDefinition.FromValue(phaseState, nameof(phaseState)), startedUtc, finding);
    }

    public LocalModelHubRunWorkflowPhaseEvidence Record(
        LocalModelHubRunWorkflowPhaseDefinition phase,
        LocalModelHubRunWorkflowPhaseStateDefinition phaseState,
        DateTimeOffset startedUtc,
        string finding)
    {
        ArgumentNullException.ThrowIfNull(phase);
        ArgumentNullException.ThrowIfNull(phaseState);
        // Unpacks the definitions so that all overloads share one validation and storage path.
        return Record(phase.PhaseKey, phase.PhaseLabel, phaseState.Value, startedUtc, finding);
    }

    public LocalModelHubRunWorkflowPhaseEvidence Record(
        string phaseKey,
        string phaseLabel,
        string phaseState,
        DateTimeOffset startedUtc,
        string finding)
    {
        // Key and label must contain non-whitespace text; an empty default phase is rejected here.
        ArgumentException.ThrowIfNullOrWhiteSpace(phaseKey);
        ArgumentException.ThrowIfNullOrWhiteSpace(phaseLabel);
        var validatedPhaseState = LocalModelHubRunWorkflowPhaseStateDefinition.FromValue(phaseState, nameof(phaseState));
        EnsureUtc(startedUtc, nameof(startedUtc));

        // All input checks come before the clock is read and before anything is stored, so a
        // rejected call leaves Phases unchanged and reports nothing.
        var observedUtc = observedUtcProvider();
        EnsureUtc(observedUtc, nameof(observedUtcProvider));

        // Elapsed is observed minus started, truncated to whole milliseconds and floored at zero.
        // Started at 12:00:00.000 and observed at 12:00:01.750 gives 1750; an observed time before
        // the start gives 0. Finding is stored as given, unchecked.
        var phase = new LocalModelHubRunWorkflowPhaseEvidence
        {
            PhaseKey = phaseKey,
            PhaseLabel = phaseLabel,
            PhaseState = validatedPhaseState.Value,
            StartedUtc = startedUtc,
            ObservedUtc = observedUtc,
            ElapsedMilliseconds = Math.Max(
                0L,
                (long)(observedUtc - startedUtc).TotalMilliseconds),
            Finding = finding
        };

        // The entry is added before it is reported, so a progress handler that reads Phases
        // synchronously already sees it.
        phases.Add(phase);
        progress?.Report(phase);
        return phase;
    }

    private static void EnsureUtc(DateTimeOffset value, string parameterName)
    {
        // Only a zero offset passes. The same instant written with a +02:00 offset is rejected,
        // not converted.
        if (value.Offset != TimeSpan.Zero)
        {
            throw new ArgumentException("Timestamp must be UTC.", parameterName);
        }
    }
}
