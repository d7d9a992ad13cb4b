/*
 * Drives the local-model runtime page. It holds the user's offload preference and preferred
 * backend and device, asks injected services for runtime readiness, backend inventory, a GPU
 * diagnostic probe, worker-engine manifest status, worker sessions, package builds and installs,
 * and conversion plans, and copies each result onto bindable properties and observable findings
 * lists. Each public async method is wrapped by an AsyncRelayCommand created in the constructor,
 * and each fetches one result and hands it to a private Apply-style method that overwrites the
 * matching group of properties. The runtimeSelectionLoaded flag makes the first evaluation read
 * the saved selection once; after that the editor values, saved or not, feed readiness and
 * GPU-readiness evaluation. Inventory loads also rebuild the native generation plan,
 * worker-session refreshes also reread both manifest gates, and StatusMessage is shared, so
 * whichever operation ran last sets it.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel.DataAnnotations;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.App.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class RuntimeViewModel : ViewModelBase
{
    /// <summary>
    /// Contract identifiers passed to workerEngineAvailability.GetStatus. The GGUF key feeds
    /// RefreshGgufManifestGate and the ONNX key feeds RefreshOnnxManifestGate, so each
    /// manifest-gate panel shows the status returned for exactly one of these strings. Changing a
    /// value points that panel at whatever status the availability service returns for the new
    /// string; nothing else in this class reads them.
    /// </summary>
    private const string GgufWorkerContract = "galdevo.runtime.gguf.chat-instruct.v1";
    private const string OnnxWorkerContract = "galdevo.runtime.onnx.portable-inference.v1";

    /// <summary>
    /// Injected services, kept for the view model's lifetime. Every command reaches its work
    /// through one of these, and the clock supplies each timestamp passed to inventory loads,
    /// readiness evaluation, GGUF package requests, default package paths, conversion plan builds
    /// and audit events.
    /// </summary>
    private readonly ILocalModelRuntimeHostService runtimeHostService;
    private readonly ILocalModelRuntimeBackendInventoryService runtimeBackendInventoryService;
    private readonly ILocalCudaProbeDiagnosticService cudaProbeDiagnosticService;
    private readonly ILocalModelConversionPlanService conversionPlanService;
    private readonly ILocalModelWorkerEngineAvailability workerEngineAvailability;
    private readonly ILocalModelWorkerHostManager workerHostManager;
    private readonly ILocalGgufWorkerAdapterPackagePublisher ggufPackagePublisher;
    private readonly ILocalWorkerEnginePackageBuilder workerPackageBuilder;
    private readonly ILocalWorkerEnginePackageInstaller workerPackageInstaller;
    private readonly ISettingsStore settingsStore;
    private readonly IDesktopPathSelectionService pathSelectionService;
    private readonly IAuditLog auditLog;
    private readonly IUtcClock clock;
    /// <summary>
    /// Set to true by LoadRuntimeSelectionAsync and SaveRuntimeSelectionAsync and never reset.
    /// EnsureRuntimeSelectionLoadedAsync reads it so the stored selection is pulled from settings
    /// only once; after that, edits in the selector editor are not overwritten by later
    /// evaluations, even when they have not been saved.
    /// </summary>
    private bool runtimeSelectionLoaded;

    /// <summary>
    /// Readiness outputs, written together by Apply(LocalModelRuntimeReadiness); until the first
    /// evaluation they hold their type defaults or empty strings.
    /// </summary>
    private LocalModelRuntimeGateState gateState;
    private LocalModelRuntimeKind runtimeKind;
    private string activeEntryId = string.Empty;
    private string modelName = string.Empty;
    private string workerContract = string.Empty;
    private string runtimeEvidenceReceiptSha256 = string.Empty;
    private string storedArtifactSha256 = string.Empty;
    private string storedLicenseSidecarSha256 = string.Empty;
    private string storedInventorySidecarSha256 = string.Empty;
    private string workerEngineKind = string.Empty;
    private bool workerEngineAvailable;
    private bool runtimeExecutionAllowed;
    private bool localApiEnabled;
    private LocalModelLocalApiBinding localApiBinding;
    private bool streamingSupported;
    private bool cancellationSupported;
    private bool samplingControlsSupported;
    private bool contextTrackingSupported;
    private bool structuredOutputValidationSupported;
    private LocalModelRuntimeOffloadPreference runtimeOffloadPreference;
    private string runtimePreferredBackendId = string.Empty;
    private string runtimePreferredDeviceId = string.Empty;
    private string runtimeBackendInventoryGeneratedUtc = string.Empty;
    private int runtimeBackendInventoryBackendCount;
    private int runtimeBackendInventorySelectableBackendCount;
    private int runtimeBackendInventoryDeviceCount;
    private int runtimeBackendInventorySelectableDeviceCount;
    /// <summary>
    /// Selector-candidate outputs written by Apply(LocalModelRuntimeBackendSelectorCandidate). The
    /// status text starts as a not-evaluated message and is replaced on the first CPU or GPU
    /// candidate request, whether or not that candidate turns out to be available.
    /// </summary>
    private string runtimeSelectorCandidateStatus = "Runtime selector candidate has not been evaluated.";
    private string runtimeSelectorCandidateRequiredFor = string.Empty;
    private string runtimeSelectorCandidateKind = string.Empty;
    private bool runtimeSelectorCandidateAvailable;
    private string runtimeSelectorCandidateBackendId = string.Empty;
    private string runtimeSelectorCandidateDeviceId = string.Empty;
    private string runtimeSelectorCandidateBackendDisplayName = string.Empty;
    private string runtimeSelectorCandidateDeviceDisplayName = string.Empty;
    private bool runtimeSelectorCandidateSelectableForGeneration;
    private bool runtimeSelectorCandidateRuntimeExecutionAuthorityGranted;
    /// <summary>
    /// Native generation plan outputs. Apply(LocalModelRuntimeBackendInventory) rebuilds them from
    /// every inventory it receives, so any command that loads an inventory also refreshes this
    /// group. The required-for label is seeded with a default and then replaced by the plan's own
    /// RequiredFor value.
    /// </summary>
    private string nativeGenerationReadinessStatus = "Native generation readiness action plan has not been evaluated.";
    private string nativeGenerationReadinessRequiredFor = "Required For Actual Native GPU Generation";
    private bool nativeGenerationReadinessAccepted;
    private int nativeGenerationReadinessNativePackageLaneCount;
    private int nativeGenerationReadinessAcceptedNativePackageLaneCount;
    private int nativeGenerationReadinessBlockedNativePackageLaneCount;
    private bool nativeGenerationReadinessTeslaK80LanePresent;
    private bool nativeGenerationReadinessTeslaK80LaneAccepted;
    private bool nativeGenerationReadinessWorkerLaunchAuthorityGranted;
    private bool nativeGenerationReadinessModelSessionAllocationAuthorityGranted;
    private bool nativeGenerationReadinessPromptTokenizationAuthorityGranted;
    private bool nativeGenerationReadinessGpuInferenceClaimAuthorityGranted;
    /// <summary>
    /// GPU generation readiness outputs, filled only by RefreshGpuGenerationReadinessAsync through
    /// Apply(LocalModelRuntimeGpuGenerationReadinessEvidence). The lane counts and flags mirror the
    /// evidence object field for field; the status and required-for texts are seeded until the
    /// first refresh.
    /// </summary>
    private string gpuGenerationReadinessStatus = "GPU generation readiness has not been evaluated.";
    private string gpuGenerationReadinessRequiredFor = "Required For Local GGUF GPU Generation Handoff";
    private bool gpuGenerationReadinessEvidenceAccepted;
    private string gpuGenerationReadinessBackendId = string.Empty;
    private string gpuGenerationReadinessDeviceId = string.Empty;
    private bool gpuGenerationReadinessSelectorAccepted;
    private bool gpuGenerationReadinessBackendPresent;
    private bool gpuGenerationReadinessBackendSelectable;
    private bool gpuGenerationReadinessBackendSupportsGpuExecution;
    private bool gpuGenerationReadinessDevicePresent;
    private bool gpuGenerationReadinessDeviceSelectable;
    private bool gpuGenerationReadinessDeviceIsGpu;
    private string gpuGenerationReadinessNativeAssetState = string.Empty;
    private bool gpuGenerationReadinessNativeGenerationAssetsAccepted;
    private int gpuGenerationReadinessNativeAssetPackageLaneCount;
    private int gpuGenerationReadinessAcceptedNativeAssetPackageLaneCount;
    private int gpuGenerationReadinessPackageManifestLaneBindingAcceptedNativeAssetPackageLaneCount;
    private int gpuGenerationReadinessGenerationAssetLaneBindingAcceptedNativeAssetPackageLaneCount;
    private int gpuGenerationReadinessLaneIdentityBindingAcceptedNativeAssetPackageLaneCount;
    private bool gpuGenerationReadinessLaneIdentityBindingAccepted;
    private int gpuGenerationReadinessProofReceiptPresentNativeAssetPackageLaneCount;
    private int gpuGenerationReadinessProofReceiptIdentityAcceptedNativeAssetPackageLaneCount;
    private bool gpuGenerationReadinessProofReceiptIdentityAccepted;
    private int gpuGenerationReadinessPackageLaneReadinessAcceptedNativeAssetPackageLaneCount;
    private bool gpuGenerationReadinessPackageLaneReadinessAccepted;
    private string gpuGenerationReadinessTeslaK80PackageLaneReadinessState = string.Empty;
    private bool gpuGenerationReadinessTeslaK80PackageLaneReadinessAccepted;
    private string gpuGenerationReadinessTeslaK80PackageLaneProofReceiptIdentity = string.Empty;
    private string gpuGenerationReadinessTeslaK80PackageLaneEvidenceIdentity = string.Empty;
    private string gpuGenerationReadinessTeslaK80PackageLaneGenerationBinaryCandidateIdentityText = string.Empty;
    private bool gpuGenerationReadinessTerminalTokenEvidencePresent;
    private bool gpuGenerationReadinessCompletedTokenResultPresent;
    private bool gpuGenerationReadinessOrderedTokenObservationPresent;
    private bool gpuGenerationReadinessCompletedTokenComparisonAccepted;
    private bool gpuGenerationReadinessRuntimeDeviceUseEvidenceAccepted;
    private bool gpuGenerationReadinessActualGpuExecutionEvidencePresent;
    private bool gpuGenerationReadinessHandoffAllowed;
    private bool gpuGenerationReadinessGgufInferenceClaimAllowed;
    /// <summary>
    /// The approved flag is the only user-writable field in the diagnostic probe group;
    /// RunTeslaK80DiagnosticProbeAsync turns it into approval evidence before the probe service is
    /// called. The remaining probe fields are outputs written by
    /// Apply(LocalCudaProbeDiagnosticEvidence) or reset by ClearTeslaK80DiagnosticProbeEvidence.
    /// </summary>
    private bool teslaK80DiagnosticProbeApproved;
    private string teslaK80DiagnosticProbeStatus = "Not evaluated.";
    private bool teslaK80DiagnosticProbeEvidenceAccepted;
    private bool teslaK80DiagnosticProbeSucceeded;
    private bool teslaK80DiagnosticProbeDriverLoaded;
    private int teslaK80DiagnosticProbeDeviceCount;
    /// <summary>
    /// -1 is the value this class uses when no device is selected: it is the initial value and the
    /// value ClearTeslaK80DiagnosticProbeEvidence restores when approval is refused. Any other
    /// value comes straight from the probe evidence.
    /// </summary>
    private int teslaK80DiagnosticProbeSelectedDeviceOrdinal = -1;
    private string teslaK80DiagnosticProbeDeviceName = string.Empty;
    private string teslaK80DiagnosticProbeComputeCapability = string.Empty;
    private string teslaK80DiagnosticProbeDeviceMemoryBytes = string.Empty;
    private int teslaK80DiagnosticProbeAllocationByteCount;
    private bool teslaK80DiagnosticProbeTargetRequirementPresent;
    private string teslaK80DiagnosticProbeTargetDeviceNameContains = string.Empty;
    private string teslaK80DiagnosticProbeTargetComputeCapability = string.Empty;
    private bool teslaK80DiagnosticProbeTargetDeviceMatched;
    private string teslaK80DiagnosticProbeProof = string.Empty;
    private string teslaK80DiagnosticProbeFailureReason = string.Empty;
    private bool teslaK80DiagnosticProbeGgufInferenceClaimAllowed;
    private bool teslaK80DiagnosticProbeRuntimeDeviceUseEvidenceAllowed;
    private bool teslaK80DiagnosticProbeActualGpuExecutionEvidencePresent;
    /// <summary>
    /// Offload plan outputs shown before any evaluation. Auto and BackendDefault rendered through
    /// the enum's ToString give their member names as text until Apply(LocalModelRuntimeReadiness)
    /// replaces them with the preference and mode of the plan the runtime host returned.
    /// </summary>
    private string activeRuntimeOffloadPreference = LocalModelRuntimeOffloadPreference.Auto.ToString();
    private string activeRuntimeOffloadMode = LocalModelRuntimeOffloadMode.BackendDefault.ToString();
    private bool activeRuntimeOffloadGpuEligible;
    private bool activeRuntimeOffloadBlocksReadiness;
    private long activeRuntimeOffloadRequiredGpuMemoryBytes;
    private long activeRuntimeOffloadLocalGpuMemoryBytes;
    private string activeRuntimeOffloadHardwareProfileSource = string.Empty;
    /// <summary>
    /// Backend and device reported by the last readiness plan, held apart from
    /// RuntimePreferredBackendId and RuntimePreferredDeviceId: these are outputs of the previous
    /// evaluation, the editor values are inputs to the next one.
    /// </summary>
    private string activePreferredBackendId = string.Empty;
    private string activePreferredDeviceId = string.Empty;
    /// <summary>
    /// Shared status line. Readiness evaluation, selection load and save, and selector-candidate
    /// application each overwrite it, so it reflects only the most recent of those operations; the
    /// probe, GPU readiness and package commands report through their own status or outcome fields
    /// instead.
    /// </summary>
    private string statusMessage = "Runtime gate has not been evaluated.";
    /// <summary>
    /// Manifest gate outputs for the GGUF and ONNX engines. RefreshGgufManifestGate and
    /// RefreshOnnxManifestGate fill them from the engine status for the matching contract constant,
    /// after worker-session refreshes and after each package install of the same engine kind.
    /// </summary>
    private string ggufEngineRootDirectory = string.Empty;
    private string ggufEngineManifestPath = string.Empty;
    private string ggufManifestEvidenceReceiptSha256 = string.Empty;
    private string ggufEngineManifestSha256 = string.Empty;
    private string ggufEngineExecutableSha256 = string.Empty;
    private string ggufFileInventorySha256 = string.Empty;
    private int ggufFileCount;
    private string ggufEngineExecutableRelativePath = string.Empty;
    private string ggufManifestGateStatement = string.Empty;
    private bool ggufProcessLaunchEnabledByDefault;
    private bool ggufShellExecutionAllowed;
    private bool ggufNetworkAccessAllowed;
    private bool ggufProviderApisAllowed;
    private bool ggufTelemetryAllowed;
    private bool ggufCommandExecutionAllowed;
    private string onnxEngineRootDirectory = string.Empty;
    private string onnxEngineManifestPath = string.Empty;
    private string onnxManifestEvidenceReceiptSha256 = string.Empty;
    private string onnxEngineManifestSha256 = string.Empty;
    private string onnxEngineExecutableSha256 = string.Empty;
    private string onnxFileInventorySha256 = string.Empty;
    private int onnxFileCount;
    private string onnxEngineExecutableRelativePath = string.Empty;
    private string onnxManifestGateStatement = string.Empty;
    private bool onnxProcessLaunchEnabledByDefault;
    private bool onnxShellExecutionAllowed;
    private bool onnxNetworkAccessAllowed;
    private bool onnxProviderApisAllowed;
    private bool onnxTelemetryAllowed;
    private bool onnxCommandExecutionAllowed;
    /// <summary>
    /// Worker session registry outputs. The latest-session state and terminal kind start as the
    /// text None so the panel shows a value before the registry is first read;
    /// ApplyWorkerSessionProjection then takes every latest-session field from the projection.
    /// </summary>
    private string workerSessionRegistryPath = string.Empty;
    private int workerSessionCount;
    private string latestWorkerSessionId = string.Empty;
    private string latestWorkerSessionState = "None";
    private string latestWorkerTerminalKind = "None";
    private string latestWorkerSessionUpdatedUtc = string.Empty;
    private string latestWorkerSessionContract = string.Empty;
    private string latestWorkerSessionRuntimeEvidenceReceiptSha256 = string.Empty;
    private string latestWorkerEngineManifestEvidenceReceiptSha256 = string.Empty;
    private string latestWorkerEngineManifestSha256 = string.Empty;
    private string latestWorkerEngineExecutableSha256 = string.Empty;
    private string latestWorkerSessionPromptSha256 = string.Empty;
    private bool workerRegistryPromptTextPersisted;
    private bool workerRegistryGeneratedTextPersisted;
    /// <summary>
    /// GGUF adapter package inputs and outputs. The adapter output directory and output path are
    /// seeded in the constructor from the publisher's defaults, the license ID and revision start
    /// with fixed defaults that go into every request unless edited, and both approval flags start
    /// false.
    /// </summary>
    private string ggufPackageAdapterOutputDirectory = string.Empty;
    private string ggufPackageOutputPath = string.Empty;
    private string ggufPackageLicenseId = "galdevo-managed-gguf-worker";
    private string ggufPackageRevision = "owner-supplied-local-build";
    private bool ggufPackageBuildApproved;
    private bool ggufPackageInstallApproved;
    private string ggufPackageOutcome = "Not evaluated";
    private string ggufPackageSha256 = string.Empty;
    private string ggufPackageManifestSha256 = string.Empty;
    private string ggufPackageExecutableSha256 = string.Empty;
    private string ggufPackageFileInventorySha256 = string.Empty;
    private int ggufPackageFileCount;
    private string ggufPackageManifestEvidenceReceiptSha256 = string.Empty;
    private string ggufPackageEngineRootDirectory = string.Empty;
    private string ggufPackageEngineManifestPath = string.Empty;
    private bool ggufPackageRuntimeExecutionEnabledByDefault;
    private bool ggufPackageProviderApisAllowed;
    private bool ggufPackageTelemetryEnabled;
    private bool ggufPackageCommandExecutionAllowed;
    /// <summary>
    /// ONNX worker package inputs and outputs. The executable relative path starts with a fixed
    /// default that is sent alongside the package folder in each build request, and the output path
    /// is seeded in the constructor by CreateDefaultOnnxPackageOutputPath.
    /// </summary>
    private string onnxPackageFolder = string.Empty;
    private string onnxPackageExecutableRelativePath = "local-onnx-worker.exe";
    private string onnxPackageOutputPath = string.Empty;
    private string onnxPackageLicenseId = "owner-supplied-local-onnx-worker";
    private string onnxPackageRevision = "owner-supplied-local-build";
    private bool onnxPackageBuildApproved;
    private bool onnxPackageInstallApproved;
    private string onnxPackageOutcome = "Not evaluated";
    private string onnxPackageSha256 = string.Empty;
    private string onnxPackageManifestSha256 = string.Empty;
    private string onnxPackageExecutableSha256 = string.Empty;
    private string onnxPackageFileInventorySha256 = string.Empty;
    private int onnxPackageFileCount;
    private string onnxPackageManifestEvidenceReceiptSha256 = string.Empty;
    private string onnxPackageEngineRootDirectory = string.Empty;
    private string onnxPackageEngineManifestPath = string.Empty;
    private bool onnxPackageRuntimeExecutionEnabledByDefault;
    private bool onnxPackageProviderApisAllowed;
    private bool onnxPackageTelemetryEnabled;
    private bool onnxPackageCommandExecutionAllowed;
    /// <summary>
    /// Conversion plan outputs. Boundary-derived fields are filled in the constructor from the
    /// service boundary and again from each plan's boundary; the counts and plan-level flags stay
    /// at zero and false until a plan is loaded or built.
    /// </summary>
    private string conversionPlanPath = string.Empty;
    private string conversionPlanGeneratedUtc = string.Empty;
    private string conversionPlanReceiptSha256 = string.Empty;
    private int conversionRegistryEntryCount;
    private int conversionSafetensorsImportCount;
    private int conversionIntakeLedgerRecordCount;
    private int conversionReadyCount;
    private int conversionBlockedCount;
    private int conversionBlockedFrameworkSourceCount;
    private bool conversionExecutionAllowed;
    private bool conversionRuntimeExecutionAllowed;
    private bool conversionActivationAllowed;
    private bool conversionProviderApisAllowed;
    private bool conversionFrameworkRepositoryExecutionAllowed;
    private string conversionPlanBoundaryStatement = string.Empty;
    private string conversionAllowedTargetFormats = string.Empty;
    private string conversionRequiredOutputSidecars = string.Empty;
    private string conversionSandboxedFrameworkConversionStatement = string.Empty;

    /// <summary>
    /// Stores the services, seeds the conversion boundary, plan path and default package locations,
    /// and creates one AsyncRelayCommand per public async method. The field assignments must come
    /// first: CreateDefaultOnnxPackageOutputPath reads ggufPackagePublisher through the field,
    /// whereas the other seeding calls use the parameters of the same names.
    /// </summary>
    public RuntimeViewModel(
        ILocalModelRuntimeHostService runtimeHostService,
        ILocalModelRuntimeBackendInventoryService runtimeBackendInventoryService,
        ILocalCudaProbeDiagnosticService cudaProbeDiagnosticService,
        ILocalModelConversionPlanService conversionPlanService,
        ILocalModelWorkerEngineAvailability workerEngineAvailability,
        ILocalModelWorkerHostManager workerHostManager,
        ILocalGgufWorkerAdapterPackagePublisher ggufPackagePublisher,
        ILocalWorkerEnginePackageBuilder workerPackageBuilder,
        ILocalWorkerEnginePackageInstaller workerPackageInstaller,
        ISettingsStore settingsStore,
        IDesktopPathSelectionService pathSelectionService,
        IAuditLog auditLog,
        IUtcClock clock)
    {
        this.runtimeHostService = runtimeHostService;
        this.runtimeBackendInventoryService = runtimeBackendInventoryService;
        this.cudaProbeDiagnosticService = cudaProbeDiagnosticService;
        this.conversionPlanService = conversionPlanService;
        this.workerEngineAvailability = workerEngineAvailability;
        this.workerHostManager = workerHostManager;
        this.ggufPackagePublisher = ggufPackagePublisher;
        this.workerPackageBuilder = workerPackageBuilder;
        this.workerPackageInstaller = workerPackageInstaller;
        this.settingsStore = settingsStore;
        this.pathSelectionService = pathSelectionService;
        this.auditLog = auditLog;
        this.clock = clock;
        // Shows the boundary statement, allowed formats, required sidecars and boundary flags
        // before any plan exists, so the conversion panel is populated on first display;
        // ApplyConversionPlan later replaces them with the boundary carried by a loaded or built
        // plan.
        ApplyConversionBoundary(conversionPlanService.GetBoundary());
        conversionPlanPath = conversionPlanService.GetPlanPath();
        ggufPackageAdapterOutputDirectory = ggufPackagePublisher.GetDefaultAdapterOutputDirectory();
        // Both default package paths take a timestamp from the clock, which is read twice here, so
        // the GGUF and ONNX names may carry different stamps. These are only defaults; later
        // commands regenerate a path when its field is blank.
        ggufPackageOutputPath = ggufPackagePublisher.CreateDefaultOutputPackagePath(clock.UtcNow());
        // This call reads the ggufPackagePublisher field rather than the constructor parameter, so
        // it must stay after the field assignments above; moved earlier, it would dereference an
        // unassigned field.
        onnxPackageOutputPath = CreateDefaultOnnxPackageOutputPath(clock.UtcNow());
        // With the toolkit's default options each AsyncRelayCommand reports that it cannot execute
        // while its own task runs, but separate commands may still overlap and write the same
        // properties, for example two commands that both load and apply the backend inventory.
        EvaluateCommand = new AsyncRelayCommand(EvaluateAsync);
        RefreshRuntimeBackendInventoryCommand = new AsyncRelayCommand(RefreshRuntimeBackendInventoryAsync);
        RefreshGpuGenerationReadinessCommand = new AsyncRelayCommand(RefreshGpuGenerationReadinessAsync);
        RunTeslaK80DiagnosticProbeCommand = new AsyncRelayCommand(RunTeslaK80DiagnosticProbeAsync);
        LoadRuntimeSelectionCommand = new AsyncRelayCommand(LoadRuntimeSelectionAsync);
        SaveRuntimeSelectionCommand = new AsyncRelayCommand(SaveRuntimeSelectionAsync);
        ApplyCpuRuntimeSelectionCandidateCommand = new AsyncRelayCommand(ApplyCpuRuntimeSelectionCandidateAsync);
        ApplyGpuRuntimeSelectionCandidateCommand = new AsyncRelayCommand(ApplyGpuRuntimeSelectionCandidateAsync);
        VerifyRuntimeGateCommand = new AsyncRelayCommand(VerifyRuntimeGateAsync);
        EnableNamedPipeApiGateCommand = new AsyncRelayCommand(EnableNamedPipeApiGateAsync);
        EnableLoopbackApiGateCommand = new AsyncRelayCommand(EnableLoopbackApiGateAsync);
        RefreshWorkerSessionsCommand = new AsyncRelayCommand(RefreshWorkerSessionsAsync);
        SelectGgufPackageAdapterOutputDirectoryCommand = new AsyncRelayCommand(SelectGgufPackageAdapterOutputDirectoryAsync);
        SelectGgufPackageOutputPathCommand = new AsyncRelayCommand(SelectGgufPackageOutputPathAsync);
        PreviewGgufAdapterPackageCommand = new AsyncRelayCommand(PreviewGgufAdapterPackageAsync);
        InstallGgufAdapterPackageCommand = new AsyncRelayCommand(InstallGgufAdapterPackageAsync);
        SelectOnnxPackageFolderCommand = new AsyncRelayCommand(SelectOnnxPackageFolderAsync);
        SelectOnnxPackageOutputPathCommand = new AsyncRelayCommand(SelectOnnxPackageOutputPathAsync);
        BuildOnnxPackageCommand = new AsyncRelayCommand(BuildOnnxPackageAsync);
        InstallOnnxPackageCommand = new AsyncRelayCommand(InstallOnnxPackageAsync);
        BuildConversionPlanCommand = new AsyncRelayCommand(BuildConversionPlanAsync);
    }

    /// <summary>
    /// Readiness findings from the last Apply(LocalModelRuntimeReadiness), replaced wholesale on
    /// each evaluation. Each findings collection here belongs to one result type and is cleared and
    /// refilled by that type's Apply method, except the probe findings, which the probe command
    /// clears itself.
    /// </summary>
    [Display(Name = "Findings")]
    public ObservableCollection<string> Findings { get; } = [];

    /// <summary>
    /// Backend items exactly as the last inventory returned them. The four RuntimeBackendInventory
    /// count properties are computed from the same inventory in the same Apply call, so the list
    /// and counts always describe one load.
    /// </summary>
    [Display(Name = "Runtime Backend Inventory")]
    public ObservableCollection<LocalModelRuntimeBackendInventoryItem> RuntimeBackendInventory { get; } = [];

    [Display(Name = "Runtime Backend Inventory Findings")]
    public ObservableCollection<string> RuntimeBackendInventoryFindings { get; } = [];

    [Display(Name = "Runtime Selector Candidate Findings")]
    public ObservableCollection<string> RuntimeSelectorCandidateFindings { get; } = [];

    /// <summary>
    /// Lane items from the native generation plan built out of the last applied inventory; rebuilt
    /// whenever an inventory is applied.
    /// </summary>
    [Display(Name = "Native Generation Readiness Lanes")]
    public ObservableCollection<LocalModelRuntimeNativeGenerationReadinessActionItem> NativeGenerationReadinessLanes { get; } = [];

    [Display(Name = "Native Generation Readiness Findings")]
    public ObservableCollection<string> NativeGenerationReadinessFindings { get; } = [];

    [Display(Name = "GPU Generation Readiness Findings")]
    public ObservableCollection<string> GpuGenerationReadinessFindings { get; } = [];

    /// <summary>
    /// Holds the approval findings first and, when approval passed, the probe evidence findings
    /// appended after them. RunTeslaK80DiagnosticProbeAsync clears it once at the start of each
    /// run, so it never mixes findings from two runs.
    /// </summary>
    [Display(Name = "Tesla K80 Diagnostic Probe Findings")]
    public ObservableCollection<string> TeslaK80DiagnosticProbeFindings { get; } = [];

    [Display(Name = "GGUF Manifest Gate Findings")]
    public ObservableCollection<string> GgufManifestGateFindings { get; } = [];

    [Display(Name = "ONNX Manifest Gate Findings")]
    public ObservableCollection<string> OnnxManifestGateFindings { get; } = [];

    [Display(Name = "GGUF Adapter Package Findings")]
    public ObservableCollection<string> GgufPackageFindings { get; } = [];

    [Display(Name = "ONNX Package Findings")]
    public ObservableCollection<string> OnnxPackageFindings { get; } = [];

    [Display(Name = "Safetensors Conversion Plan Findings")]
    public ObservableCollection<string> ConversionPlanFindings { get; } = [];

    [Display(Name = "Worker Session Findings")]
    public ObservableCollection<string> WorkerSessionFindings { get; } = [];

    /// <summary>
    /// Fixed set of the four offload preferences offered to the editor. The
    /// RuntimeOffloadPreference setter does not consult this list, so values assigned from settings
    /// or from a selector candidate are stored as they come.
    /// </summary>
    [Display(Name = "Runtime Offload Preference Choices")]
    public ObservableCollection<LocalModelRuntimeOffloadPreference> RuntimeOffloadPreferenceChoices { get; } =
    [
        LocalModelRuntimeOffloadPreference.Auto,
        LocalModelRuntimeOffloadPreference.CpuOnly,
        LocalModelRuntimeOffloadPreference.GpuPreferred,
        LocalModelRuntimeOffloadPreference.GpuRequired
    ];

    /// <summary>
    /// One command per public async method. Bindings invoke the commands, and the methods are also
    /// called directly inside this class, as EvaluateAsync does with
    /// RefreshRuntimeBackendInventoryAsync and RefreshWorkerSessionsAsync, bypassing the commands'
    /// running-state tracking.
    /// </summary>
    [Display(Name = "Evaluate Command")]
    public IAsyncRelayCommand EvaluateCommand { get; }

    [Display(Name = "Refresh Runtime Backend Inventory Command")]
    public IAsyncRelayCommand RefreshRuntimeBackendInventoryCommand { get; }

    [Display(Name = "Refresh GPU Generation Readiness Command")]
    public IAsyncRelayCommand RefreshGpuGenerationReadinessCommand { get; }

    [Display(Name = "Run Tesla K80 Diagnostic Probe Command")]
    public IAsyncRelayCommand RunTeslaK80DiagnosticProbeCommand { get; }

    [Display(Name = "Load Runtime Selection Command")]
    public IAsyncRelayCommand LoadRuntimeSelectionCommand { get; }

    [Display(Name = "Save Runtime Selection Command")]
    public IAsyncRelayCommand SaveRuntimeSelectionCommand { get; }

    [Display(Name = "Apply CPU Runtime Selection Candidate Command")]
    public IAsyncRelayCommand ApplyCpuRuntimeSelectionCandidateCommand { get; }

    [Display(Name = "Apply GPU Runtime Selection Candidate Command")]
    public IAsyncRelayCommand ApplyGpuRuntimeSelectionCandidateCommand { get; }

    [Display(Name = "Verify Runtime Gate Command")]
    public IAsyncRelayCommand VerifyRuntimeGateCommand { get; }

    [Display(Name = "Enable Named Pipe API Gate Command")]
    public IAsyncRelayCommand EnableNamedPipeApiGateCommand { get; }

    [Display(Name = "Enable Loopback API Gate Command")]
    public IAsyncRelayCommand EnableLoopbackApiGateCommand { get; }

    [Display(Name = "Refresh Worker Sessions Command")]
    public IAsyncRelayCommand RefreshWorkerSessionsCommand { get; }

    [Display(Name = "Select GGUF Adapter Output Directory Command")]
    public IAsyncRelayCommand SelectGgufPackageAdapterOutputDirectoryCommand { get; }

    [Display(Name = "Select GGUF Package Output Path Command")]
    public IAsyncRelayCommand SelectGgufPackageOutputPathCommand { get; }

    [Display(Name = "Preview GGUF Adapter Package Command")]
    public IAsyncRelayCommand PreviewGgufAdapterPackageCommand { get; }

    [Display(Name = "Install GGUF Adapter Package Command")]
    public IAsyncRelayCommand InstallGgufAdapterPackageCommand { get; }

    [Display(Name = "Select ONNX Package Folder Command")]
    public IAsyncRelayCommand SelectOnnxPackageFolderCommand { get; }

    [Display(Name = "Select ONNX Package Output Path Command")]
    public IAsyncRelayCommand SelectOnnxPackageOutputPathCommand { get; }

    [Display(Name = "Build ONNX Package Command")]
    public IAsyncRelayCommand BuildOnnxPackageCommand { get; }

    [Display(Name = "Install ONNX Package Command")]
    public IAsyncRelayCommand InstallOnnxPackageCommand { get; }

    [Display(Name = "Build Safetensors Conversion Plan Command")]
    public IAsyncRelayCommand BuildConversionPlanCommand { get; }

    /// <summary>
    /// Private setter: only this class writes the status line, and several operations share it, so
    /// a maintainer adding a new command that writes here will overwrite whatever the previous
    /// operation reported.
    /// </summary>
    [Display(Name = "Status Message")]
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    [Display(Name = "Gate State")]
    public LocalModelRuntimeGateState GateState
    {
        get => gateState;
        private set => SetProperty(ref gateState, value);
    }

    [Display(Name = "Runtime Kind")]
    public LocalModelRuntimeKind RuntimeKind
    {
        get => runtimeKind;
        private set => SetProperty(ref runtimeKind, value);
    }

    [Display(Name = "Active Entry ID")]
    public string ActiveEntryId
    {
        get => activeEntryId;
        private set => SetProperty(ref activeEntryId, value);
    }

    [Display(Name = "Model Name")]
    public string ModelName
    {
        get => modelName;
        private set => SetProperty(ref modelName, value);
    }

    [Display(Name = "Worker Contract")]
    public string WorkerContract
    {
        get => workerContract;
        private set => SetProperty(ref workerContract, value);
    }

    [Display(Name = "Runtime Evidence Receipt SHA 256")]
    public string RuntimeEvidenceReceiptSha256
    {
        get => runtimeEvidenceReceiptSha256;
        private set => SetProperty(ref runtimeEvidenceReceiptSha256, value);
    }

    [Display(Name = "Stored Artifact SHA 256")]
    public string StoredArtifactSha256
    {
        get => storedArtifactSha256;
        private set => SetProperty(ref storedArtifactSha256, value);
    }

    [Display(Name = "Stored License Sidecar SHA 256")]
    public string StoredLicenseSidecarSha256
    {
        get => storedLicenseSidecarSha256;
        private set => SetProperty(ref storedLicenseSidecarSha256, value);
    }

    [Display(Name = "Stored Inventory Sidecar SHA 256")]
    public string StoredInventorySidecarSha256
    {
        get => storedInventorySidecarSha256;
        private set => SetProperty(ref storedInventorySidecarSha256, value);
    }

    [Display(Name = "Worker Engine Kind")]
    public string WorkerEngineKind
    {
        get => workerEngineKind;
        private set => SetProperty(ref workerEngineKind, value);
    }

    [Display(Name = "Worker Engine Available")]
    public bool WorkerEngineAvailable
    {
        get => workerEngineAvailable;
        private set => SetProperty(ref workerEngineAvailable, value);
    }

    /// <summary>
    /// Copied from the readiness result; the approval flags passed by VerifyRuntimeGateAsync and
    /// the two Enable methods influence it only through what the runtime host service returns.
    /// </summary>
    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed
    {
        get => runtimeExecutionAllowed;
        private set => SetProperty(ref runtimeExecutionAllowed, value);
    }

    [Display(Name = "Local API Enabled")]
    public bool LocalApiEnabled
    {
        get => localApiEnabled;
        private set => SetProperty(ref localApiEnabled, value);
    }

    /// <summary>
    /// Binding reported back by the runtime host, which may differ from the binding requested by
    /// EnableNamedPipeApiGateAsync or EnableLoopbackApiGateAsync; this class shows the returned
    /// value, not the requested one.
    /// </summary>
    [Display(Name = "Local API Binding")]
    public LocalModelLocalApiBinding LocalApiBinding
    {
        get => localApiBinding;
        private set => SetProperty(ref localApiBinding, value);
    }

    [Display(Name = "Streaming Supported")]
    public bool StreamingSupported
    {
        get => streamingSupported;
        private set => SetProperty(ref streamingSupported, value);
    }

    [Display(Name = "Cancellation Supported")]
    public bool CancellationSupported
    {
        get => cancellationSupported;
        private set => SetProperty(ref cancellationSupported, value);
    }

    [Display(Name = "Sampling Controls Supported")]
    public bool SamplingControlsSupported
    {
        get => samplingControlsSupported;
        private set => SetProperty(ref samplingControlsSupported, value);
    }

    [Display(Name = "Context Tracking Supported")]
    public bool ContextTrackingSupported
    {
        get => contextTrackingSupported;
        private set => SetProperty(ref contextTrackingSupported, value);
    }

    [Display(Name = "Structured Output Validation Supported")]
    public bool StructuredOutputValidationSupported
    {
        get => structuredOutputValidationSupported;
        private set => SetProperty(ref structuredOutputValidationSupported, value);
    }

    /// <summary>
    /// Editor input with a public setter: the UI writes it, LoadRuntimeSelectionAsync fills it from
    /// settings, and an available selector candidate replaces it.
    /// EvaluateReadinessWithCurrentSelectionAsync passes it unchanged to the runtime host service,
    /// and SaveRuntimeSelectionAsync persists it.
    /// </summary>
    [Display(Name = "Runtime Offload Preference")]
    public LocalModelRuntimeOffloadPreference RuntimeOffloadPreference
    {
        get => runtimeOffloadPreference;
        set => SetProperty(ref runtimeOffloadPreference, value);
    }

    /// <summary>
    /// Null becomes an empty string and surrounding whitespace is trimmed before storing, so " abc
    /// " is kept as "abc". Because loads, saves and candidates all assign through this setter, the
    /// trimmed form is what readiness evaluation, GPU readiness and Save see.
    /// </summary>
    [Display(Name = "Runtime Preferred Backend ID")]
    public string RuntimePreferredBackendId
    {
        get => runtimePreferredBackendId;
        set => SetProperty(ref runtimePreferredBackendId, (value ?? string.Empty).Trim());
    }

    /// <summary>
    /// Same normalization as the backend ID, so the pair handed to
    /// LocalModelRuntimeBackendDeviceSelection.Create is always already trimmed and never null.
    /// </summary>
    [Display(Name = "Runtime Preferred Device ID")]
    public string RuntimePreferredDeviceId
    {
        get => runtimePreferredDeviceId;
        set => SetProperty(ref runtimePreferredDeviceId, (value ?? string.Empty).Trim());
    }

    /// <summary>
    /// Empty when the inventory's GeneratedUtc is the default value, otherwise the round-trip "O"
    /// text in invariant culture, as set by Apply(LocalModelRuntimeBackendInventory).
    /// </summary>
    [Display(Name = "Runtime Backend Inventory Generated UTC")]
    public string RuntimeBackendInventoryGeneratedUtc
    {
        get => runtimeBackendInventoryGeneratedUtc;
        private set => SetProperty(ref runtimeBackendInventoryGeneratedUtc, value);
    }

    [Display(Name = "Runtime Backend Inventory Backend Count")]
    public int RuntimeBackendInventoryBackendCount
    {
        get => runtimeBackendInventoryBackendCount;
        private set => SetProperty(ref runtimeBackendInventoryBackendCount, value);
    }

    [Display(Name = "Runtime Backend Inventory Selectable Backend Count")]
    public int RuntimeBackendInventorySelectableBackendCount
    {
        get => runtimeBackendInventorySelectableBackendCount;
        private set => SetProperty(ref runtimeBackendInventorySelectableBackendCount, value);
    }

    [Display(Name = "Runtime Backend Inventory Device Count")]
    public int RuntimeBackendInventoryDeviceCount
    {
        get => runtimeBackendInventoryDeviceCount;
        private set => SetProperty(ref runtimeBackendInventoryDeviceCount, value);
    }

    [Display(Name = "Runtime Backend Inventory Selectable Device Count")]
    public int RuntimeBackendInventorySelectableDeviceCount
    {
        get => runtimeBackendInventorySelectableDeviceCount;
        private set => SetProperty(ref runtimeBackendInventorySelectableDeviceCount, value);
    }

    [Display(Name = "Runtime Selector Candidate Status")]
    public string RuntimeSelectorCandidateStatus
    {
        get => runtimeSelectorCandidateStatus;
        private set => SetProperty(ref runtimeSelectorCandidateStatus, value);
    }

    [Display(Name = "Runtime Selector Candidate Required For")]
    public string RuntimeSelectorCandidateRequiredFor
    {
        get => runtimeSelectorCandidateRequiredFor;
        private set => SetProperty(ref runtimeSelectorCandidateRequiredFor, value);
    }

    [Display(Name = "Runtime Selector Candidate Kind")]
    public string RuntimeSelectorCandidateKind
    {
        get => runtimeSelectorCandidateKind;
        private set => SetProperty(ref runtimeSelectorCandidateKind, value);
    }

    [Display(Name = "Runtime Selector Candidate Available")]
    public bool RuntimeSelectorCandidateAvailable
    {
        get => runtimeSelectorCandidateAvailable;
        private set => SetProperty(ref runtimeSelectorCandidateAvailable, value);
    }

    [Display(Name = "Runtime Selector Candidate Backend ID")]
    public string RuntimeSelectorCandidateBackendId
    {
        get => runtimeSelectorCandidateBackendId;
        private set => SetProperty(ref runtimeSelectorCandidateBackendId, value);
    }

    [Display(Name = "Runtime Selector Candidate Device ID")]
    public string RuntimeSelectorCandidateDeviceId
    {
        get => runtimeSelectorCandidateDeviceId;
        private set => SetProperty(ref runtimeSelectorCandidateDeviceId, value);
    }

    [Display(Name = "Runtime Selector Candidate Backend Display Name")]
    public string RuntimeSelectorCandidateBackendDisplayName
    {
        get => runtimeSelectorCandidateBackendDisplayName;
        private set => SetProperty(ref runtimeSelectorCandidateBackendDisplayName, value);
    }

    [Display(Name = "Runtime Selector Candidate Device Display Name")]
    public string RuntimeSelectorCandidateDeviceDisplayName
    {
        get => runtimeSelectorCandidateDeviceDisplayName;
        private set => SetProperty(ref runtimeSelectorCandidateDeviceDisplayName, value);
    }

    [Display(Name = "Runtime Selector Candidate Selectable For Generation")]
    public bool RuntimeSelectorCandidateSelectableForGeneration
    {
        get => runtimeSelectorCandidateSelectableForGeneration;
        private set => SetProperty(ref runtimeSelectorCandidateSelectableForGeneration, value);
    }

    [Display(Name = "Runtime Selector Candidate Runtime Execution Authority Granted")]
    public bool RuntimeSelectorCandidateRuntimeExecutionAuthorityGranted
    {
        get => runtimeSelectorCandidateRuntimeExecutionAuthorityGranted;
        private set => SetProperty(ref runtimeSelectorCandidateRuntimeExecutionAuthorityGranted, value);
    }

    [Display(Name = "Native Generation Readiness Status")]
    public string NativeGenerationReadinessStatus
    {
        get => nativeGenerationReadinessStatus;
        private set => SetProperty(ref nativeGenerationReadinessStatus, value);
    }

    [Display(Name = "Native Generation Readiness Required For")]
    public string NativeGenerationReadinessRequiredFor
    {
        get => nativeGenerationReadinessRequiredFor;
        private set => SetProperty(ref nativeGenerationReadinessRequiredFor, value);
    }

    [Display(Name = "Native Generation Readiness Accepted")]
    public bool NativeGenerationReadinessAccepted
    {
        get => nativeGenerationReadinessAccepted;
        private set => SetProperty(ref nativeGenerationReadinessAccepted, value);
    }

    [Display(Name = "Native Generation Readiness Native Package Lane Count")]
    public int NativeGenerationReadinessNativePackageLaneCount
    {
        get => nativeGenerationReadinessNativePackageLaneCount;
        private set => SetProperty(ref nativeGenerationReadinessNativePackageLaneCount, value);
    }

    [Display(Name = "Native Generation Readiness Accepted Native Package Lane Count")]
    public int NativeGenerationReadinessAcceptedNativePackageLaneCount
    {
        get => nativeGenerationReadinessAcceptedNativePackageLaneCount;
        private set => SetProperty(ref nativeGenerationReadinessAcceptedNativePackageLaneCount, value);
    }

    [Display(Name = "Native Generation Readiness Blocked Native Package Lane Count")]
    public int NativeGenerationReadinessBlockedNativePackageLaneCount
    {
        get => nativeGenerationReadinessBlockedNativePackageLaneCount;
        private set => SetProperty(ref nativeGenerationReadinessBlockedNativePackageLaneCount, value);
    }

    [Display(Name = "Native Generation Readiness Tesla K80 Lane Present")]
    public bool NativeGenerationReadinessTeslaK80LanePresent
    {
        get => nativeGenerationReadinessTeslaK80LanePresent;
        private set => SetProperty(ref nativeGenerationReadinessTeslaK80LanePresent, value);
    }

    [Display(Name = "Native Generation Readiness Tesla K80 Lane Accepted")]
    public bool NativeGenerationReadinessTeslaK80LaneAccepted
    {
        get => nativeGenerationReadinessTeslaK80LaneAccepted;
        private set => SetProperty(ref nativeGenerationReadinessTeslaK80LaneAccepted, value);
    }

    [Display(Name = "Native Generation Readiness Worker Launch Authority Granted")]
    public bool NativeGenerationReadinessWorkerLaunchAuthorityGranted
    {
        get => nativeGenerationReadinessWorkerLaunchAuthorityGranted;
        private set => SetProperty(ref nativeGenerationReadinessWorkerLaunchAuthorityGranted, value);
    }

    [Display(Name = "Native Generation Readiness Model Session Allocation Authority Granted")]
    public bool NativeGenerationReadinessModelSessionAllocationAuthorityGranted
    {
        get => nativeGenerationReadinessModelSessionAllocationAuthorityGranted;
        private set => SetProperty(ref nativeGenerationReadinessModelSessionAllocationAuthorityGranted, value);
    }

    [Display(Name = "Native Generation Readiness Prompt Tokenization Authority Granted")]
    public bool NativeGenerationReadinessPromptTokenizationAuthorityGranted
    {
        get => nativeGenerationReadinessPromptTokenizationAuthorityGranted;
        private set => SetProperty(ref nativeGenerationReadinessPromptTokenizationAuthorityGranted, value);
    }

    [Display(Name = "Native Generation Readiness GPU Inference Claim Authority Granted")]
    public bool NativeGenerationReadinessGpuInferenceClaimAuthorityGranted
    {
        get => nativeGenerationReadinessGpuInferenceClaimAuthorityGranted;
        private set => SetProperty(ref nativeGenerationReadinessGpuInferenceClaimAuthorityGranted, value);
    }

    [Display(Name = "GPU Generation Readiness Status")]
    public string GpuGenerationReadinessStatus
    {
        get => gpuGenerationReadinessStatus;
        private set => SetProperty(ref gpuGenerationReadinessStatus, value);
    }

    [Display(Name = "GPU Generation Readiness Required For")]
    public string GpuGenerationReadinessRequiredFor
    {
        get => gpuGenerationReadinessRequiredFor;
        private set => SetProperty(ref gpuGenerationReadinessRequiredFor, value);
    }

    [Display(Name = "GPU Generation Readiness Evidence Accepted")]
    public bool GpuGenerationReadinessEvidenceAccepted
    {
        get => gpuGenerationReadinessEvidenceAccepted;
        private set => SetProperty(ref gpuGenerationReadinessEvidenceAccepted, value);
    }

    [Display(Name = "GPU Generation Readiness Backend ID")]
    public string GpuGenerationReadinessBackendId
    {
        get => gpuGenerationReadinessBackendId;
        private set => SetProperty(ref gpuGenerationReadinessBackendId, value);
    }

    [Display(Name = "GPU Generation Readiness Device ID")]
    public string GpuGenerationReadinessDeviceId
    {
        get => gpuGenerationReadinessDeviceId;
        private set => SetProperty(ref gpuGenerationReadinessDeviceId, value);
    }

    [Display(Name = "GPU Generation Readiness Selector Accepted")]
    public bool GpuGenerationReadinessSelectorAccepted
    {
        get => gpuGenerationReadinessSelectorAccepted;
        private set => SetProperty(ref gpuGenerationReadinessSelectorAccepted, value);
    }

    [Display(Name = "GPU Generation Readiness Backend Present")]
    public bool GpuGenerationReadinessBackendPresent
    {
        get => gpuGenerationReadinessBackendPresent;
        private set => SetProperty(ref gpuGenerationReadinessBackendPresent, value);
    }

    [Display(Name = "GPU Generation Readiness Backend Selectable")]
    public bool GpuGenerationReadinessBackendSelectable
    {
        get => gpuGenerationReadinessBackendSelectable;
        private set => SetProperty(ref gpuGenerationReadinessBackendSelectable, value);
    }

    [Display(Name = "GPU Generation Readiness Backend Supports GPU Execution")]
    public bool GpuGenerationReadinessBackendSupportsGpuExecution
    {
        get => gpuGenerationReadinessBackendSupportsGpuExecution;
        private set => SetProperty(ref gpuGenerationReadinessBackendSupportsGpuExecution, value);
    }

    [Display(Name = "GPU Generation Readiness Device Present")]
    public bool GpuGenerationReadinessDevicePresent
    {
        get => gpuGenerationReadinessDevicePresent;
        private set => SetProperty(ref gpuGenerationReadinessDevicePresent, value);
    }

    [Display(Name = "GPU Generation Readiness Device Selectable")]
    public bool GpuGenerationReadinessDeviceSelectable
    {
        get => gpuGenerationReadinessDeviceSelectable;
        private set => SetProperty(ref gpuGenerationReadinessDeviceSelectable, value);
    }

    [Display(Name = "GPU Generation Readiness Device Is GPU")]
    public bool GpuGenerationReadinessDeviceIsGpu
    {
        get => gpuGenerationReadinessDeviceIsGpu;
        private set => SetProperty(ref gpuGenerationReadinessDeviceIsGpu, value);
    }

    [Display(Name = "GPU Generation Readiness Native Asset State")]
    public string GpuGenerationReadinessNativeAssetState
    {
        get => gpuGenerationReadinessNativeAssetState;
        private set => SetProperty(ref gpuGenerationReadinessNativeAssetState, value);
    }

    [Display(Name = "GPU Generation Readiness Native Generation Assets Accepted")]
    public bool GpuGenerationReadinessNativeGenerationAssetsAccepted
    {
        get => gpuGenerationReadinessNativeGenerationAssetsAccepted;
        private set => SetProperty(ref gpuGenerationReadinessNativeGenerationAssetsAccepted, value);
    }

    [Display(Name = "GPU Generation Readiness Native Asset Package Lane Count")]
    public int GpuGenerationReadinessNativeAssetPackageLaneCount
    {
        get => gpuGenerationReadinessNativeAssetPackageLaneCount;
        private set => SetProperty(ref gpuGenerationReadinessNativeAssetPackageLaneCount, value);
    }

    [Display(Name = "GPU Generation Readiness Accepted Native Asset Package Lane Count")]
    public int GpuGenerationReadinessAcceptedNativeAssetPackageLaneCount
    {
        get => gpuGenerationReadinessAcceptedNativeAssetPackageLaneCount;
        private set => SetProperty(ref gpuGenerationReadinessAcceptedNativeAssetPackageLaneCount, value);
    }

    [Display(Name = "GPU Generation Readiness Package Manifest Lane Binding Accepted Native Asset Package Lane Count")]
    public int GpuGenerationReadinessPackageManifestLaneBindingAcceptedNativeAssetPackageLaneCount
    {
        get => gpuGenerationReadinessPackageManifestLaneBindingAcceptedNativeAssetPackageLaneCount;
        private set => SetProperty(ref gpuGenerationReadinessPackageManifestLaneBindingAcceptedNativeAssetPackageLaneCount, value);
    }

    [Display(Name = "GPU Generation Readiness Generation Asset Lane Binding Accepted Native Asset Package Lane Count")]
    public int GpuGenerationReadinessGenerationAssetLaneBindingAcceptedNativeAssetPackageLaneCount
    {
        get => gpuGenerationReadinessGenerationAssetLaneBindingAcceptedNativeAssetPackageLaneCount;
        private set => SetProperty(ref gpuGenerationReadinessGenerationAssetLaneBindingAcceptedNativeAssetPackageLaneCount, value);
    }

    [Display(Name = "GPU Generation Readiness Lane Identity Binding Accepted Native Asset Package Lane Count")]
    public int GpuGenerationReadinessLaneIdentityBindingAcceptedNativeAssetPackageLaneCount
    {
        get => gpuGenerationReadinessLaneIdentityBindingAcceptedNativeAssetPackageLaneCount;
        private set => SetProperty(ref gpuGenerationReadinessLaneIdentityBindingAcceptedNativeAssetPackageLaneCount, value);
    }

    [Display(Name = "GPU Generation Readiness Lane Identity Binding Accepted")]
    public bool GpuGenerationReadinessLaneIdentityBindingAccepted
    {
        get => gpuGenerationReadinessLaneIdentityBindingAccepted;
        private set => SetProperty(ref gpuGenerationReadinessLaneIdentityBindingAccepted, value);
    }

    [Display(Name = "GPU Generation Readiness Proof Receipt Present Native Asset Package Lane Count")]
    public int GpuGenerationReadinessProofReceiptPresentNativeAssetPackageLaneCount
    {
        get => gpuGenerationReadinessProofReceiptPresentNativeAssetPackageLaneCount;
        private set => SetProperty(ref gpuGenerationReadinessProofReceiptPresentNativeAssetPackageLaneCount, value);
    }

    [Display(Name = "GPU Generation Readiness Proof Receipt Identity Accepted Native Asset Package Lane Count")]
    public int GpuGenerationReadinessProofReceiptIdentityAcceptedNativeAssetPackageLaneCount
    {
        get => gpuGenerationReadinessProofReceiptIdentityAcceptedNativeAssetPackageLaneCount;
        private set => SetProperty(ref gpuGenerationReadinessProofReceiptIdentityAcceptedNativeAssetPackageLaneCount, value);
    }

    [Display(Name = "GPU Generation Readiness Proof Receipt Identity Accepted")]
    public bool GpuGenerationReadinessProofReceiptIdentityAccepted
    {
        get => gpuGenerationReadinessProofReceiptIdentityAccepted;
        private set => SetProperty(ref gpuGenerationReadinessProofReceiptIdentityAccepted, value);
    }

    [Display(Name = "GPU Generation Readiness Package Lane Readiness Accepted Native Asset Package Lane Count")]
    public int GpuGenerationReadinessPackageLaneReadinessAcceptedNativeAssetPackageLaneCount
    {
        get => gpuGenerationReadinessPackageLaneReadinessAcceptedNativeAssetPackageLaneCount;
        private set => SetProperty(ref gpuGenerationReadinessPackageLaneReadinessAcceptedNativeAssetPackageLaneCount, value);
    }

    [Display(Name = "GPU Generation Readiness Package Lane Readiness Accepted")]
    public bool GpuGenerationReadinessPackageLaneReadinessAccepted
    {
        get => gpuGenerationReadinessPackageLaneReadinessAccepted;
        private set => SetProperty(ref gpuGenerationReadinessPackageLaneReadinessAccepted, value);
    }

    [Display(Name = "GPU Generation Readiness Tesla K80 Package Lane Readiness State")]
    public string GpuGenerationReadinessTeslaK80PackageLaneReadinessState
    {
        get => gpuGenerationReadinessTeslaK80PackageLaneReadinessState;
        private set => SetProperty(ref gpuGenerationReadinessTeslaK80PackageLaneReadinessState, value);
    }

    [Display(Name = "GPU Generation Readiness Tesla K80 Package Lane Readiness Accepted")]
    public bool GpuGenerationReadinessTeslaK80PackageLaneReadinessAccepted
    {
        get => gpuGenerationReadinessTeslaK80PackageLaneReadinessAccepted;
        private set => SetProperty(ref gpuGenerationReadinessTeslaK80PackageLaneReadinessAccepted, value);
    }

    [Display(Name = "GPU Generation Readiness Tesla K80 Package Lane Proof Receipt Identity")]
    public string GpuGenerationReadinessTeslaK80PackageLaneProofReceiptIdentity
    {
        get => gpuGenerationReadinessTeslaK80PackageLaneProofReceiptIdentity;
        private set => SetProperty(ref gpuGenerationReadinessTeslaK80PackageLaneProofReceiptIdentity, value);
    }

    [Display(Name = "GPU Generation Readiness Tesla K80 Package Lane Evidence Identity")]
    public string GpuGenerationReadinessTeslaK80PackageLaneEvidenceIdentity
    {
        get => gpuGenerationReadinessTeslaK80PackageLaneEvidenceIdentity;
        private set => SetProperty(ref gpuGenerationReadinessTeslaK80PackageLaneEvidenceIdentity, value);
    }

    [Display(Name = "GPU Generation Readiness Tesla K80 Package Lane Generation Binary Candidate Identity Text")]
    public string GpuGenerationReadinessTeslaK80PackageLaneGenerationBinaryCandidateIdentityText
    {
        get => gpuGenerationReadinessTeslaK80PackageLaneGenerationBinaryCandidateIdentityText;
        private set => SetProperty(ref gpuGenerationReadinessTeslaK80PackageLaneGenerationBinaryCandidateIdentityText, value);
    }

    [Display(Name = "GPU Generation Readiness Terminal Token Evidence Present")]
    public bool GpuGenerationReadinessTerminalTokenEvidencePresent
    {
        get => gpuGenerationReadinessTerminalTokenEvidencePresent;
        private set => SetProperty(ref gpuGenerationReadinessTerminalTokenEvidencePresent, value);
    }

    [Display(Name = "GPU Generation Readiness Completed Token Result Present")]
    public bool GpuGenerationReadinessCompletedTokenResultPresent
    {
        get => gpuGenerationReadinessCompletedTokenResultPresent;
        private set => SetProperty(ref gpuGenerationReadinessCompletedTokenResultPresent, value);
    }

    [Display(Name = "GPU Generation Readiness Ordered Token Observation Present")]
    public bool GpuGenerationReadinessOrderedTokenObservationPresent
    {
        get => gpuGenerationReadinessOrderedTokenObservationPresent;
        private set => SetProperty(ref gpuGenerationReadinessOrderedTokenObservationPresent, value);
    }

    [Display(Name = "GPU Generation Readiness Completed Token Comparison Accepted")]
    public bool GpuGenerationReadinessCompletedTokenComparisonAccepted
    {
        get => gpuGenerationReadinessCompletedTokenComparisonAccepted;
        private set => SetProperty(ref gpuGenerationReadinessCompletedTokenComparisonAccepted, value);
    }

    [Display(Name = "GPU Generation Readiness Runtime Device Use Evidence Accepted")]
    public bool GpuGenerationReadinessRuntimeDeviceUseEvidenceAccepted
    {
        get => gpuGenerationReadinessRuntimeDeviceUseEvidenceAccepted;
        private set => SetProperty(ref gpuGenerationReadinessRuntimeDeviceUseEvidenceAccepted, value);
    }

    [Display(Name = "GPU Generation Readiness Actual GPU Execution Evidence Present")]
    public bool GpuGenerationReadinessActualGpuExecutionEvidencePresent
    {
        get => gpuGenerationReadinessActualGpuExecutionEvidencePresent;
        private set => SetProperty(ref gpuGenerationReadinessActualGpuExecutionEvidencePresent, value);
    }

    [Display(Name = "GPU Generation Readiness Handoff Allowed")]
    public bool GpuGenerationReadinessHandoffAllowed
    {
        get => gpuGenerationReadinessHandoffAllowed;
        private set => SetProperty(ref gpuGenerationReadinessHandoffAllowed, value);
    }

    [Display(Name = "GPU Generation Readiness GGUF Inference Claim Allowed")]
    public bool GpuGenerationReadinessGgufInferenceClaimAllowed
    {
        get => gpuGenerationReadinessGgufInferenceClaimAllowed;
        private set => SetProperty(ref gpuGenerationReadinessGgufInferenceClaimAllowed, value);
    }

    /// <summary>
    /// Public setter because the user grants approval. It is read only when
    /// RunTeslaK80DiagnosticProbeAsync runs, so changing it afterwards does not alter evidence
    /// already shown until the probe is run again.
    /// </summary>
    [Display(Name = "Tesla K80 Diagnostic Probe Approved")]
    public bool TeslaK80DiagnosticProbeApproved
    {
        get => teslaK80DiagnosticProbeApproved;
        set => SetProperty(ref teslaK80DiagnosticProbeApproved, value);
    }

    [Display(Name = "Tesla K80 Diagnostic Probe Status")]
    public string TeslaK80DiagnosticProbeStatus
    {
        get => teslaK80DiagnosticProbeStatus;
        private set => SetProperty(ref teslaK80DiagnosticProbeStatus, value);
    }

    [Display(Name = "Tesla K80 Diagnostic Probe Evidence Accepted")]
    public bool TeslaK80DiagnosticProbeEvidenceAccepted
    {
        get => teslaK80DiagnosticProbeEvidenceAccepted;
        private set => SetProperty(ref teslaK80DiagnosticProbeEvidenceAccepted, value);
    }

    [Display(Name = "Tesla K80 Diagnostic Probe Succeeded")]
    public bool TeslaK80DiagnosticProbeSucceeded
    {
        get => teslaK80DiagnosticProbeSucceeded;
        private set => SetProperty(ref teslaK80DiagnosticProbeSucceeded, value);
    }

    [Display(Name = "Tesla K80 Diagnostic Probe Driver Loaded")]
    public bool TeslaK80DiagnosticProbeDriverLoaded
    {
        get => teslaK80DiagnosticProbeDriverLoaded;
        private set => SetProperty(ref teslaK80DiagnosticProbeDriverLoaded, value);
    }

    [Display(Name = "Tesla K80 Diagnostic Probe Device Count")]
    public int TeslaK80DiagnosticProbeDeviceCount
    {
        get => teslaK80DiagnosticProbeDeviceCount;
        private set => SetProperty(ref teslaK80DiagnosticProbeDeviceCount, value);
    }

    [Display(Name = "Tesla K80 Diagnostic Probe Selected Device Ordinal")]
    public int TeslaK80DiagnosticProbeSelectedDeviceOrdinal
    {
        get => teslaK80DiagnosticProbeSelectedDeviceOrdinal;
        private set => SetProperty(ref teslaK80DiagnosticProbeSelectedDeviceOrdinal, value);
    }

    [Display(Name = "Tesla K80 Diagnostic Probe Device Name")]
    public string TeslaK80DiagnosticProbeDeviceName
    {
        get => teslaK80DiagnosticProbeDeviceName;
        private set => SetProperty(ref teslaK80DiagnosticProbeDeviceName, value);
    }

    /// <summary>
    /// Formatted as major.minor from the evidence, so major 8 and minor 6 give "8.6". After a
    /// refused approval it is reset to an empty string rather than to "0.0".
    /// </summary>
    [Display(Name = "Tesla K80 Diagnostic Probe Compute Capability")]
    public string TeslaK80DiagnosticProbeComputeCapability
    {
        get => teslaK80DiagnosticProbeComputeCapability;
        private set => SetProperty(ref teslaK80DiagnosticProbeComputeCapability, value);
    }

    /// <summary>
    /// A string rather than a number because the evidence value is nullable: null is shown as an
    /// empty string and a value as invariant-culture digits without separators.
    /// </summary>
    [Display(Name = "Tesla K80 Diagnostic Probe Device Memory Bytes")]
    public string TeslaK80DiagnosticProbeDeviceMemoryBytes
    {
        get => teslaK80DiagnosticProbeDeviceMemoryBytes;
        private set => SetProperty(ref teslaK80DiagnosticProbeDeviceMemoryBytes, value);
    }

    [Display(Name = "Tesla K80 Diagnostic Probe Allocation Byte Count")]
    public int TeslaK80DiagnosticProbeAllocationByteCount
    {
        get => teslaK80DiagnosticProbeAllocationByteCount;
        private set => SetProperty(ref teslaK80DiagnosticProbeAllocationByteCount, value);
    }

    [Display(Name = "Tesla K80 Diagnostic Probe Target Requirement Present")]
    public bool TeslaK80DiagnosticProbeTargetRequirementPresent
    {
        get => teslaK80DiagnosticProbeTargetRequirementPresent;
        private set => SetProperty(ref teslaK80DiagnosticProbeTargetRequirementPresent, value);
    }

    [Display(Name = "Tesla K80 Diagnostic Probe Target Device Name Contains")]
    public string TeslaK80DiagnosticProbeTargetDeviceNameContains
    {
        get => teslaK80DiagnosticProbeTargetDeviceNameContains;
        private set => SetProperty(ref teslaK80DiagnosticProbeTargetDeviceNameContains, value);
    }

    [Display(Name = "Tesla K80 Diagnostic Probe Target Compute Capability")]
    public string TeslaK80DiagnosticProbeTargetComputeCapability
    {
        get => teslaK80DiagnosticProbeTargetComputeCapability;
        private set => SetProperty(ref teslaK80DiagnosticProbeTargetComputeCapability, value);
    }

    [Display(Name = "Tesla K80 Diagnostic Probe Target Device Matched")]
    public bool TeslaK80DiagnosticProbeTargetDeviceMatched
    {
        get => teslaK80DiagnosticProbeTargetDeviceMatched;
        private set => SetProperty(ref teslaK80DiagnosticProbeTargetDeviceMatched, value);
    }

    [Display(Name = "Tesla K80 Diagnostic Probe Proof")]
    public string TeslaK80DiagnosticProbeProof
    {
        get => teslaK80DiagnosticProbeProof;
        private set => SetProperty(ref teslaK80DiagnosticProbeProof, value);
    }

    [Display(Name = "Tesla K80 Diagnostic Probe Failure Reason")]
    public string TeslaK80DiagnosticProbeFailureReason
    {
        get => teslaK80DiagnosticProbeFailureReason;
        private set => SetProperty(ref teslaK80DiagnosticProbeFailureReason, value);
    }

    [Display(Name = "Tesla K80 Diagnostic Probe GGUF Inference Claim Allowed")]
    public bool TeslaK80DiagnosticProbeGgufInferenceClaimAllowed
    {
        get => teslaK80DiagnosticProbeGgufInferenceClaimAllowed;
        private set => SetProperty(ref teslaK80DiagnosticProbeGgufInferenceClaimAllowed, value);
    }

    [Display(Name = "Tesla K80 Diagnostic Probe Runtime Device Use Evidence Allowed")]
    public bool TeslaK80DiagnosticProbeRuntimeDeviceUseEvidenceAllowed
    {
        get => teslaK80DiagnosticProbeRuntimeDeviceUseEvidenceAllowed;
        private set => SetProperty(ref teslaK80DiagnosticProbeRuntimeDeviceUseEvidenceAllowed, value);
    }

    [Display(Name = "Tesla K80 Diagnostic Probe Actual GPU Execution Evidence Present")]
    public bool TeslaK80DiagnosticProbeActualGpuExecutionEvidencePresent
    {
        get => teslaK80DiagnosticProbeActualGpuExecutionEvidencePresent;
        private set => SetProperty(ref teslaK80DiagnosticProbeActualGpuExecutionEvidencePresent, value);
    }

    /// <summary>
    /// The Active properties describe the offload plan the runtime host returned in the last
    /// readiness evaluation, not the editor values; they change only when
    /// Apply(LocalModelRuntimeReadiness) runs.
    /// </summary>
    [Display(Name = "Active Runtime Offload Preference")]
    public string ActiveRuntimeOffloadPreference
    {
        get => activeRuntimeOffloadPreference;
        private set => SetProperty(ref activeRuntimeOffloadPreference, value);
    }

    [Display(Name = "Active Runtime Offload Mode")]
    public string ActiveRuntimeOffloadMode
    {
        get => activeRuntimeOffloadMode;
        private set => SetProperty(ref activeRuntimeOffloadMode, value);
    }

    [Display(Name = "Active Runtime Offload GPU Eligible")]
    public bool ActiveRuntimeOffloadGpuEligible
    {
        get => activeRuntimeOffloadGpuEligible;
        private set => SetProperty(ref activeRuntimeOffloadGpuEligible, value);
    }

    [Display(Name = "Active Runtime Offload Blocks Readiness")]
    public bool ActiveRuntimeOffloadBlocksReadiness
    {
        get => activeRuntimeOffloadBlocksReadiness;
        private set => SetProperty(ref activeRuntimeOffloadBlocksReadiness, value);
    }

    /// <summary>
    /// Both byte counts come from the same offload plan and are displayed as received; this class
    /// does no comparison or arithmetic of its own on them.
    /// </summary>
    [Display(Name = "Active Runtime Offload Required GPU Memory Bytes")]
    public long ActiveRuntimeOffloadRequiredGpuMemoryBytes
    {
        get => activeRuntimeOffloadRequiredGpuMemoryBytes;
        private set => SetProperty(ref activeRuntimeOffloadRequiredGpuMemoryBytes, value);
    }

    [Display(Name = "Active Runtime Offload Local GPU Memory Bytes")]
    public long ActiveRuntimeOffloadLocalGpuMemoryBytes
    {
        get => activeRuntimeOffloadLocalGpuMemoryBytes;
        private set => SetProperty(ref activeRuntimeOffloadLocalGpuMemoryBytes, value);
    }

    [Display(Name = "Active Runtime Offload Hardware Profile Source")]
    public string ActiveRuntimeOffloadHardwareProfileSource
    {
        get => activeRuntimeOffloadHardwareProfileSource;
        private set => SetProperty(ref activeRuntimeOffloadHardwareProfileSource, value);
    }

    [Display(Name = "Active Preferred Backend ID")]
    public string ActivePreferredBackendId
    {
        get => activePreferredBackendId;
        private set => SetProperty(ref activePreferredBackendId, value);
    }

    [Display(Name = "Active Preferred Device ID")]
    public string ActivePreferredDeviceId
    {
        get => activePreferredDeviceId;
        private set => SetProperty(ref activePreferredDeviceId, value);
    }

    [Display(Name = "GGUF Engine Root Directory")]
    public string GgufEngineRootDirectory
    {
        get => ggufEngineRootDirectory;
        private set => SetProperty(ref ggufEngineRootDirectory, value);
    }

    [Display(Name = "GGUF Engine Manifest Path")]
    public string GgufEngineManifestPath
    {
        get => ggufEngineManifestPath;
        private set => SetProperty(ref ggufEngineManifestPath, value);
    }

    [Display(Name = "GGUF Manifest Evidence Receipt SHA 256")]
    public string GgufManifestEvidenceReceiptSha256
    {
        get => ggufManifestEvidenceReceiptSha256;
        private set => SetProperty(ref ggufManifestEvidenceReceiptSha256, value);
    }

    [Display(Name = "GGUF Engine Manifest SHA 256")]
    public string GgufEngineManifestSha256
    {
        get => ggufEngineManifestSha256;
        private set => SetProperty(ref ggufEngineManifestSha256, value);
    }

    [Display(Name = "GGUF Engine Executable SHA 256")]
    public string GgufEngineExecutableSha256
    {
        get => ggufEngineExecutableSha256;
        private set => SetProperty(ref ggufEngineExecutableSha256, value);
    }

    [Display(Name = "GGUF File Inventory SHA 256")]
    public string GgufFileInventorySha256
    {
        get => ggufFileInventorySha256;
        private set => SetProperty(ref ggufFileInventorySha256, value);
    }

    [Display(Name = "GGUF File Count")]
    public int GgufFileCount
    {
        get => ggufFileCount;
        private set => SetProperty(ref ggufFileCount, value);
    }

    [Display(Name = "GGUF Engine Executable Relative Path")]
    public string GgufEngineExecutableRelativePath
    {
        get => ggufEngineExecutableRelativePath;
        private set => SetProperty(ref ggufEngineExecutableRelativePath, value);
    }

    [Display(Name = "GGUF Manifest Gate Statement")]
    public string GgufManifestGateStatement
    {
        get => ggufManifestGateStatement;
        private set => SetProperty(ref ggufManifestGateStatement, value);
    }

    [Display(Name = "GGUF Process Launch Enabled By Default")]
    public bool GgufProcessLaunchEnabledByDefault
    {
        get => ggufProcessLaunchEnabledByDefault;
        private set => SetProperty(ref ggufProcessLaunchEnabledByDefault, value);
    }

    [Display(Name = "GGUF Shell Execution Allowed")]
    public bool GgufShellExecutionAllowed
    {
        get => ggufShellExecutionAllowed;
        private set => SetProperty(ref ggufShellExecutionAllowed, value);
    }

    [Display(Name = "GGUF Network Access Allowed")]
    public bool GgufNetworkAccessAllowed
    {
        get => ggufNetworkAccessAllowed;
        private set => SetProperty(ref ggufNetworkAccessAllowed, value);
    }

    [Display(Name = "GGUF Provider APIs Allowed")]
    public bool GgufProviderApisAllowed
    {
        get => ggufProviderApisAllowed;
        private set => SetProperty(ref ggufProviderApisAllowed, value);
    }

    [Display(Name = "GGUF Telemetry Allowed")]
    public bool GgufTelemetryAllowed
    {
        get => ggufTelemetryAllowed;
        private set => SetProperty(ref ggufTelemetryAllowed, value);
    }

    [Display(Name = "GGUF Command Execution Allowed")]
    public bool GgufCommandExecutionAllowed
    {
        get => ggufCommandExecutionAllowed;
        private set => SetProperty(ref ggufCommandExecutionAllowed, value);
    }

    [Display(Name = "ONNX Engine Root Directory")]
    public string OnnxEngineRootDirectory
    {
        get => onnxEngineRootDirectory;
        private set => SetProperty(ref onnxEngineRootDirectory, value);
    }

    [Display(Name = "ONNX Engine Manifest Path")]
    public string OnnxEngineManifestPath
    {
        get => onnxEngineManifestPath;
        private set => SetProperty(ref onnxEngineManifestPath, value);
    }

    [Display(Name = "ONNX Manifest Evidence Receipt SHA 256")]
    public string OnnxManifestEvidenceReceiptSha256
    {
        get => onnxManifestEvidenceReceiptSha256;
        private set => SetProperty(ref onnxManifestEvidenceReceiptSha256, value);
    }

    [Display(Name = "ONNX Engine Manifest SHA 256")]
    public string OnnxEngineManifestSha256
    {
        get => onnxEngineManifestSha256;
        private set => SetProperty(ref onnxEngineManifestSha256, value);
    }

    [Display(Name = "ONNX Engine Executable SHA 256")]
    public string OnnxEngineExecutableSha256
    {
        get => onnxEngineExecutableSha256;
        private set => SetProperty(ref onnxEngineExecutableSha256, value);
    }

    [Display(Name = "ONNX File Inventory SHA 256")]
    public string OnnxFileInventorySha256
    {
        get => onnxFileInventorySha256;
        private set => SetProperty(ref onnxFileInventorySha256, value);
    }

    [Display(Name = "ONNX File Count")]
    public int OnnxFileCount
    {
        get => onnxFileCount;
        private set => SetProperty(ref onnxFileCount, value);
    }

    [Display(Name = "ONNX Engine Executable Relative Path")]
    public string OnnxEngineExecutableRelativePath
    {
        get => onnxEngineExecutableRelativePath;
        private set => SetProperty(ref onnxEngineExecutableRelativePath, value);
    }

    [Display(Name = "ONNX Manifest Gate Statement")]
    public string OnnxManifestGateStatement
    {
        get => onnxManifestGateStatement;
        private set => SetProperty(ref onnxManifestGateStatement, value);
    }

    [Display(Name = "ONNX Process Launch Enabled By Default")]
    public bool OnnxProcessLaunchEnabledByDefault
    {
        get => onnxProcessLaunchEnabledByDefault;
        private set => SetProperty(ref onnxProcessLaunchEnabledByDefault, value);
    }

    [Display(Name = "ONNX Shell Execution Allowed")]
    public bool OnnxShellExecutionAllowed
    {
        get => onnxShellExecutionAllowed;
        private set => SetProperty(ref onnxShellExecutionAllowed, value);
    }

    [Display(Name = "ONNX Network Access Allowed")]
    public bool OnnxNetworkAccessAllowed
    {
        get => onnxNetworkAccessAllowed;
        private set => SetProperty(ref onnxNetworkAccessAllowed, value);
    }

    [Display(Name = "ONNX Provider APIs Allowed")]
    public bool OnnxProviderApisAllowed
    {
        get => onnxProviderApisAllowed;
        private set => SetProperty(ref onnxProviderApisAllowed, value);
    }

    [Display(Name = "ONNX Telemetry Allowed")]
    public bool OnnxTelemetryAllowed
    {
        get => onnxTelemetryAllowed;
        private set => SetProperty(ref onnxTelemetryAllowed, value);
    }

    [Display(Name = "ONNX Command Execution Allowed")]
    public bool OnnxCommandExecutionAllowed
    {
        get => onnxCommandExecutionAllowed;
        private set => SetProperty(ref onnxCommandExecutionAllowed, value);
    }

    /// <summary>
    /// Registry location as reported by the worker host manager, updated on each session refresh
    /// before the registry itself is loaded, so the path shows even if loading then throws.
    /// </summary>
    [Display(Name = "Worker Session Registry Path")]
    public string WorkerSessionRegistryPath
    {
        get => workerSessionRegistryPath;
        private set => SetProperty(ref workerSessionRegistryPath, value);
    }

    [Display(Name = "Worker Session Count")]
    public int WorkerSessionCount
    {
        get => workerSessionCount;
        private set => SetProperty(ref workerSessionCount, value);
    }

    [Display(Name = "Latest Worker Session ID")]
    public string LatestWorkerSessionId
    {
        get => latestWorkerSessionId;
        private set => SetProperty(ref latestWorkerSessionId, value);
    }

    [Display(Name = "Latest Worker Session State")]
    public string LatestWorkerSessionState
    {
        get => latestWorkerSessionState;
        private set => SetProperty(ref latestWorkerSessionState, value);
    }

    [Display(Name = "Latest Worker Terminal Kind")]
    public string LatestWorkerTerminalKind
    {
        get => latestWorkerTerminalKind;
        private set => SetProperty(ref latestWorkerTerminalKind, value);
    }

    [Display(Name = "Latest Worker Session Updated UTC")]
    public string LatestWorkerSessionUpdatedUtc
    {
        get => latestWorkerSessionUpdatedUtc;
        private set => SetProperty(ref latestWorkerSessionUpdatedUtc, value);
    }

    [Display(Name = "Latest Worker Session Contract")]
    public string LatestWorkerSessionContract
    {
        get => latestWorkerSessionContract;
        private set => SetProperty(ref latestWorkerSessionContract, value);
    }

    [Display(Name = "Latest Worker Session Runtime Evidence Receipt SHA 256")]
    public string LatestWorkerSessionRuntimeEvidenceReceiptSha256
    {
        get => latestWorkerSessionRuntimeEvidenceReceiptSha256;
        private set => SetProperty(ref latestWorkerSessionRuntimeEvidenceReceiptSha256, value);
    }

    [Display(Name = "Latest Worker Engine Manifest Evidence Receipt SHA 256")]
    public string LatestWorkerEngineManifestEvidenceReceiptSha256
    {
        get => latestWorkerEngineManifestEvidenceReceiptSha256;
        private set => SetProperty(ref latestWorkerEngineManifestEvidenceReceiptSha256, value);
    }

    [Display(Name = "Latest Worker Engine Manifest SHA 256")]
    public string LatestWorkerEngineManifestSha256
    {
        get => latestWorkerEngineManifestSha256;
        private set => SetProperty(ref latestWorkerEngineManifestSha256, value);
    }

    [Display(Name = "Latest Worker Engine Executable SHA 256")]
    public string LatestWorkerEngineExecutableSha256
    {
        get => latestWorkerEngineExecutableSha256;
        private set => SetProperty(ref latestWorkerEngineExecutableSha256, value);
    }

    [Display(Name = "Latest Worker Session Prompt SHA 256")]
    public string LatestWorkerSessionPromptSha256
    {
        get => latestWorkerSessionPromptSha256;
        private set => SetProperty(ref latestWorkerSessionPromptSha256, value);
    }

    /// <summary>
    /// Flags from the registry projection telling whether prompt and generated text are stored in
    /// the registry; this class only displays them and does not read any session text itself.
    /// </summary>
    [Display(Name = "Worker Registry Prompt Text Persisted")]
    public bool WorkerRegistryPromptTextPersisted
    {
        get => workerRegistryPromptTextPersisted;
        private set => SetProperty(ref workerRegistryPromptTextPersisted, value);
    }

    [Display(Name = "Worker Registry Generated Text Persisted")]
    public bool WorkerRegistryGeneratedTextPersisted
    {
        get => workerRegistryGeneratedTextPersisted;
        private set => SetProperty(ref workerRegistryGeneratedTextPersisted, value);
    }

    /// <summary>
    /// Public setters for GGUF package inputs: the folder and path pickers and the UI write them,
    /// and CreateGgufPackageRequest reads them at the moment Preview or Install runs.
    /// </summary>
    [Display(Name = "GGUF Package Adapter Output Directory")]
    public string GgufPackageAdapterOutputDirectory
    {
        get => ggufPackageAdapterOutputDirectory;
        set => SetProperty(ref ggufPackageAdapterOutputDirectory, value);
    }

    /// <summary>
    /// Also overwritten by ApplyPackageResult with the result's OutputPackagePath, so after a
    /// preview or install the field shows the path the publisher reported, which can differ from
    /// what was typed.
    /// </summary>
    [Display(Name = "GGUF Package Output Path")]
    public string GgufPackageOutputPath
    {
        get => ggufPackageOutputPath;
        set => SetProperty(ref ggufPackageOutputPath, value);
    }

    [Display(Name = "GGUF Package License ID")]
    public string GgufPackageLicenseId
    {
        get => ggufPackageLicenseId;
        set => SetProperty(ref ggufPackageLicenseId, value);
    }

    [Display(Name = "GGUF Package Revision")]
    public string GgufPackageRevision
    {
        get => ggufPackageRevision;
        set => SetProperty(ref ggufPackageRevision, value);
    }

    /// <summary>
    /// Approval flags are copied into each request as UserApprovedBuild and UserApprovedInstall;
    /// this class does not check them itself, it only forwards them.
    /// </summary>
    [Display(Name = "GGUF Package Build Approved")]
    public bool GgufPackageBuildApproved
    {
        get => ggufPackageBuildApproved;
        set => SetProperty(ref ggufPackageBuildApproved, value);
    }

    [Display(Name = "GGUF Package Install Approved")]
    public bool GgufPackageInstallApproved
    {
        get => ggufPackageInstallApproved;
        set => SetProperty(ref ggufPackageInstallApproved, value);
    }

    /// <summary>
    /// Outcome enum rendered through ToString, starting as the text Not evaluated until the first
    /// preview or install result arrives.
    /// </summary>
    [Display(Name = "GGUF Package Outcome")]
    public string GgufPackageOutcome
    {
        get => ggufPackageOutcome;
        private set => SetProperty(ref ggufPackageOutcome, value);
    }

    [Display(Name = "GGUF Package SHA 256")]
    public string GgufPackageSha256
    {
        get => ggufPackageSha256;
        private set => SetProperty(ref ggufPackageSha256, value);
    }

    [Display(Name = "GGUF Package Manifest SHA 256")]
    public string GgufPackageManifestSha256
    {
        get => ggufPackageManifestSha256;
        private set => SetProperty(ref ggufPackageManifestSha256, value);
    }

    [Display(Name = "GGUF Package Executable SHA 256")]
    public string GgufPackageExecutableSha256
    {
        get => ggufPackageExecutableSha256;
        private set => SetProperty(ref ggufPackageExecutableSha256, value);
    }

    [Display(Name = "GGUF Package File Inventory SHA 256")]
    public string GgufPackageFileInventorySha256
    {
        get => ggufPackageFileInventorySha256;
        private set => SetProperty(ref ggufPackageFileInventorySha256, value);
    }

    [Display(Name = "GGUF Package File Count")]
    public int GgufPackageFileCount
    {
        get => ggufPackageFileCount;
        private set => SetProperty(ref ggufPackageFileCount, value);
    }

    [Display(Name = "GGUF Package Manifest Evidence Receipt SHA 256")]
    public string GgufPackageManifestEvidenceReceiptSha256
    {
        get => ggufPackageManifestEvidenceReceiptSha256;
        private set => SetProperty(ref ggufPackageManifestEvidenceReceiptSha256, value);
    }

    [Display(Name = "GGUF Package Engine Root Directory")]
    public string GgufPackageEngineRootDirectory
    {
        get => ggufPackageEngineRootDirectory;
        private set => SetProperty(ref ggufPackageEngineRootDirectory, value);
    }

    [Display(Name = "GGUF Package Engine Manifest Path")]
    public string GgufPackageEngineManifestPath
    {
        get => ggufPackageEngineManifestPath;
        private set => SetProperty(ref ggufPackageEngineManifestPath, value);
    }

    [Display(Name = "GGUF Package Runtime Execution Enabled By Default")]
    public bool GgufPackageRuntimeExecutionEnabledByDefault
    {
        get => ggufPackageRuntimeExecutionEnabledByDefault;
        private set => SetProperty(ref ggufPackageRuntimeExecutionEnabledByDefault, value);
    }

    [Display(Name = "GGUF Package Provider APIs Allowed")]
    public bool GgufPackageProviderApisAllowed
    {
        get => ggufPackageProviderApisAllowed;
        private set => SetProperty(ref ggufPackageProviderApisAllowed, value);
    }

    [Display(Name = "GGUF Package Telemetry Enabled")]
    public bool GgufPackageTelemetryEnabled
    {
        get => ggufPackageTelemetryEnabled;
        private set => SetProperty(ref ggufPackageTelemetryEnabled, value);
    }

    [Display(Name = "GGUF Package Command Execution Allowed")]
    public bool GgufPackageCommandExecutionAllowed
    {
        get => ggufPackageCommandExecutionAllowed;
        private set => SetProperty(ref ggufPackageCommandExecutionAllowed, value);
    }

    /// <summary>
    /// ONNX inputs. The folder and executable relative path go into build requests, while install
    /// requests carry only OnnxPackageOutputPath and the install flag, so install takes the ZIP at
    /// the current output path whether or not a build ran in this session.
    /// </summary>
    [Display(Name = "ONNX Package Folder")]
    public string OnnxPackageFolder
    {
        get => onnxPackageFolder;
        set => SetProperty(ref onnxPackageFolder, value);
    }

    [Display(Name = "ONNX Package Executable Relative Path")]
    public string OnnxPackageExecutableRelativePath
    {
        get => onnxPackageExecutableRelativePath;
        set => SetProperty(ref onnxPackageExecutableRelativePath, value);
    }

    [Display(Name = "ONNX Package Output Path")]
    public string OnnxPackageOutputPath
    {
        get => onnxPackageOutputPath;
        set => SetProperty(ref onnxPackageOutputPath, value);
    }

    [Display(Name = "ONNX Package License ID")]
    public string OnnxPackageLicenseId
    {
        get => onnxPackageLicenseId;
        set => SetProperty(ref onnxPackageLicenseId, value);
    }

    [Display(Name = "ONNX Package Revision")]
    public string OnnxPackageRevision
    {
        get => onnxPackageRevision;
        set => SetProperty(ref onnxPackageRevision, value);
    }

    [Display(Name = "ONNX Package Build Approved")]
    public bool OnnxPackageBuildApproved
    {
        get => onnxPackageBuildApproved;
        set => SetProperty(ref onnxPackageBuildApproved, value);
    }

    [Display(Name = "ONNX Package Install Approved")]
    public bool OnnxPackageInstallApproved
    {
        get => onnxPackageInstallApproved;
        set => SetProperty(ref onnxPackageInstallApproved, value);
    }

    /// <summary>
    /// Shared by build and install results: whichever ran last sets the outcome, along with the
    /// hashes, file count and findings.
    /// </summary>
    [Display(Name = "ONNX Package Outcome")]
    public string OnnxPackageOutcome
    {
        get => onnxPackageOutcome;
        private set => SetProperty(ref onnxPackageOutcome, value);
    }

    [Display(Name = "ONNX Package SHA 256")]
    public string OnnxPackageSha256
    {
        get => onnxPackageSha256;
        private set => SetProperty(ref onnxPackageSha256, value);
    }

    [Display(Name = "ONNX Package Manifest SHA 256")]
    public string OnnxPackageManifestSha256
    {
        get => onnxPackageManifestSha256;
        private set => SetProperty(ref onnxPackageManifestSha256, value);
    }

    [Display(Name = "ONNX Package Executable SHA 256")]
    public string OnnxPackageExecutableSha256
    {
        get => onnxPackageExecutableSha256;
        private set => SetProperty(ref onnxPackageExecutableSha256, value);
    }

    [Display(Name = "ONNX Package File Inventory SHA 256")]
    public string OnnxPackageFileInventorySha256
    {
        get => onnxPackageFileInventorySha256;
        private set => SetProperty(ref onnxPackageFileInventorySha256, value);
    }

    [Display(Name = "ONNX Package File Count")]
    public int OnnxPackageFileCount
    {
        get => onnxPackageFileCount;
        private set => SetProperty(ref onnxPackageFileCount, value);
    }

    [Display(Name = "ONNX Package Manifest Evidence Receipt SHA 256")]
    public string OnnxPackageManifestEvidenceReceiptSha256
    {
        get => onnxPackageManifestEvidenceReceiptSha256;
        private set => SetProperty(ref onnxPackageManifestEvidenceReceiptSha256, value);
    }

    /// <summary>
    /// Set only from install results; a build result leaves the engine root and manifest path as
    /// the last install left them.
    /// </summary>
    [Display(Name = "ONNX Package Engine Root Directory")]
    public string OnnxPackageEngineRootDirectory
    {
        get => onnxPackageEngineRootDirectory;
        private set => SetProperty(ref onnxPackageEngineRootDirectory, value);
    }

    [Display(Name = "ONNX Package Engine Manifest Path")]
    public string OnnxPackageEngineManifestPath
    {
        get => onnxPackageEngineManifestPath;
        private set => SetProperty(ref onnxPackageEngineManifestPath, value);
    }

    [Display(Name = "ONNX Package Runtime Execution Enabled By Default")]
    public bool OnnxPackageRuntimeExecutionEnabledByDefault
    {
        get => onnxPackageRuntimeExecutionEnabledByDefault;
        private set => SetProperty(ref onnxPackageRuntimeExecutionEnabledByDefault, value);
    }

    [Display(Name = "ONNX Package Provider APIs Allowed")]
    public bool OnnxPackageProviderApisAllowed
    {
        get => onnxPackageProviderApisAllowed;
        private set => SetProperty(ref onnxPackageProviderApisAllowed, value);
    }

    [Display(Name = "ONNX Package Telemetry Enabled")]
    public bool OnnxPackageTelemetryEnabled
    {
        get => onnxPackageTelemetryEnabled;
        private set => SetProperty(ref onnxPackageTelemetryEnabled, value);
    }

    [Display(Name = "ONNX Package Command Execution Allowed")]
    public bool OnnxPackageCommandExecutionAllowed
    {
        get => onnxPackageCommandExecutionAllowed;
        private set => SetProperty(ref onnxPackageCommandExecutionAllowed, value);
    }

    [Display(Name = "Conversion Plan Path")]
    public string ConversionPlanPath
    {
        get => conversionPlanPath;
        private set => SetProperty(ref conversionPlanPath, value);
    }

    /// <summary>
    /// Empty when the plan's GeneratedUtc is the default value; otherwise the round-trip "O" text
    /// in invariant culture.
    /// </summary>
    [Display(Name = "Conversion Plan Generated UTC")]
    public string ConversionPlanGeneratedUtc
    {
        get => conversionPlanGeneratedUtc;
        private set => SetProperty(ref conversionPlanGeneratedUtc, value);
    }

    [Display(Name = "Conversion Plan Receipt SHA 256")]
    public string ConversionPlanReceiptSha256
    {
        get => conversionPlanReceiptSha256;
        private set => SetProperty(ref conversionPlanReceiptSha256, value);
    }

    [Display(Name = "Conversion Plan Boundary Statement")]
    public string ConversionPlanBoundaryStatement
    {
        get => conversionPlanBoundaryStatement;
        private set => SetProperty(ref conversionPlanBoundaryStatement, value);
    }

    [Display(Name = "Conversion Allowed Target Formats")]
    public string ConversionAllowedTargetFormats
    {
        get => conversionAllowedTargetFormats;
        private set => SetProperty(ref conversionAllowedTargetFormats, value);
    }

    [Display(Name = "Conversion Required Output Sidecars")]
    public string ConversionRequiredOutputSidecars
    {
        get => conversionRequiredOutputSidecars;
        private set => SetProperty(ref conversionRequiredOutputSidecars, value);
    }

    [Display(Name = "Conversion Sandboxed Framework Conversion Statement")]
    public string ConversionSandboxedFrameworkConversionStatement
    {
        get => conversionSandboxedFrameworkConversionStatement;
        private set => SetProperty(ref conversionSandboxedFrameworkConversionStatement, value);
    }

    [Display(Name = "Conversion Registry Entry Count")]
    public int ConversionRegistryEntryCount
    {
        get => conversionRegistryEntryCount;
        private set => SetProperty(ref conversionRegistryEntryCount, value);
    }

    [Display(Name = "Conversion Safetensors Import Count")]
    public int ConversionSafetensorsImportCount
    {
        get => conversionSafetensorsImportCount;
        private set => SetProperty(ref conversionSafetensorsImportCount, value);
    }

    [Display(Name = "Conversion Intake Ledger Record Count")]
    public int ConversionIntakeLedgerRecordCount
    {
        get => conversionIntakeLedgerRecordCount;
        private set => SetProperty(ref conversionIntakeLedgerRecordCount, value);
    }

    [Display(Name = "Conversion Ready Count")]
    public int ConversionReadyCount
    {
        get => conversionReadyCount;
        private set => SetProperty(ref conversionReadyCount, value);
    }

    [Display(Name = "Conversion Blocked Count")]
    public int ConversionBlockedCount
    {
        get => conversionBlockedCount;
        private set => SetProperty(ref conversionBlockedCount, value);
    }

    [Display(Name = "Conversion Blocked Framework Source Count")]
    public int ConversionBlockedFrameworkSourceCount
    {
        get => conversionBlockedFrameworkSourceCount;
        private set => SetProperty(ref conversionBlockedFrameworkSourceCount, value);
    }

    [Display(Name = "Conversion Execution Allowed")]
    public bool ConversionExecutionAllowed
    {
        get => conversionExecutionAllowed;
        private set => SetProperty(ref conversionExecutionAllowed, value);
    }

    [Display(Name = "Conversion Runtime Execution Allowed")]
    public bool ConversionRuntimeExecutionAllowed
    {
        get => conversionRuntimeExecutionAllowed;
        private set => SetProperty(ref conversionRuntimeExecutionAllowed, value);
    }

    [Display(Name = "Conversion Activation Allowed")]
    public bool ConversionActivationAllowed
    {
        get => conversionActivationAllowed;
        private set => SetProperty(ref conversionActivationAllowed, value);
    }

    [Display(Name = "Conversion Provider APIs Allowed")]
    public bool ConversionProviderApisAllowed
    {
        get => conversionProviderApisAllowed;
        private set => SetProperty(ref conversionProviderApisAllowed, value);
    }

    [Display(Name = "Conversion Framework Repository Execution Allowed")]
    public bool ConversionFrameworkRepositoryExecutionAllowed
    {
        get => conversionFrameworkRepositoryExecutionAllowed;
        private set => SetProperty(ref conversionFrameworkRepositoryExecutionAllowed, value);
    }

    /// <summary>
    /// Full refresh: loads the saved selection on first use, reloads the backend inventory,
    /// evaluates readiness with neither runtime start nor local API approved and the API binding
    /// Disabled, then refreshes worker sessions with both manifest gates and finally the stored
    /// conversion plan. It grants no approval; it only reports the current state.
    /// </summary>
    public async Task EvaluateAsync()
    {
        // Must precede the readiness call; otherwise the first evaluation would use default editor
        // values instead of the saved backend, device and offload preference.
        await EnsureRuntimeSelectionLoadedAsync().ConfigureAwait(true);
        // Refreshing the inventory also rebuilds the native generation plan, so this step updates
        // two panels. It does not feed the readiness call below, which receives only the
        // preference and selection.
        await RefreshRuntimeBackendInventoryAsync().ConfigureAwait(true);
        // false, false, Disabled is the evaluation-only combination. VerifyRuntimeGateAsync sets
        // the first flag, and the two Enable methods set both flags and name a binding.
        LocalModelRuntimeReadiness readiness = await EvaluateReadinessWithCurrentSelectionAsync(
            false,
            false,
            LocalModelLocalApiBinding.Disabled).ConfigureAwait(true);
        Apply(readiness);
        // RefreshWorkerSessionsAsync rereads both manifest gates before the registry, so the gate
        // panels reflect the engines as of this evaluation.
        await RefreshWorkerSessionsAsync().ConfigureAwait(true);
        // Loads the stored plan rather than building one; only BuildConversionPlanAsync asks the
        // service to build a new plan.
        await RefreshConversionPlanAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Loads the inventory for the current clock time and applies it; Apply also rebuilds the
    /// native generation plan from the same inventory.
    /// </summary>
    public async Task RefreshRuntimeBackendInventoryAsync()
    {
        // ConfigureAwait(true) keeps the continuation on the captured synchronization context; the
        // Apply calls that follow update bound properties and observable collections, and this
        // class does no marshalling of its own. The same holds for every await in this class.
        LocalModelRuntimeBackendInventory inventory = await runtimeBackendInventoryService.LoadInventoryAsync(clock.UtcNow()).ConfigureAwait(true);
        Apply(inventory);
    }

    /// <summary>
    /// Builds GPU generation readiness evidence from a freshly loaded inventory and the editor's
    /// backend and device, not from the last readiness result, so unsaved editor changes show up
    /// here too.
    /// </summary>
    public async Task RefreshGpuGenerationReadinessAsync()
    {
        // Ensures the saved selection is in the editor before it is read below; after the first
        // load this does nothing.
        await EnsureRuntimeSelectionLoadedAsync().ConfigureAwait(true);
        LocalModelRuntimeBackendInventory inventory = await runtimeBackendInventoryService.LoadInventoryAsync(clock.UtcNow()).ConfigureAwait(true);
        Apply(inventory);
        // The evidence comes from a static factory over the inventory just applied and the current
        // selection; no service is called for this step, and the result fills only the GPU
        // readiness panel.
        LocalModelRuntimeGpuGenerationReadinessEvidence evidence = LocalModelRuntimeGpuGenerationReadinessEvidence.Create(
            inventory,
            LocalModelRuntimeBackendDeviceSelection.Create(RuntimePreferredBackendId, RuntimePreferredDeviceId),
            false,
            "Runtime GPU generation readiness");
        Apply(evidence);
    }

    /// <summary>
    /// Runs the GPU diagnostic probe in two stages. Approval evidence is created from
    /// TeslaK80DiagnosticProbeApproved and its findings shown; if approval is refused the earlier
    /// probe values are cleared and the method returns before the diagnostic service is called,
    /// otherwise the service produces evidence that Apply appends to the same findings list.
    /// </summary>
    public async Task RunTeslaK80DiagnosticProbeAsync()
    {
        LocalCudaProbeDiagnosticApprovalEvidence approval = LocalCudaProbeDiagnosticApprovalEvidence.ForTeslaK80(
            TeslaK80DiagnosticProbeApproved);
        // Cleared once here, before both the approval findings and any later probe findings are
        // added, because Apply(LocalCudaProbeDiagnosticEvidence) appends without clearing.
        TeslaK80DiagnosticProbeFindings.Clear();
        foreach (string finding in approval.Findings)
        {
            TeslaK80DiagnosticProbeFindings.Add(finding);
        }

        if (!approval.IsAccepted)
        {
            // Resets every probe output so values from an earlier successful run are not shown
            // next to a refused approval; only the status and findings carry the outcome of this
            // run.
            ClearTeslaK80DiagnosticProbeEvidence();
            TeslaK80DiagnosticProbeStatus = "CUDA Tesla K80 diagnostic probe blocked before driver access.";
            return;
        }

        LocalCudaProbeDiagnosticEvidence evidence = await cudaProbeDiagnosticService
            .CreateTeslaK80EvidenceAsync()
            .ConfigureAwait(true);
        // Reached only when approval was accepted; the probe evidence and status replace the
        // previous values, and the probe findings follow the approval findings.
        Apply(evidence);
    }

    /// <summary>
    /// Reads the stored offload preference, backend and device into the editor and marks the
    /// selection as loaded. Unsaved edits are replaced, since the stored values are assigned
    /// directly; the backend and device still pass through the trimming setters.
    /// </summary>
    public async Task LoadRuntimeSelectionAsync()
    {
        AppSettings settings = await settingsStore.LoadAsync().ConfigureAwait(true);
        RuntimeOffloadPreference = settings.RuntimeOffloadPreference;
        RuntimePreferredBackendId = settings.RuntimePreferredBackendId;
        RuntimePreferredDeviceId = settings.RuntimePreferredDeviceId;
        // Once set, EnsureRuntimeSelectionLoadedAsync stops reloading, so later evaluations use
        // whatever the editor holds.
        runtimeSelectionLoaded = true;
        StatusMessage = "Runtime backend and device selection loaded from local settings.";
    }

    /// <summary>
    /// Persists the editor selection: loads current settings, replaces just the three runtime
    /// fields with a with-expression, lets AppSettingsRuntimeSelectionEvidence normalize them,
    /// saves the normalized settings, writes an audit event when normalization changed something,
    /// and copies the normalized values back so the editor matches what was stored.
    /// </summary>
    public async Task SaveRuntimeSelectionAsync()
    {
        // Settings are loaded fresh rather than cached, so fields outside the runtime selection
        // keep their stored values in the copy that is saved.
        AppSettings settings = await settingsStore.LoadAsync().ConfigureAwait(true);
        AppSettingsRuntimeSelectionEvidence runtimeSelectionEvidence =
            AppSettingsRuntimeSelectionEvidence.Create(settings with
            {
                RuntimeOffloadPreference = RuntimeOffloadPreference,
                RuntimePreferredBackendId = RuntimePreferredBackendId,
                RuntimePreferredDeviceId = RuntimePreferredDeviceId
            });
        // Saves the evidence's Settings, not the with-copy built above, so the normalized values
        // are what reach storage.
        await settingsStore.SaveAsync(runtimeSelectionEvidence.Settings).ConfigureAwait(true);
        // The audit append runs after the save: if the save throws, no audit event is written, and
        // if the audit append throws, the settings are already stored but the editor and status
        // below are not updated.
        await AppendRuntimeSelectionNormalizationAuditAsync(runtimeSelectionEvidence).ConfigureAwait(true);
        // Writing the normalized values back means whatever value normalization produced is what
        // the editor shows after saving, and what the next evaluation uses.
        RuntimeOffloadPreference = runtimeSelectionEvidence.Settings.RuntimeOffloadPreference;
        RuntimePreferredBackendId = runtimeSelectionEvidence.Settings.RuntimePreferredBackendId;
        RuntimePreferredDeviceId = runtimeSelectionEvidence.Settings.RuntimePreferredDeviceId;
        // Marks the selection loaded so a later evaluation does not reload settings over the
        // values just written back.
        runtimeSelectionLoaded = true;
        // IsAccepted picks the message: the first text when the evidence accepted the selection as
        // given, the second when it reports normalization before saving. Both say readiness still
        // needs further evidence.
        StatusMessage = runtimeSelectionEvidence.IsAccepted
            ? "Runtime backend and device selection saved to local settings. Readiness still requires verified model, sidecar, hardware, and worker evidence."
            : "Runtime backend and device selection was normalized before saving. Readiness still requires verified model, sidecar, hardware, and worker evidence.";
    }

    /// <summary>
    /// Loads a fresh inventory, applies it, then asks it for a CPU selector candidate; Apply copies
    /// an available candidate into the editor without saving it.
    /// </summary>
    public async Task ApplyCpuRuntimeSelectionCandidateAsync()
    {
        LocalModelRuntimeBackendInventory inventory = await runtimeBackendInventoryService.LoadInventoryAsync(clock.UtcNow()).ConfigureAwait(true);
        Apply(inventory);
        Apply(inventory.CreateCpuSelectorCandidate());
    }

    /// <summary>
    /// GPU counterpart of ApplyCpuRuntimeSelectionCandidateAsync; only the candidate factory on the
    /// inventory differs.
    /// </summary>
    public async Task ApplyGpuRuntimeSelectionCandidateAsync()
    {
        LocalModelRuntimeBackendInventory inventory = await runtimeBackendInventoryService.LoadInventoryAsync(clock.UtcNow()).ConfigureAwait(true);
        Apply(inventory);
        Apply(inventory.CreateGpuSelectorCandidate());
    }

    /// <summary>
    /// Returns a completed task when normalization changed nothing, so an audit event is written
    /// only for saves whose selection was altered. SaveRuntimeSelectionAsync awaits the returned
    /// task.
    /// </summary>
    private Task AppendRuntimeSelectionNormalizationAuditAsync(
        AppSettingsRuntimeSelectionEvidence runtimeSelectionEvidence)
    {
        if (!runtimeSelectionEvidence.NormalizationApplied)
        {
            return Task.CompletedTask;
        }

        // The event is built by the evidence object from the fixed source label, the current clock
        // time and the area label, so every normalization audit from this page carries the same
        // two labels.
        return auditLog.AppendAsync(runtimeSelectionEvidence.CreateNormalizationAuditEvent(
            "GaldeVo Connect Runtime",
            clock.UtcNow(),
            "Runtime"));
    }

    /// <summary>
    /// Evaluates readiness with runtime start approved but no local API and the binding Disabled,
    /// then refreshes worker sessions and manifest gates. Unlike EvaluateAsync it does not reload
    /// the inventory or the conversion plan.
    /// </summary>
    public async Task VerifyRuntimeGateAsync()
    {
        await EnsureRuntimeSelectionLoadedAsync().ConfigureAwait(true);
        LocalModelRuntimeReadiness readiness = await EvaluateReadinessWithCurrentSelectionAsync(
            true,
            false,
            LocalModelLocalApiBinding.Disabled).ConfigureAwait(true);
        Apply(readiness);
        await RefreshWorkerSessionsAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Same as VerifyRuntimeGateAsync but with local API approval and the named-pipe binding;
    /// LocalApiEnabled and LocalApiBinding then show whatever the host service returned.
    /// </summary>
    public async Task EnableNamedPipeApiGateAsync()
    {
        await EnsureRuntimeSelectionLoadedAsync().ConfigureAwait(true);
        LocalModelRuntimeReadiness readiness = await EvaluateReadinessWithCurrentSelectionAsync(
            true,
            true,
            LocalModelLocalApiBinding.NamedPipe).ConfigureAwait(true);
        Apply(readiness);
        await RefreshWorkerSessionsAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Loopback counterpart of EnableNamedPipeApiGateAsync; only the requested binding differs.
    /// </summary>
    public async Task EnableLoopbackApiGateAsync()
    {
        await EnsureRuntimeSelectionLoadedAsync().ConfigureAwait(true);
        LocalModelRuntimeReadiness readiness = await EvaluateReadinessWithCurrentSelectionAsync(
            true,
            true,
            LocalModelLocalApiBinding.Loopback127001).ConfigureAwait(true);
        Apply(readiness);
        await RefreshWorkerSessionsAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Opens a folder picker starting at the current adapter directory; a null or blank result
    /// leaves the directory unchanged.
    /// </summary>
    public async Task SelectGgufPackageAdapterOutputDirectoryAsync()
    {
        string? folder = await pathSelectionService.PickFolderAsync(
            "Use Adapter Folder",
            GgufPackageAdapterOutputDirectory).ConfigureAwait(true);
        if (!string.IsNullOrWhiteSpace(folder))
        {
            GgufPackageAdapterOutputDirectory = folder;
        }
    }

    /// <summary>
    /// Seeds a default path first when the field is blank, so the picker receives a concrete
    /// starting path; the picked path replaces it only when it is neither null nor blank.
    /// </summary>
    public async Task SelectGgufPackageOutputPathAsync()
    {
        if (string.IsNullOrWhiteSpace(GgufPackageOutputPath))
        {
            GgufPackageOutputPath = ggufPackagePublisher.CreateDefaultOutputPackagePath(clock.UtcNow());
        }

        string? path = await pathSelectionService.PickZipPackagePathAsync(
            "Use ZIP Path",
            GgufPackageOutputPath).ConfigureAwait(true);
        if (!string.IsNullOrWhiteSpace(path))
        {
            GgufPackageOutputPath = path;
        }
    }

    /// <summary>
    /// Previews the GGUF adapter package with a request built from the current inputs. The
    /// timestamp is taken once and used for both the fallback output path and the preview call, so
    /// a regenerated default name and the preview share one time. Unlike install, preview does not
    /// reread the manifest gate.
    /// </summary>
    public async Task PreviewGgufAdapterPackageAsync()
    {
        DateTimeOffset generatedUtc = clock.UtcNow();
        if (string.IsNullOrWhiteSpace(GgufPackageOutputPath))
        {
            GgufPackageOutputPath = ggufPackagePublisher.CreateDefaultOutputPackagePath(generatedUtc);
        }

        LocalGgufWorkerAdapterPackagePublishResult result = await ggufPackagePublisher
            .PreviewGgufAdapterPackageAsync(CreateGgufPackageRequest(), generatedUtc)
            .ConfigureAwait(true);
        // ApplyPackageResult also overwrites GgufPackageOutputPath with the path the result
        // reports.
        ApplyPackageResult(result);
    }

    /// <summary>
    /// Installs the GGUF adapter package, applies the result, then rereads the GGUF manifest gate
    /// so the gate panel shows the engine status after the install instead of the status from the
    /// last worker-session refresh.
    /// </summary>
    public async Task InstallGgufAdapterPackageAsync()
    {
        DateTimeOffset generatedUtc = clock.UtcNow();
        if (string.IsNullOrWhiteSpace(GgufPackageOutputPath))
        {
            GgufPackageOutputPath = ggufPackagePublisher.CreateDefaultOutputPackagePath(generatedUtc);
        }

        LocalGgufWorkerAdapterPackagePublishResult result = await ggufPackagePublisher
            .InstallGgufAdapterPackageAsync(CreateGgufPackageRequest(), generatedUtc)
            .ConfigureAwait(true);
        ApplyPackageResult(result);
        RefreshGgufManifestGate();
    }

    /// <summary>
    /// Folder picker for the ONNX worker source; the same null-or-blank rule as the GGUF adapter
    /// directory picker keeps the previous folder.
    /// </summary>
    public async Task SelectOnnxPackageFolderAsync()
    {
        string? folder = await pathSelectionService.PickFolderAsync(
            "Use ONNX Worker Folder",
            OnnxPackageFolder).ConfigureAwait(true);
        if (!string.IsNullOrWhiteSpace(folder))
        {
            OnnxPackageFolder = folder;
        }
    }

    /// <summary>
    /// Seeds a default ONNX ZIP path when blank, then lets the picker replace it; the same path is
    /// later used as build output and as install source.
    /// </summary>
    public async Task SelectOnnxPackageOutputPathAsync()
    {
        if (string.IsNullOrWhiteSpace(OnnxPackageOutputPath))
        {
            OnnxPackageOutputPath = CreateDefaultOnnxPackageOutputPath(clock.UtcNow());
        }

        string? path = await pathSelectionService.PickZipPackagePathAsync(
            "Use ONNX ZIP Path",
            OnnxPackageOutputPath).ConfigureAwait(true);
        if (!string.IsNullOrWhiteSpace(path))
        {
            OnnxPackageOutputPath = path;
        }
    }

    /// <summary>
    /// Builds the ONNX worker package from the chosen folder into the output path, with one
    /// timestamp shared by the fallback path and the build call. The build result does not change
    /// OnnxPackageOutputPath, so a following install reads the same path.
    /// </summary>
    public async Task BuildOnnxPackageAsync()
    {
        DateTimeOffset generatedUtc = clock.UtcNow();
        if (string.IsNullOrWhiteSpace(OnnxPackageOutputPath))
        {
            OnnxPackageOutputPath = CreateDefaultOnnxPackageOutputPath(generatedUtc);
        }

        LocalWorkerEnginePackageBuildResult result = await workerPackageBuilder
            .BuildOnnxPackageAsync(CreateOnnxPackageBuildRequest(), generatedUtc)
            .ConfigureAwait(true);
        ApplyOnnxPackageBuildResult(result);
    }

    /// <summary>
    /// Installs the ZIP found at OnnxPackageOutputPath, applies the result, then rereads the ONNX
    /// manifest gate. A blank path is first replaced with a fresh default name, which names a new
    /// timestamped file rather than one an earlier build wrote.
    /// </summary>
    public async Task InstallOnnxPackageAsync()
    {
        DateTimeOffset generatedUtc = clock.UtcNow();
        if (string.IsNullOrWhiteSpace(OnnxPackageOutputPath))
        {
            OnnxPackageOutputPath = CreateDefaultOnnxPackageOutputPath(generatedUtc);
        }

        LocalWorkerEnginePackageInstallResult result = await workerPackageInstaller
            .InstallOnnxPackageAsync(CreateOnnxPackageInstallRequest(), generatedUtc)
            .ConfigureAwait(true);
        ApplyOnnxPackageInstallResult(result);
        RefreshOnnxManifestGate();
    }

    /// <summary>
    /// Asks the service to build a new plan at the current clock time and shows it; EvaluateAsync
    /// only loads the stored plan.
    /// </summary>
    public async Task BuildConversionPlanAsync()
    {
        LocalModelConversionPlanDocument plan = await conversionPlanService.BuildPlanAsync(clock.UtcNow()).ConfigureAwait(true);
        ApplyConversionPlan(plan);
    }

    /// <summary>
    /// Rereads both manifest gates synchronously, records the registry path, loads the registry and
    /// shows its projection. Because the gates are refreshed here, every command that refreshes
    /// sessions, including the readiness commands, also updates the gate panels.
    /// </summary>
    public async Task RefreshWorkerSessionsAsync()
    {
        RefreshGgufManifestGate();
        RefreshOnnxManifestGate();
        WorkerSessionRegistryPath = workerHostManager.GetSessionRegistryPath();
        LocalModelWorkerSessionRegistryDocument registry = await workerHostManager.LoadSessionRegistryAsync().ConfigureAwait(true);
        // The projection is built with an empty second argument; the view reads only its session
        // count, persisted-text flags, latest session and findings.
        LocalModelWorkerSessionRegistryProjection projection = LocalModelWorkerSessionRegistryProjection.Create(registry, string.Empty);
        ApplyWorkerSessionProjection(projection);
    }

    /// <summary>
    /// Copies the counts and persisted-text flags, then every field of the latest session, then
    /// replaces the session findings with the projection's findings.
    /// </summary>
    private void ApplyWorkerSessionProjection(LocalModelWorkerSessionRegistryProjection projection)
    {
        WorkerSessionCount = projection.SessionCount;
        WorkerRegistryPromptTextPersisted = projection.RegistryPromptTextPersisted;
        WorkerRegistryGeneratedTextPersisted = projection.RegistryGeneratedTextPersisted;

        // Every latest-session property is overwritten on each refresh, so values from an earlier
        // registry do not survive once a projection arrives.
        LocalModelWorkerSessionProjection latestSession = projection.LatestSession;
        LatestWorkerSessionId = latestSession.SessionId;
        LatestWorkerSessionState = latestSession.State;
        LatestWorkerTerminalKind = latestSession.TerminalKind;
        LatestWorkerSessionUpdatedUtc = latestSession.LastUpdatedUtcText;
        LatestWorkerSessionContract = latestSession.WorkerContract;
        LatestWorkerSessionRuntimeEvidenceReceiptSha256 = latestSession.RuntimeEvidenceReceiptSha256;
        LatestWorkerEngineManifestEvidenceReceiptSha256 = latestSession.WorkerEngineManifestEvidenceReceiptSha256;
        LatestWorkerEngineManifestSha256 = latestSession.WorkerEngineManifestSha256;
        LatestWorkerEngineExecutableSha256 = latestSession.WorkerEngineExecutableSha256;
        LatestWorkerSessionPromptSha256 = latestSession.PromptSha256;

        WorkerSessionFindings.Clear();
        foreach (string finding in projection.Findings)
        {
            WorkerSessionFindings.Add(finding);
        }
    }

    /// <summary>
    /// Fills the ONNX gate properties from the availability status for OnnxWorkerContract and
    /// replaces the ONNX gate findings. It is synchronous and takes no input from the editor; the
    /// contract constant alone selects the status.
    /// </summary>
    private void RefreshOnnxManifestGate()
    {
        LocalModelWorkerEngineStatus status = workerEngineAvailability.GetStatus(OnnxWorkerContract);
        OnnxEngineRootDirectory = status.EngineRootDirectory;
        OnnxEngineManifestPath = status.EngineManifestPath;
        OnnxManifestEvidenceReceiptSha256 = status.ManifestEvidenceReceiptSha256;
        OnnxEngineManifestSha256 = status.EngineManifestSha256;
        OnnxEngineExecutableSha256 = status.EngineExecutableSha256;
        OnnxFileInventorySha256 = status.FileInventorySha256;
        OnnxFileCount = status.FileCount;
        OnnxEngineExecutableRelativePath = status.EngineExecutableRelativePath;
        OnnxManifestGateStatement = status.ManifestGateStatement;
        OnnxProcessLaunchEnabledByDefault = status.ProcessLaunchEnabledByDefault;
        OnnxShellExecutionAllowed = status.ShellExecutionAllowed;
        OnnxNetworkAccessAllowed = status.NetworkAccessAllowed;
        OnnxProviderApisAllowed = status.ProviderApisAllowed;
        OnnxTelemetryAllowed = status.TelemetryAllowed;
        OnnxCommandExecutionAllowed = status.CommandExecutionAllowed;

        OnnxManifestGateFindings.Clear();
        foreach (string finding in status.Findings)
        {
            OnnxManifestGateFindings.Add(finding);
        }
    }

    /// <summary>
    /// Updates the plan path, loads the stored plan and shows it; called only from EvaluateAsync.
    /// </summary>
    private async Task RefreshConversionPlanAsync()
    {
        ConversionPlanPath = conversionPlanService.GetPlanPath();
        LocalModelConversionPlanDocument plan = await conversionPlanService.LoadPlanAsync().ConfigureAwait(true);
        ApplyConversionPlan(plan);
    }

    /// <summary>
    /// Shows a plan: boundary first, then path, timestamp, receipt hash, counts and plan-level
    /// flags, then one flattened findings list. Loading and building both go through here, so both
    /// show the same fields.
    /// </summary>
    private void ApplyConversionPlan(LocalModelConversionPlanDocument plan)
    {
        ApplyConversionBoundary(plan.Boundary);
        ConversionPlanPath = conversionPlanService.GetPlanPath();
        // A default GeneratedUtc gives an empty string; otherwise the round-trip "O" format in
        // invariant culture, so the text is the same under any UI culture.
        ConversionPlanGeneratedUtc = plan.GeneratedUtc == default
            ? string.Empty
            : plan.GeneratedUtc.ToString("O", CultureInfo.InvariantCulture);
        ConversionPlanReceiptSha256 = plan.PlanReceiptSha256;
        ConversionRegistryEntryCount = plan.RegistryEntryCount;
        ConversionSafetensorsImportCount = plan.SafetensorsImportCount;
        ConversionIntakeLedgerRecordCount = plan.IntakeLedgerRecordCount;
        ConversionReadyCount = plan.ReadyCount;
        ConversionBlockedCount = plan.BlockedCount;
        ConversionBlockedFrameworkSourceCount = plan.BlockedFrameworkSourceCount;
        ConversionExecutionAllowed = plan.ConversionExecutionAllowed;
        ConversionRuntimeExecutionAllowed = plan.RuntimeExecutionAllowed;

        ConversionPlanFindings.Clear();
        // Findings are flattened in a fixed order: plan-level findings, then each candidate's
        // findings in candidate order, then each blocked framework source's findings. For example,
        // 1 plan finding, candidates with 2 and 0 findings, and one blocked source with 1 finding
        // give 4 entries in that order.
        foreach (string finding in plan.Findings.Concat(
                     plan.Candidates.SelectMany(candidate => candidate.Findings)).Concat(
                     plan.BlockedFrameworkSources.SelectMany(source => source.Findings)))
        {
            ConversionPlanFindings.Add(finding);
        }
    }

    /// <summary>
    /// Joins the allowed formats and required sidecars with a comma and a space, so formats A and B
    /// appear as "A, B" and an empty list as an empty string. Also copies the three boundary flags.
    /// Called from the constructor and from ApplyConversionPlan.
    /// </summary>
    private void ApplyConversionBoundary(LocalModelConversionBoundary boundary)
    {
        ConversionPlanBoundaryStatement = boundary.BoundaryStatement;
        ConversionAllowedTargetFormats = string.Join(", ", boundary.AllowedTargetFormats);
        ConversionRequiredOutputSidecars = string.Join(", ", boundary.RequiredOutputSidecars);
        ConversionSandboxedFrameworkConversionStatement = boundary.SandboxedFrameworkConversionStatement;
        ConversionActivationAllowed = boundary.ActivationAllowed;
        ConversionProviderApisAllowed = boundary.ProviderApisAllowed;
        ConversionFrameworkRepositoryExecutionAllowed = boundary.FrameworkRepositoryExecutionAllowed;
    }

    /// <summary>
    /// GGUF counterpart of RefreshOnnxManifestGate, keyed by GgufWorkerContract; called after
    /// worker-session refreshes and after a GGUF install.
    /// </summary>
    private void RefreshGgufManifestGate()
    {
        LocalModelWorkerEngineStatus status = workerEngineAvailability.GetStatus(GgufWorkerContract);
        GgufEngineRootDirectory = status.EngineRootDirectory;
        GgufEngineManifestPath = status.EngineManifestPath;
        GgufManifestEvidenceReceiptSha256 = status.ManifestEvidenceReceiptSha256;
        GgufEngineManifestSha256 = status.EngineManifestSha256;
        GgufEngineExecutableSha256 = status.EngineExecutableSha256;
        GgufFileInventorySha256 = status.FileInventorySha256;
        GgufFileCount = status.FileCount;
        GgufEngineExecutableRelativePath = status.EngineExecutableRelativePath;
        GgufManifestGateStatement = status.ManifestGateStatement;
        GgufProcessLaunchEnabledByDefault = status.ProcessLaunchEnabledByDefault;
        GgufShellExecutionAllowed = status.ShellExecutionAllowed;
        GgufNetworkAccessAllowed = status.NetworkAccessAllowed;
        GgufProviderApisAllowed = status.ProviderApisAllowed;
        GgufTelemetryAllowed = status.TelemetryAllowed;
        GgufCommandExecutionAllowed = status.CommandExecutionAllowed;

        GgufManifestGateFindings.Clear();
        foreach (string finding in status.Findings)
        {
            GgufManifestGateFindings.Add(finding);
        }
    }

    /// <summary>
    /// Loads the stored selection only the first time; once a load or save has set the flag,
    /// evaluations use the editor values as they stand.
    /// </summary>
    private async Task EnsureRuntimeSelectionLoadedAsync()
    {
        if (!runtimeSelectionLoaded)
        {
            await LoadRuntimeSelectionAsync().ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Single place where runtime readiness is requested: passes the caller's approval flags and
    /// binding together with the clock time, the editor's offload preference and a selection built
    /// from the trimmed backend and device IDs.
    /// </summary>
    private Task<LocalModelRuntimeReadiness> EvaluateReadinessWithCurrentSelectionAsync(
        bool userApprovedRuntimeStart,
        bool userApprovedLocalApi,
        LocalModelLocalApiBinding requestedLocalApiBinding)
    {
        // The service task is returned without awaiting, so each caller's ConfigureAwait(true)
        // applies directly to it.
        return runtimeHostService.EvaluateReadinessAsync(
            clock.UtcNow(),
            userApprovedRuntimeStart,
            userApprovedLocalApi,
            requestedLocalApiBinding,
            RuntimeOffloadPreference,
            LocalModelRuntimeBackendDeviceSelection.Create(RuntimePreferredBackendId, RuntimePreferredDeviceId));
    }

    /// <summary>
    /// Copies every readiness field onto the view, flattening the offload plan into the Active
    /// properties, replaces the findings, then maps the gate state to the shared status line.
    /// </summary>
    private void Apply(LocalModelRuntimeReadiness readiness)
    {
        GateState = readiness.GateState;
        RuntimeKind = readiness.RuntimeKind;
        ActiveEntryId = readiness.ActiveEntryId;
        ModelName = readiness.ModelName;
        WorkerContract = readiness.WorkerContract;
        RuntimeEvidenceReceiptSha256 = readiness.RuntimeEvidenceReceiptSha256;
        StoredArtifactSha256 = readiness.StoredArtifactSha256;
        StoredLicenseSidecarSha256 = readiness.StoredLicenseSidecarSha256;
        StoredInventorySidecarSha256 = readiness.StoredInventorySidecarSha256;
        WorkerEngineKind = readiness.WorkerEngineKind;
        WorkerEngineAvailable = readiness.WorkerEngineAvailable;
        RuntimeExecutionAllowed = readiness.RuntimeExecutionAllowed;
        LocalApiEnabled = readiness.LocalApiEnabled;
        LocalApiBinding = readiness.LocalApiBinding;
        StreamingSupported = readiness.StreamingSupported;
        CancellationSupported = readiness.CancellationSupported;
        SamplingControlsSupported = readiness.SamplingControlsSupported;
        ContextTrackingSupported = readiness.ContextTrackingSupported;
        StructuredOutputValidationSupported = readiness.StructuredOutputValidationSupported;
        // Preference and mode are shown as enum names through ToString, matching the initial Auto
        // and BackendDefault texts set on the backing fields.
        ActiveRuntimeOffloadPreference = readiness.RuntimeOffloadPlan.Preference.ToString();
        ActiveRuntimeOffloadMode = readiness.RuntimeOffloadPlan.Mode.ToString();
        ActiveRuntimeOffloadGpuEligible = readiness.RuntimeOffloadPlan.GpuEligible;
        ActiveRuntimeOffloadBlocksReadiness = readiness.RuntimeOffloadPlan.BlocksRuntimeReadiness;
        ActiveRuntimeOffloadRequiredGpuMemoryBytes = readiness.RuntimeOffloadPlan.RequiredGpuMemoryBytes;
        ActiveRuntimeOffloadLocalGpuMemoryBytes = readiness.RuntimeOffloadPlan.LocalGpuMemoryBytes;
        ActiveRuntimeOffloadHardwareProfileSource = readiness.RuntimeOffloadPlan.HardwareProfileSource;
        ActivePreferredBackendId = readiness.RuntimeOffloadPlan.PreferredBackendId;
        ActivePreferredDeviceId = readiness.RuntimeOffloadPlan.PreferredDeviceId;

        // Findings are replaced only after every scalar property is set, so the list and the
        // fields above always come from the same readiness result.
        Findings.Clear();
        foreach (string finding in readiness.Findings)
        {
            Findings.Add(finding);
        }

        // ReadyForWorker and ApprovalRequired get their own messages; any other gate state falls
        // to the blocked message.
        StatusMessage = readiness.GateState switch
        {
            LocalModelRuntimeGateState.ReadyForWorker => "Runtime gate passed for the active verified local model.",
            LocalModelRuntimeGateState.ApprovalRequired => "Runtime gate returned a legacy approval state; refresh verified local readiness.",
            _ => "Runtime gate is blocked."
        };
    }

    /// <summary>
    /// Shows an inventory: timestamp text, four counts, the backend list and its findings, then the
    /// native generation plan derived from the same inventory.
    /// </summary>
    private void Apply(LocalModelRuntimeBackendInventory inventory)
    {
        RuntimeBackendInventoryGeneratedUtc = inventory.GeneratedUtc == default
            ? string.Empty
            : inventory.GeneratedUtc.ToString("O", CultureInfo.InvariantCulture);
        RuntimeBackendInventoryBackendCount = inventory.Backends.Count;
        // Counts are derived on the spot. Example: backends with 3 and 1 devices, only the first
        // selectable and 2 of its devices selectable, give 2 backends, 1 selectable backend, 4
        // devices and 2 selectable devices. Devices under a non-selectable backend still count as
        // selectable when their own flag allows it.
        RuntimeBackendInventorySelectableBackendCount = inventory.Backends.Count(item => item.SelectionAllowed);
        RuntimeBackendInventoryDeviceCount = inventory.Backends.Sum(item => item.Devices.Count);
        RuntimeBackendInventorySelectableDeviceCount = inventory.Backends.Sum(item => item.Devices.Count(device => device.SelectionAllowed));

        RuntimeBackendInventory.Clear();
        foreach (LocalModelRuntimeBackendInventoryItem item in inventory.Backends)
        {
            RuntimeBackendInventory.Add(item);
        }

        RuntimeBackendInventoryFindings.Clear();
        foreach (string finding in inventory.Findings)
        {
            RuntimeBackendInventoryFindings.Add(finding);
        }

        // Rebuilding the plan here ties the native readiness panel to every inventory load, so no
        // command refreshes it separately.
        Apply(inventory.CreateNativeGenerationReadinessActionPlan());
    }

    /// <summary>
    /// Copies the plan's counts, named-lane flags and authority flags, then replaces the lane list
    /// and findings.
    /// </summary>
    private void Apply(LocalModelRuntimeNativeGenerationReadinessActionPlan plan)
    {
        // The status text is chosen by this class, not taken from the plan;
        // CreateNativeGenerationReadinessStatus sets the order of checks.
        NativeGenerationReadinessStatus = CreateNativeGenerationReadinessStatus(plan);
        NativeGenerationReadinessRequiredFor = plan.RequiredFor;
        NativeGenerationReadinessAccepted = plan.IsAccepted;
        NativeGenerationReadinessNativePackageLaneCount = plan.NativePackageLaneCount;
        NativeGenerationReadinessAcceptedNativePackageLaneCount = plan.AcceptedNativePackageLaneCount;
        NativeGenerationReadinessBlockedNativePackageLaneCount = plan.BlockedNativePackageLaneCount;
        NativeGenerationReadinessTeslaK80LanePresent = plan.TeslaK80LanePresent;
        NativeGenerationReadinessTeslaK80LaneAccepted = plan.TeslaK80LaneAccepted;
        NativeGenerationReadinessWorkerLaunchAuthorityGranted = plan.WorkerLaunchAuthorityGranted;
        NativeGenerationReadinessModelSessionAllocationAuthorityGranted = plan.ModelSessionAllocationAuthorityGranted;
        NativeGenerationReadinessPromptTokenizationAuthorityGranted = plan.PromptTokenizationAuthorityGranted;
        NativeGenerationReadinessGpuInferenceClaimAuthorityGranted = plan.GpuInferenceClaimAuthorityGranted;

        NativeGenerationReadinessLanes.Clear();
        foreach (LocalModelRuntimeNativeGenerationReadinessActionItem lane in plan.Lanes)
        {
            NativeGenerationReadinessLanes.Add(lane);
        }

        NativeGenerationReadinessFindings.Clear();
        foreach (string finding in plan.Findings)
        {
            NativeGenerationReadinessFindings.Add(finding);
        }
    }

    /// <summary>
    /// Picks one message by precedence: an accepted TeslaK80 lane, then a present but unaccepted
    /// one, then zero package lanes, else a general blocked message. Example: 3 lanes with that
    /// lane present but not accepted give the second message; 0 lanes with no such lane give the
    /// third.
    /// </summary>
    private static string CreateNativeGenerationReadinessStatus(
        LocalModelRuntimeNativeGenerationReadinessActionPlan plan)
    {
        // Checked first, so an accepted lane wins even when other lanes are blocked.
        if (plan.TeslaK80LaneAccepted)
        {
            return "Tesla K80 native package lane readiness passed; runtime launch still requires verified model readiness and completed generation evidence.";
        }

        if (plan.TeslaK80LanePresent)
        {
            return "Tesla K80 native package lane is present but blocked until reviewed native generation binary and proof receipt evidence exist.";
        }

        // Reached only when the TeslaK80 lane is absent; a count of zero gets the absence message,
        // and any count above zero falls through to the final message.
        if (plan.NativePackageLaneCount == 0)
        {
            return "Native GPU generation is blocked because no native package lanes are present.";
        }

        return "Native GPU generation readiness is blocked; package-lane evidence does not grant runtime authority.";
    }

    /// <summary>
    /// Shows a selector candidate and, only when it is available, copies its preference, backend
    /// and device into the editor. Nothing is saved here; SaveRuntimeSelectionAsync must run to
    /// persist the values.
    /// </summary>
    private void Apply(LocalModelRuntimeBackendSelectorCandidate candidate)
    {
        RuntimeSelectorCandidateStatus = candidate.StatusText;
        RuntimeSelectorCandidateRequiredFor = candidate.RequiredFor;
        RuntimeSelectorCandidateKind = candidate.CandidateKind;
        RuntimeSelectorCandidateAvailable = candidate.CandidateAvailable;
        RuntimeSelectorCandidateBackendId = candidate.Selection.PreferredBackendId;
        RuntimeSelectorCandidateDeviceId = candidate.Selection.PreferredDeviceId;
        RuntimeSelectorCandidateBackendDisplayName = candidate.BackendDisplayName;
        RuntimeSelectorCandidateDeviceDisplayName = candidate.DeviceDisplayName;
        RuntimeSelectorCandidateSelectableForGeneration = candidate.SelectorSelectableForGeneration;
        RuntimeSelectorCandidateRuntimeExecutionAuthorityGranted = candidate.RuntimeExecutionAuthorityGranted;

        RuntimeSelectorCandidateFindings.Clear();
        foreach (string finding in candidate.Findings)
        {
            RuntimeSelectorCandidateFindings.Add(finding);
        }

        // The display fields above are replaced in both cases; only the editor copy depends on
        // availability.
        if (candidate.CandidateAvailable)
        {
            RuntimeOffloadPreference = candidate.Preference;
            // Assigned through the trimming setters, so the editor holds the trimmed form of the
            // candidate IDs.
            RuntimePreferredBackendId = candidate.Selection.PreferredBackendId;
            RuntimePreferredDeviceId = candidate.Selection.PreferredDeviceId;
            StatusMessage = "Runtime selector candidate applied to the editor. Save Selection persists it; readiness evidence still controls worker start.";
            return;
        }

        // When the candidate is unavailable the editor keeps its previous values, so an earlier
        // manual or applied selection is not lost.
        StatusMessage = "Runtime selector candidate was not available; existing selector editor values were not changed.";
    }

    /// <summary>
    /// Copies every GPU readiness field from the evidence, derives the status line, and replaces
    /// the findings.
    /// </summary>
    private void Apply(LocalModelRuntimeGpuGenerationReadinessEvidence evidence)
    {
        GpuGenerationReadinessRequiredFor = evidence.RequiredFor;
        GpuGenerationReadinessEvidenceAccepted = evidence.IsAccepted;
        GpuGenerationReadinessBackendId = evidence.BackendId;
        GpuGenerationReadinessDeviceId = evidence.DeviceId;
        GpuGenerationReadinessSelectorAccepted = evidence.SelectorAccepted;
        GpuGenerationReadinessBackendPresent = evidence.BackendPresent;
        GpuGenerationReadinessBackendSelectable = evidence.BackendSelectable;
        GpuGenerationReadinessBackendSupportsGpuExecution = evidence.BackendSupportsGpuExecution;
        GpuGenerationReadinessDevicePresent = evidence.DevicePresent;
        GpuGenerationReadinessDeviceSelectable = evidence.DeviceSelectable;
        GpuGenerationReadinessDeviceIsGpu = evidence.DeviceIsGpu;
        GpuGenerationReadinessNativeAssetState = evidence.NativeAssetState;
        GpuGenerationReadinessNativeGenerationAssetsAccepted = evidence.NativeGenerationAssetsAccepted;
        GpuGenerationReadinessNativeAssetPackageLaneCount = evidence.NativeAssetPackageLaneCount;
        GpuGenerationReadinessAcceptedNativeAssetPackageLaneCount = evidence.AcceptedNativeAssetPackageLaneCount;
        GpuGenerationReadinessPackageManifestLaneBindingAcceptedNativeAssetPackageLaneCount =
            evidence.PackageManifestLaneBindingAcceptedNativeAssetPackageLaneCount;
        GpuGenerationReadinessGenerationAssetLaneBindingAcceptedNativeAssetPackageLaneCount =
            evidence.GenerationAssetLaneBindingAcceptedNativeAssetPackageLaneCount;
        GpuGenerationReadinessLaneIdentityBindingAcceptedNativeAssetPackageLaneCount =
            evidence.LaneIdentityBindingAcceptedNativeAssetPackageLaneCount;
        GpuGenerationReadinessLaneIdentityBindingAccepted = evidence.LaneIdentityBindingAccepted;
        GpuGenerationReadinessProofReceiptPresentNativeAssetPackageLaneCount =
            evidence.ProofReceiptPresentNativeAssetPackageLaneCount;
        GpuGenerationReadinessProofReceiptIdentityAcceptedNativeAssetPackageLaneCount =
            evidence.ProofReceiptIdentityAcceptedNativeAssetPackageLaneCount;
        GpuGenerationReadinessProofReceiptIdentityAccepted = evidence.ProofReceiptIdentityAccepted;
        GpuGenerationReadinessPackageLaneReadinessAcceptedNativeAssetPackageLaneCount =
            evidence.PackageLaneReadinessAcceptedNativeAssetPackageLaneCount;
        GpuGenerationReadinessPackageLaneReadinessAccepted = evidence.PackageLaneReadinessAccepted;
        GpuGenerationReadinessTeslaK80PackageLaneReadinessState = evidence.TeslaK80PackageLaneReadinessState;
        GpuGenerationReadinessTeslaK80PackageLaneReadinessAccepted = evidence.TeslaK80PackageLaneReadinessAccepted;
        GpuGenerationReadinessTeslaK80PackageLaneProofReceiptIdentity = evidence.TeslaK80PackageLaneProofReceiptIdentity;
        GpuGenerationReadinessTeslaK80PackageLaneEvidenceIdentity = evidence.TeslaK80PackageLaneEvidenceIdentity;
        GpuGenerationReadinessTeslaK80PackageLaneGenerationBinaryCandidateIdentityText =
            evidence.TeslaK80PackageLaneGenerationBinaryCandidateIdentityText;
        GpuGenerationReadinessTerminalTokenEvidencePresent = evidence.TerminalTokenEvidencePresent;
        GpuGenerationReadinessCompletedTokenResultPresent = evidence.CompletedTokenResultPresent;
        GpuGenerationReadinessOrderedTokenObservationPresent = evidence.OrderedTokenObservationPresent;
        GpuGenerationReadinessCompletedTokenComparisonAccepted = evidence.CompletedTokenComparisonAccepted;
        GpuGenerationReadinessRuntimeDeviceUseEvidenceAccepted = evidence.RuntimeDeviceUseEvidenceAccepted;
        GpuGenerationReadinessActualGpuExecutionEvidencePresent = evidence.ActualGpuExecutionEvidencePresent;
        GpuGenerationReadinessHandoffAllowed = evidence.GpuGenerationHandoffAllowed;
        GpuGenerationReadinessGgufInferenceClaimAllowed = evidence.GgufGpuInferenceClaimAllowed;
        // Three tiers checked in order: an allowed inference claim, then an allowed handoff, else
        // blocked. Example: handoff true and claim false give the middle message; claim true gives
        // the first whatever the handoff flag says.
        GpuGenerationReadinessStatus = evidence.GgufGpuInferenceClaimAllowed
            ? "Actual GGUF GPU inference claim is allowed for the completed local runtime session."
            : evidence.GpuGenerationHandoffAllowed
                ? "GPU generation handoff readiness passed; actual GGUF GPU inference claim requires completed tokens, ordered token observations, comparison evidence, and runtime device-use evidence."
                : "GPU generation readiness is blocked; diagnostic GPU visibility is not generation authority.";

        GpuGenerationReadinessFindings.Clear();
        foreach (string finding in evidence.Findings)
        {
            GpuGenerationReadinessFindings.Add(finding);
        }
    }

    /// <summary>
    /// Copies probe evidence, formatting both capability pairs and the nullable memory size as
    /// strings, appends findings and sets the status. It does not clear the findings collection;
    /// RunTeslaK80DiagnosticProbeAsync does that before adding the approval findings.
    /// </summary>
    private void Apply(LocalCudaProbeDiagnosticEvidence evidence)
    {
        TeslaK80DiagnosticProbeEvidenceAccepted = evidence.IsAccepted;
        TeslaK80DiagnosticProbeSucceeded = evidence.ProbeSucceeded;
        TeslaK80DiagnosticProbeDriverLoaded = evidence.DriverLoaded;
        TeslaK80DiagnosticProbeDeviceCount = evidence.DeviceCount;
        TeslaK80DiagnosticProbeSelectedDeviceOrdinal = evidence.SelectedDeviceOrdinal;
        TeslaK80DiagnosticProbeDeviceName = evidence.DeviceName;
        // string.Create with the invariant culture builds the text without culture-specific
        // formatting; major 8 and minor 6 give "8.6".
        TeslaK80DiagnosticProbeComputeCapability = string.Create(CultureInfo.InvariantCulture, $"{evidence.ComputeCapabilityMajor}.{evidence.ComputeCapabilityMinor}");
        // A null size becomes an empty string instead of "0", so a missing size stays
        // distinguishable from a reported zero.
        TeslaK80DiagnosticProbeDeviceMemoryBytes = evidence.DeviceMemoryBytes?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        TeslaK80DiagnosticProbeAllocationByteCount = evidence.AllocationByteCount;
        TeslaK80DiagnosticProbeTargetRequirementPresent = evidence.TargetRequirementPresent;
        TeslaK80DiagnosticProbeTargetDeviceNameContains = evidence.TargetDeviceNameContains;
        TeslaK80DiagnosticProbeTargetComputeCapability = string.Create(CultureInfo.InvariantCulture, $"{evidence.TargetComputeCapabilityMajor}.{evidence.TargetComputeCapabilityMinor}");
        TeslaK80DiagnosticProbeTargetDeviceMatched = evidence.TargetDeviceMatched;
        TeslaK80DiagnosticProbeProof = evidence.Proof;
        TeslaK80DiagnosticProbeFailureReason = evidence.FailureReason;
        TeslaK80DiagnosticProbeGgufInferenceClaimAllowed = evidence.GgufGpuInferenceClaimAllowed;
        TeslaK80DiagnosticProbeRuntimeDeviceUseEvidenceAllowed = evidence.RuntimeGpuDeviceUseEvidenceAllowed;
        TeslaK80DiagnosticProbeActualGpuExecutionEvidencePresent = evidence.ActualGpuExecutionEvidencePresent;
        // Appended after the approval findings already in the list.
        foreach (string finding in evidence.Findings)
        {
            TeslaK80DiagnosticProbeFindings.Add(finding);
        }

        // Passes only when the evidence is accepted and the probe succeeded; accepted evidence
        // with a failed probe, or a successful probe with unaccepted evidence, both give the
        // not-passed message.
        TeslaK80DiagnosticProbeStatus = evidence.IsAccepted && evidence.ProbeSucceeded
            ? "CUDA Tesla K80 diagnostic probe passed as non-inference evidence."
            : "CUDA Tesla K80 diagnostic probe did not pass; no GPU inference claim is allowed.";
    }

    /// <summary>
    /// Resets every probe output to its initial state, the ordinal back to -1 and the formatted
    /// strings to empty. Status and findings are left to the caller.
    /// </summary>
    private void ClearTeslaK80DiagnosticProbeEvidence()
    {
        TeslaK80DiagnosticProbeEvidenceAccepted = false;
        TeslaK80DiagnosticProbeSucceeded = false;
        TeslaK80DiagnosticProbeDriverLoaded = false;
        TeslaK80DiagnosticProbeDeviceCount = 0;
        TeslaK80DiagnosticProbeSelectedDeviceOrdinal = -1;
        TeslaK80DiagnosticProbeDeviceName = string.Empty;
        TeslaK80DiagnosticProbeComputeCapability = string.Empty;
        TeslaK80DiagnosticProbeDeviceMemoryBytes = string.Empty;
        TeslaK80DiagnosticProbeAllocationByteCount = 0;
        TeslaK80DiagnosticProbeTargetRequirementPresent = false;
        TeslaK80DiagnosticProbeTargetDeviceNameContains = string.Empty;
        TeslaK80DiagnosticProbeTargetComputeCapability = string.Empty;
        TeslaK80DiagnosticProbeTargetDeviceMatched = false;
        TeslaK80DiagnosticProbeProof = string.Empty;
        TeslaK80DiagnosticProbeFailureReason = string.Empty;
        TeslaK80DiagnosticProbeGgufInferenceClaimAllowed = false;
        TeslaK80DiagnosticProbeRuntimeDeviceUseEvidenceAllowed = false;
        TeslaK80DiagnosticProbeActualGpuExecutionEvidencePresent = false;
    }

    /// <summary>
    /// Snapshot of the current GGUF inputs at call time; the approval flags travel in the request,
    /// and later edits do not affect a request already sent.
    /// </summary>
    private LocalGgufWorkerAdapterPackagePublishRequest CreateGgufPackageRequest()
    {
        return new LocalGgufWorkerAdapterPackagePublishRequest
        {
            AdapterOutputDirectory = GgufPackageAdapterOutputDirectory,
            OutputPackagePath = GgufPackageOutputPath,
            LicenseId = GgufPackageLicenseId,
            Revision = GgufPackageRevision,
            UserApprovedBuild = GgufPackageBuildApproved,
            UserApprovedInstall = GgufPackageInstallApproved
        };
    }

    /// <summary>
    /// Build request with the engine kind fixed as ONNX, the source folder, the output ZIP path,
    /// the executable relative path, license ID, revision and build approval.
    /// </summary>
    private LocalWorkerEnginePackageBuildRequest CreateOnnxPackageBuildRequest()
    {
        return new LocalWorkerEnginePackageBuildRequest
        {
            EngineKind = "ONNX",
            PackageFolder = OnnxPackageFolder,
            OutputPackagePath = OnnxPackageOutputPath,
            ExecutableRelativePath = OnnxPackageExecutableRelativePath,
            LicenseId = OnnxPackageLicenseId,
            Revision = OnnxPackageRevision,
            UserApprovedBuild = OnnxPackageBuildApproved
        };
    }

    /// <summary>
    /// Install request carrying only the engine kind, the ZIP at OnnxPackageOutputPath and the
    /// install approval; the folder, executable path, license ID and revision are not part of it.
    /// </summary>
    private LocalWorkerEnginePackageInstallRequest CreateOnnxPackageInstallRequest()
    {
        return new LocalWorkerEnginePackageInstallRequest
        {
            EngineKind = "ONNX",
            SourcePackagePath = OnnxPackageOutputPath,
            UserApprovedInstall = OnnxPackageInstallApproved
        };
    }

    /// <summary>
    /// Derives a default ONNX ZIP path from the GGUF publisher's package output directory: two
    /// levels up, then ONNX and Packages, named with a UTC timestamp. Example: an output directory
    /// R\A\B gives R\ONNX\Packages\galdevo-onnx-worker-&lt;stamp&gt;.zip.
    /// </summary>
    private string CreateDefaultOnnxPackageOutputPath(DateTimeOffset generatedUtc)
    {
        // The stamp is 17 digits running from year to milliseconds in UTC, formatted with the
        // invariant culture so the name does not depend on UI culture.
        string stamp = generatedUtc.UtcDateTime.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
        string modelsRoot = ggufPackagePublisher.GetPackageOutputDirectory();
        // Null parents fall back to modelsRoot itself, as at a drive root. Example: for R\A where
        // R is a root, the first parent is R, R has no parent, so the outer fallback gives R\A,
        // not R; a root given as modelsRoot stays itself.
        string reviewRoot = Directory.GetParent(Directory.GetParent(modelsRoot)?.FullName ?? modelsRoot)?.FullName ?? modelsRoot;
        string outputDirectory = Path.Combine(reviewRoot, "ONNX", "Packages");
        return Path.Combine(outputDirectory, $"galdevo-onnx-worker-{stamp}.zip");
    }

    /// <summary>
    /// Copies the publish result onto the GGUF package outputs, including the output path, then
    /// replaces the package findings; used for both preview and install.
    /// </summary>
    private void ApplyPackageResult(LocalGgufWorkerAdapterPackagePublishResult result)
    {
        GgufPackageOutcome = result.Outcome.ToString();
        GgufPackageOutputPath = result.OutputPackagePath;
        GgufPackageSha256 = result.PackageSha256;
        GgufPackageManifestSha256 = result.ManifestSha256;
        GgufPackageExecutableSha256 = result.ExecutableSha256;
        GgufPackageFileInventorySha256 = result.FileInventorySha256;
        GgufPackageFileCount = result.FileCount;
        GgufPackageManifestEvidenceReceiptSha256 = result.ManifestEvidenceReceiptSha256;
        GgufPackageEngineRootDirectory = result.EngineRootDirectory;
        GgufPackageEngineManifestPath = result.EngineManifestPath;
        GgufPackageRuntimeExecutionEnabledByDefault = result.RuntimeExecutionEnabledByDefault;
        GgufPackageProviderApisAllowed = result.ProviderApisAllowed;
        GgufPackageTelemetryEnabled = result.TelemetryEnabled;
        GgufPackageCommandExecutionAllowed = result.CommandExecutionAllowed;

        GgufPackageFindings.Clear();
        foreach (string finding in result.Findings)
        {
            GgufPackageFindings.Add(finding);
        }
    }

    /// <summary>
    /// Copies build outputs and replaces the ONNX findings; the engine root and manifest path are
    /// not set here, so they keep the values from the last ONNX install.
    /// </summary>
    private void ApplyOnnxPackageBuildResult(LocalWorkerEnginePackageBuildResult result)
    {
        OnnxPackageOutcome = result.Outcome.ToString();
        OnnxPackageSha256 = result.PackageSha256;
        OnnxPackageManifestSha256 = result.ManifestSha256;
        OnnxPackageExecutableSha256 = result.ExecutableSha256;
        OnnxPackageFileInventorySha256 = result.FileInventorySha256;
        OnnxPackageFileCount = result.FileCount;
        OnnxPackageManifestEvidenceReceiptSha256 = result.ManifestEvidenceReceiptSha256;
        OnnxPackageRuntimeExecutionEnabledByDefault = result.RuntimeExecutionEnabledByDefault;
        OnnxPackageProviderApisAllowed = result.ProviderApisAllowed;
        OnnxPackageTelemetryEnabled = result.TelemetryEnabled;
        OnnxPackageCommandExecutionAllowed = result.CommandExecutionAllowed;

        OnnxPackageFindings.Clear();
        foreach (string finding in result.Findings)
        {
            OnnxPackageFindings.Add(finding);
        }
    }

    /// <summary>
    /// Install counterpart of ApplyOnnxPackageBuildResult; it also sets the engine root directory
    /// and manifest path, and shares the outcome, hash, count and findings fields with builds.
    /// </summary>
    private void ApplyOnnxPackageInstallResult(LocalWorkerEnginePackageInstallResult result)
    {
        OnnxPackageOutcome = result.Outcome.ToString();
        OnnxPackageSha256 = result.PackageSha256;
        OnnxPackageManifestSha256 = result.ManifestSha256;
        OnnxPackageExecutableSha256 = result.ExecutableSha256;
        OnnxPackageFileInventorySha256 = result.FileInventorySha256;
        OnnxPackageFileCount = result.FileCount;
        OnnxPackageManifestEvidenceReceiptSha256 = result.ManifestEvidenceReceiptSha256;
        OnnxPackageEngineRootDirectory = result.EngineRootDirectory;
        OnnxPackageEngineManifestPath = result.EngineManifestPath;
        OnnxPackageRuntimeExecutionEnabledByDefault = result.RuntimeExecutionEnabledByDefault;
        OnnxPackageProviderApisAllowed = result.ProviderApisAllowed;
        OnnxPackageTelemetryEnabled = result.TelemetryEnabled;
        OnnxPackageCommandExecutionAllowed = result.CommandExecutionAllowed;

        OnnxPackageFindings.Clear();
        foreach (string finding in result.Findings)
        {
            OnnxPackageFindings.Add(finding);
        }
    }
}
