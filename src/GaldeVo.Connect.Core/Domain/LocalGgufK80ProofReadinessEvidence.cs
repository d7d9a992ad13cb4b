/*
 * Builds a display-ready record that decides whether a Tesla K80 GGUF proof worker may launch,
 * from a CUDA driver probe, a GGUF generation preflight and optional GPU generation readiness
 * evidence. Create combines the three inputs into one launch flag and maps it, with the
 * preflight's integration switch, to a Pending, Blocked or Passed state. It also writes its own
 * summary findings, places them ahead of the inputs' findings, and builds a fixed list of fourteen
 * requirements. CreateRequirement clears each requirement's block flags once it is satisfied, and
 * CreateAdoptionChecklist turns each requirement into a checklist item with artifact and
 * authority-boundary text. The shown code only computes values; it starts no process and touches
 * no device.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Immutable record whose init-only properties are filled by Create. Properties that Create leaves
/// unset keep the defaults declared here. An instance built directly with an object initializer
/// therefore starts as Pending, with launch and inference flags false and empty lists.
/// </summary>
public sealed record LocalGgufK80ProofReadinessEvidence
{
    /// <summary>
    /// Create sets this through ResolveState: Pending when preflight integration is disabled,
    /// Blocked when launch is not allowed, and Passed otherwise.
    /// </summary>
    [Display(Name = "State")]
    public LocalGgufSmokeTestEvidenceState State { get; init; } = LocalGgufSmokeTestEvidenceState.Pending;

    /// <summary>
    /// Computed from State on every read, so only Passed counts as accepted; Pending and Blocked
    /// both give false.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted => State == LocalGgufSmokeTestEvidenceState.Passed;

    /// <summary>
    /// Create never assigns this, so every created instance keeps this default label.
    /// </summary>
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Tesla K80 GGUF Proof Readiness";

    /// <summary>
    /// Copied from the preflight; when false, ResolveState returns Pending whatever the other
    /// evidence says.
    /// </summary>
    [Display(Name = "Integration Enabled")]
    public bool IntegrationEnabled { get; init; }

    /// <summary>
    /// True whenever a probe object was passed in, even if that probe failed or was not accepted.
    /// </summary>
    [Display(Name = "CUDA Driver Probe Evidence Present")]
    public bool CudaDriverProbeEvidencePresent { get; init; }

    /// <summary>
    /// Read straight from the probe's IsAccepted; false when no probe was given.
    /// </summary>
    [Display(Name = "CUDA Driver Probe Accepted")]
    public bool CudaDriverProbeAccepted { get; init; }

    /// <summary>
    /// Read from the probe's ProbeSucceeded; false when no probe was given.
    /// </summary>
    [Display(Name = "CUDA Driver Probe Succeeded")]
    public bool CudaDriverProbeSucceeded { get; init; }

    /// <summary>
    /// Read from the probe's TargetDeviceMatched; false when no probe was given.
    /// </summary>
    [Display(Name = "K80 Device Matched")]
    public bool K80DeviceMatched { get; init; }

    /// <summary>
    /// True only when the probe is accepted, succeeded and matched its target device; this is the
    /// first of the four conditions for launch.
    /// </summary>
    [Display(Name = "CUDA Driver Memory Operation Proven")]
    public bool CudaDriverMemoryOperationProven { get; init; }

    /// <summary>
    /// Empty when there is no probe or the probe reports no name.
    /// </summary>
    [Display(Name = "CUDA Device Name")]
    public string CudaDeviceName { get; init; } = string.Empty;

    /// <summary>
    /// Formed as "cuda:" plus the probe's selected ordinal in invariant culture, so ordinal 1 gives
    /// "cuda:1". It is empty when there is no probe or the ordinal is negative.
    /// </summary>
    [Display(Name = "CUDA Device ID")]
    public string CudaDeviceId { get; init; } = string.Empty;

    /// <summary>
    /// Major and minor joined by a dot in invariant culture, so 3 and 7 give "3.7". It is empty
    /// only when no probe was given.
    /// </summary>
    [Display(Name = "CUDA Compute Capability")]
    public string CudaComputeCapability { get; init; } = string.Empty;

    /// <summary>
    /// Copied from preflight.State; CreateRequirements also renders it with ToString as the
    /// preflight requirement's evidence state.
    /// </summary>
    [Display(Name = "GGUF Generation Preflight State")]
    public LocalGgufSmokeTestEvidenceState GgufGenerationPreflightState { get; init; } = LocalGgufSmokeTestEvidenceState.Pending;

    /// <summary>
    /// Mirrors preflight.IsAccepted, which is the second condition for launch.
    /// </summary>
    [Display(Name = "GGUF Generation Preflight Accepted")]
    public bool GgufGenerationPreflightAccepted { get; init; }

    /// <summary>
    /// Copied from the preflight, not from the readiness object passed to Create.
    /// </summary>
    [Display(Name = "GPU Generation Readiness Present")]
    public bool GpuGenerationReadinessPresent { get; init; }

    /// <summary>
    /// Copied from the preflight and used for the handoff requirement. The launch decision reads
    /// the readiness object's own handoff flag instead.
    /// </summary>
    [Display(Name = "GPU Generation Handoff Allowed")]
    public bool GpuGenerationHandoffAllowed { get; init; }

    /// <summary>
    /// True only when readiness reports its selector accepted and both backend and device IDs are
    /// non-blank.
    /// </summary>
    [Display(Name = "Reviewed GPU Selector Accepted")]
    public bool ReviewedGpuSelectorAccepted { get; init; }

    /// <summary>
    /// Holds the untrimmed backend ID; only the requirement's evidence identity uses the trimmed
    /// form.
    /// </summary>
    [Display(Name = "Reviewed GPU Selector Backend ID")]
    public string ReviewedGpuSelectorBackendId { get; init; } = string.Empty;

    /// <summary>
    /// Holds the untrimmed device ID, or empty when no readiness object was given.
    /// </summary>
    [Display(Name = "Reviewed GPU Selector Device ID")]
    public string ReviewedGpuSelectorDeviceId { get; init; } = string.Empty;

    /// <summary>
    /// Copied from the preflight; the matching requirement takes its evidence count from the
    /// preflight's accepted count.
    /// </summary>
    [Display(Name = "Native Package Lane Readiness Accepted")]
    public bool NativePackageLaneReadinessAccepted { get; init; }

    [Display(Name = "K80 Package Lane Readiness Accepted")]
    public bool K80PackageLaneReadinessAccepted { get; init; }

    /// <summary>
    /// The "missing" default applies only to instances not built by Create, which copies the
    /// preflight's state string.
    /// </summary>
    [Display(Name = "K80 Package Lane Readiness State")]
    public string K80PackageLaneReadinessState { get; init; } = "missing";

    /// <summary>
    /// Preferred over the evidence identity when CreateK80PackageLaneEvidenceIdentity picks the
    /// requirement's identity.
    /// </summary>
    [Display(Name = "K80 Package Lane Proof Receipt Identity")]
    public string K80PackageLaneProofReceiptIdentity { get; init; } = string.Empty;

    [Display(Name = "K80 Package Lane Evidence Identity")]
    public string K80PackageLaneEvidenceIdentity { get; init; } = string.Empty;

    /// <summary>
    /// Copied unchanged from the preflight; nothing here parses or checks it.
    /// </summary>
    [Display(Name = "K80 Package Lane Generation Binary Candidate Identity Text")]
    public string K80PackageLaneGenerationBinaryCandidateIdentityText { get; init; } = string.Empty;

    /// <summary>
    /// Also passed into the K80 package-lane requirement, whose artifact text lists it when it is
    /// non-blank.
    /// </summary>
    [Display(Name = "K80 Expected Native Generation Binary File Name")]
    public string K80ExpectedNativeGenerationBinaryFileName { get; init; } = string.Empty;

    [Display(Name = "K80 Expected Proof Receipt File Name")]
    public string K80ExpectedProofReceiptFileName { get; init; } = string.Empty;

    [Display(Name = "K80 Expected Generation Execution Artifact File Name")]
    public string K80ExpectedGenerationExecutionArtifactFileName { get; init; } = string.Empty;

    /// <summary>
    /// Read from the readiness object and false without one. Like the next five token and device
    /// flags, it gates only the inference-claim requirement, not launch.
    /// </summary>
    [Display(Name = "Terminal Token Evidence Present")]
    public bool TerminalTokenEvidencePresent { get; init; }

    [Display(Name = "Completed Token Comparison Accepted")]
    public bool CompletedTokenComparisonAccepted { get; init; }

    [Display(Name = "Completed Token Result Present")]
    public bool CompletedTokenResultPresent { get; init; }

    [Display(Name = "Ordered Token Observation Present")]
    public bool OrderedTokenObservationPresent { get; init; }

    /// <summary>
    /// Satisfies the runtime device-use requirement only together with
    /// ActualGpuExecutionEvidencePresent.
    /// </summary>
    [Display(Name = "Runtime Device Use Evidence Accepted")]
    public bool RuntimeDeviceUseEvidenceAccepted { get; init; }

    [Display(Name = "Actual GPU Execution Evidence Present")]
    public bool ActualGpuExecutionEvidencePresent { get; init; }

    /// <summary>
    /// This and the next three flags all take the same launch value, so they are either all true or
    /// all false.
    /// </summary>
    [Display(Name = "Worker Process Launch Allowed")]
    public bool WorkerProcessLaunchAllowed { get; init; }

    [Display(Name = "Model Session Allocation Allowed")]
    public bool ModelSessionAllocationAllowed { get; init; }

    [Display(Name = "Prompt Tokenization Allowed")]
    public bool PromptTokenizationAllowed { get; init; }

    [Display(Name = "Inference Allowed")]
    public bool InferenceAllowed { get; init; }

    /// <summary>
    /// Copied from the readiness object as given; Create does not recompute it from the token
    /// flags.
    /// </summary>
    [Display(Name = "GGUF GPU Inference Claim Allowed")]
    public bool GgufGpuInferenceClaimAllowed { get; init; }

    /// <summary>
    /// Create sets this to false explicitly.
    /// </summary>
    [Display(Name = "GPU Required For All Systems")]
    public bool GpuRequiredForAllSystems { get; init; }

    /// <summary>
    /// Create never assigns this or the next two compatibility flags, so they stay true on every
    /// created instance.
    /// </summary>
    [Display(Name = "Compatibility Required For Systems With GPUs")]
    public bool CompatibilityRequiredForSystemsWithGpus { get; init; } = true;

    [Display(Name = "Compatibility Required For Systems Without GPUs")]
    public bool CompatibilityRequiredForSystemsWithoutGpus { get; init; } = true;

    [Display(Name = "Maximise Compatibility For All Systems")]
    public bool MaximiseCompatibilityForAllSystems { get; init; } = true;

    /// <summary>
    /// Fourteen entries in the fixed order that CreateRequirements produces.
    /// </summary>
    [Display(Name = "Requirements")]
    public IReadOnlyList<LocalGgufK80ProofReadinessRequirement> Requirements { get; init; } = Array.Empty<LocalGgufK80ProofReadinessRequirement>();

    /// <summary>
    /// One checklist item per requirement, in the same order as Requirements.
    /// </summary>
    [Display(Name = "Adoption Checklist")]
    public IReadOnlyList<LocalGgufK80ProofReadinessAdoptionItem> AdoptionChecklist { get; init; } = Array.Empty<LocalGgufK80ProofReadinessAdoptionItem>();

    /// <summary>
    /// Holds only non-blank entries, with duplicates removed by ordinal comparison.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Entry point that computes every gate from the three inputs. The result carries the caller's
    /// finding prefix on its summary findings, followed by the input findings.
    /// </summary>
    public static LocalGgufK80ProofReadinessEvidence Create(
        LocalCudaProbeDiagnosticEvidence? cudaProbe,
        LocalGgufK80GgufGenerationPreflightEvidence preflight,
        LocalModelRuntimeGpuGenerationReadinessEvidence? gpuGenerationReadiness,
        string findingPrefix)
    {
        // The preflight is mandatory; the probe and readiness arguments may be null and then count
        // as absent evidence.
        ArgumentNullException.ThrowIfNull(preflight);

        var findings = new List<string>();
        var cudaProbeEvidencePresent = cudaProbe is not null;
        // Comparing with true turns a null probe into false. Once that part holds, the probe is
        // known to be non-null for the next two reads.
        var cudaMemoryOperationProven = cudaProbe?.IsAccepted == true
                                        && cudaProbe.ProbeSucceeded
                                        && cudaProbe.TargetDeviceMatched;
        // Blank or whitespace IDs fail this check even when readiness reports its selector
        // accepted.
        var reviewedGpuSelectorAccepted = gpuGenerationReadiness?.SelectorAccepted == true
                                         && !string.IsNullOrWhiteSpace(gpuGenerationReadiness.BackendId)
                                         && !string.IsNullOrWhiteSpace(gpuGenerationReadiness.DeviceId);
        // Built from the IDs alone, without checking SelectorAccepted. The identity can therefore
        // be non-empty while the selector requirement stays unsatisfied.
        var reviewedGpuSelectorIdentity = CreateReviewedGpuSelectorIdentity(gpuGenerationReadiness);
        // All four conditions must hold. For example, a passing probe and an accepted preflight
        // with a null readiness object still give false, because the selector and handoff checks
        // fail.
        var launchAllowed = cudaMemoryOperationProven
                            && preflight.IsAccepted
                            && reviewedGpuSelectorAccepted
                            && gpuGenerationReadiness?.GpuGenerationHandoffAllowed == true;
        // Needs launchAllowed first, since the Blocked and Passed outcomes depend on it.
        var state = ResolveState(preflight, launchAllowed);
        // Each of these readiness flags becomes false when no readiness object was supplied.
        var terminalTokenEvidencePresent = gpuGenerationReadiness?.TerminalTokenEvidencePresent == true;
        var completedTokenResultPresent = gpuGenerationReadiness?.CompletedTokenResultPresent == true;
        var orderedTokenObservationPresent = gpuGenerationReadiness?.OrderedTokenObservationPresent == true;
        var completedTokenComparisonAccepted = gpuGenerationReadiness?.CompletedTokenComparisonAccepted == true;
        var runtimeDeviceUseEvidenceAccepted = gpuGenerationReadiness?.RuntimeDeviceUseEvidenceAccepted == true;
        var actualGpuExecutionEvidencePresent = gpuGenerationReadiness?.ActualGpuExecutionEvidencePresent == true;
        var ggufGpuInferenceClaimAllowed = gpuGenerationReadiness?.GgufGpuInferenceClaimAllowed == true;

        // Exactly one of the three CUDA findings is added, chosen in order: probe missing, memory
        // proof missing, or passed.
        if (!cudaProbeEvidencePresent)
        {
            findings.Add(findingPrefix + ": Tesla K80 CUDA driver probe evidence is required before proof worker launch.");
        }
        else if (!cudaMemoryOperationProven)
        {
            findings.Add(findingPrefix + ": Tesla K80 CUDA driver memory-operation proof is required before proof worker launch.");
        }
        else
        {
            // Even on success the finding keeps the probe's result as non-inference evidence;
            // inference permission comes only from launchAllowed.
            findings.Add(findingPrefix + ": Tesla K80 CUDA driver memory-operation proof passed and remains non-inference evidence.");
        }

        // Added only for a rejected preflight. A launch blocked for other reasons gets its
        // explanation from the selector and CUDA findings.
        if (!preflight.IsAccepted)
        {
            findings.Add(findingPrefix + ": worker process launch, model session allocation, prompt tokenization, and inference remain blocked.");
        }

        // The same test as ggufGpuInferenceClaimAllowed, so this finding appears whenever that
        // flag ends up false.
        if (gpuGenerationReadiness?.GgufGpuInferenceClaimAllowed != true)
        {
            findings.Add(findingPrefix + ": K80 GGUF inference claim remains unavailable until terminal token, ordered token, completed result, comparison, and runtime device-use evidence are accepted.");
        }

        // One of the two selector findings is always added, matching the reviewed-selector
        // requirement's outcome.
        if (!reviewedGpuSelectorAccepted)
        {
            findings.Add(findingPrefix + ": reviewed GPU backend and device selector identity is required before proof worker launch and GGUF GPU inference claims.");
        }
        else
        {
            findings.Add(findingPrefix + ": reviewed GPU backend and device selector identity is accepted for evidence-only proof readiness.");
        }

        // Added unconditionally, matching GpuRequiredForAllSystems being set to false below.
        findings.Add(findingPrefix + ": GPU hardware is not required for all GaldeVo systems; CPU and no-GPU compatibility remain required.");

        // Input findings go after the summary ones, in the order probe, preflight, then readiness.
        if (cudaProbe is not null)
        {
            findings.AddRange(cudaProbe.Findings);
        }

        findings.AddRange(preflight.Findings);
        if (gpuGenerationReadiness is not null)
        {
            findings.AddRange(gpuGenerationReadiness.Findings);
        }

        // The CUDA gate is passed as the combined memory-operation result, not the raw probe
        // acceptance.
        var requirements = CreateRequirements(
            cudaMemoryOperationProven,
            preflight,
            terminalTokenEvidencePresent,
            completedTokenResultPresent,
            orderedTokenObservationPresent,
            completedTokenComparisonAccepted,
            reviewedGpuSelectorAccepted,
            reviewedGpuSelectorIdentity,
            runtimeDeviceUseEvidenceAccepted,
            actualGpuExecutionEvidencePresent);

        // Findings is filtered at the end, so blank input findings are dropped and a repeated line
        // survives only once. The checklist is built from the same requirements list that is
        // stored on the result.
        return new LocalGgufK80ProofReadinessEvidence
        {
            State = state,
            IntegrationEnabled = preflight.IntegrationEnabled,
            CudaDriverProbeEvidencePresent = cudaProbeEvidencePresent,
            CudaDriverProbeAccepted = cudaProbe?.IsAccepted == true,
            CudaDriverProbeSucceeded = cudaProbe?.ProbeSucceeded == true,
            K80DeviceMatched = cudaProbe?.TargetDeviceMatched == true,
            CudaDriverMemoryOperationProven = cudaMemoryOperationProven,
            CudaDeviceName = cudaProbe?.DeviceName ?? string.Empty,
            CudaDeviceId = cudaProbe is null || cudaProbe.SelectedDeviceOrdinal < 0
                ? string.Empty
                : "cuda:" + cudaProbe.SelectedDeviceOrdinal.ToString(System.Globalization.CultureInfo.InvariantCulture),
            CudaComputeCapability = cudaProbe is null
                ? string.Empty
                : cudaProbe.ComputeCapabilityMajor.ToString(System.Globalization.CultureInfo.InvariantCulture)
                  + "."
                  + cudaProbe.ComputeCapabilityMinor.ToString(System.Globalization.CultureInfo.InvariantCulture),
            GgufGenerationPreflightState = preflight.State,
            GgufGenerationPreflightAccepted = preflight.IsAccepted,
            GpuGenerationReadinessPresent = preflight.GpuGenerationReadinessPresent,
            GpuGenerationHandoffAllowed = preflight.GpuGenerationHandoffAllowed,
            ReviewedGpuSelectorAccepted = reviewedGpuSelectorAccepted,
            ReviewedGpuSelectorBackendId = gpuGenerationReadiness?.BackendId ?? string.Empty,
            ReviewedGpuSelectorDeviceId = gpuGenerationReadiness?.DeviceId ?? string.Empty,
            NativePackageLaneReadinessAccepted = preflight.NativePackageLaneReadinessAccepted,
            K80PackageLaneReadinessAccepted = preflight.K80PackageLaneReadinessAccepted,
            K80PackageLaneReadinessState = preflight.K80PackageLaneReadinessState,
            K80PackageLaneProofReceiptIdentity = preflight.K80PackageLaneProofReceiptIdentity,
            K80PackageLaneEvidenceIdentity = preflight.K80PackageLaneEvidenceIdentity,
            K80PackageLaneGenerationBinaryCandidateIdentityText = preflight.K80PackageLaneGenerationBinaryCandidateIdentityText,
            K80ExpectedNativeGenerationBinaryFileName = preflight.K80ExpectedNativeGenerationBinaryFileName,
            K80ExpectedProofReceiptFileName = preflight.K80ExpectedProofReceiptFileName,
            K80ExpectedGenerationExecutionArtifactFileName = preflight.K80ExpectedGenerationExecutionArtifactFileName,
            TerminalTokenEvidencePresent = terminalTokenEvidencePresent,
            CompletedTokenComparisonAccepted = completedTokenComparisonAccepted,
            CompletedTokenResultPresent = completedTokenResultPresent,
            OrderedTokenObservationPresent = orderedTokenObservationPresent,
            RuntimeDeviceUseEvidenceAccepted = runtimeDeviceUseEvidenceAccepted,
            ActualGpuExecutionEvidencePresent = actualGpuExecutionEvidencePresent,
            WorkerProcessLaunchAllowed = launchAllowed,
            ModelSessionAllocationAllowed = launchAllowed,
            PromptTokenizationAllowed = launchAllowed,
            InferenceAllowed = launchAllowed,
            GgufGpuInferenceClaimAllowed = ggufGpuInferenceClaimAllowed,
            GpuRequiredForAllSystems = false,
            Requirements = requirements,
            AdoptionChecklist = CreateAdoptionChecklist(requirements),
            Findings = findings
                .Where(finding => !string.IsNullOrWhiteSpace(finding))
                .Distinct(StringComparer.Ordinal)
                .ToList()
        };
    }

    /// <summary>
    /// Maps the preflight's integration switch and the launch flag to one of three states.
    /// </summary>
    private static LocalGgufSmokeTestEvidenceState ResolveState(
        LocalGgufK80GgufGenerationPreflightEvidence preflight,
        bool launchAllowed)
    {
        // Checked first, so a disabled integration gives Pending even when every launch condition
        // holds.
        if (!preflight.IntegrationEnabled)
        {
            return LocalGgufSmokeTestEvidenceState.Pending;
        }

        // Integration is on but a launch condition failed, which gives Blocked rather than
        // Pending.
        if (!launchAllowed)
        {
            return LocalGgufSmokeTestEvidenceState.Blocked;
        }

        return LocalGgufSmokeTestEvidenceState.Passed;
    }

    /// <summary>
    /// Builds the fourteen gates in a fixed order. The first six block launch, session,
    /// tokenization, inference and the inference claim. The next five block only the inference
    /// claim. The last three are always satisfied and block nothing.
    /// </summary>
    private static IReadOnlyList<LocalGgufK80ProofReadinessRequirement> CreateRequirements(
        bool cudaDriverProofAccepted,
        LocalGgufK80GgufGenerationPreflightEvidence preflight,
        bool terminalTokenEvidencePresent,
        bool completedTokenResultPresent,
        bool orderedTokenObservationPresent,
        bool completedTokenComparisonAccepted,
        bool reviewedGpuSelectorAccepted,
        string reviewedGpuSelectorIdentity,
        bool runtimeDeviceUseEvidenceAccepted,
        bool actualGpuExecutionEvidencePresent)
    {
        // The order here sets the order of Requirements and AdoptionChecklist, and consumers that
        // show them follow it.
        return new List<LocalGgufK80ProofReadinessRequirement>
        {
            CreateRequirement(
                "cuda-driver-memory-operation",
                requiredFor: "Required For Tesla K80 CUDA Driver Proof",
                isSatisfied: cudaDriverProofAccepted,
                evidenceState: cudaDriverProofAccepted ? "accepted" : "missing-or-blocked",
                evidenceCount: cudaDriverProofAccepted ? 1 : 0,
                blocksLaunch: true,
                blocksSession: true,
                blocksTokenization: true,
                blocksInference: true,
                blocksInferenceClaim: true),
            CreateRequirement(
                "gguf-generation-preflight",
                requiredFor: "Required For Explicit Tesla K80 GGUF Generation Proof",
                isSatisfied: preflight.IsAccepted,
                evidenceState: preflight.State.ToString(),
                evidenceCount: preflight.IsAccepted ? 1 : 0,
                blocksLaunch: true,
                blocksSession: true,
                blocksTokenization: true,
                blocksInference: true,
                blocksInferenceClaim: true),
            CreateRequirement(
                "gpu-generation-handoff",
                requiredFor: "Required For Local GGUF GPU Generation Handoff",
                isSatisfied: preflight.GpuGenerationHandoffAllowed,
                evidenceState: preflight.GpuGenerationHandoffAllowed ? "allowed" : "blocked",
                evidenceCount: preflight.GpuGenerationHandoffAllowed ? 1 : 0,
                blocksLaunch: true,
                blocksSession: true,
                blocksTokenization: true,
                blocksInference: true,
                blocksInferenceClaim: true),
            CreateRequirement(
                "reviewed-gpu-selector-identity",
                requiredFor: "Required For Reviewed GPU Backend And Device Selector",
                isSatisfied: reviewedGpuSelectorAccepted,
                evidenceState: reviewedGpuSelectorAccepted ? "accepted" : "missing-or-blocked",
                evidenceCount: reviewedGpuSelectorAccepted ? 1 : 0,
                blocksLaunch: true,
                blocksSession: true,
                blocksTokenization: true,
                blocksInference: true,
                blocksInferenceClaim: true,
                evidenceIdentity: reviewedGpuSelectorIdentity),
            CreateRequirement(
                "native-package-lane-readiness",
                requiredFor: "Required For Native GPU Generation Package Lane",
                isSatisfied: preflight.NativePackageLaneReadinessAccepted,
                evidenceState: preflight.NativePackageLaneReadinessAccepted ? "accepted" : "blocked",
                evidenceCount: preflight.NativePackageLaneReadinessAcceptedCount,
                blocksLaunch: true,
                blocksSession: true,
                blocksTokenization: true,
                blocksInference: true,
                blocksInferenceClaim: true),
            CreateRequirement(
                "tesla-k80-package-lane-readiness",
                requiredFor: "Required For Tesla K80 Package Lane Readiness",
                isSatisfied: preflight.K80PackageLaneReadinessAccepted,
                evidenceState: preflight.K80PackageLaneReadinessState,
                evidenceCount: preflight.K80PackageLaneReadinessAccepted ? 1 : 0,
                blocksLaunch: true,
                blocksSession: true,
                blocksTokenization: true,
                blocksInference: true,
                blocksInferenceClaim: true,
                evidenceIdentity: CreateK80PackageLaneEvidenceIdentity(preflight),
                expectedNativeGenerationBinaryFileName: preflight.K80ExpectedNativeGenerationBinaryFileName,
                expectedProofReceiptFileName: preflight.K80ExpectedProofReceiptFileName,
                expectedGenerationExecutionArtifactFileName: preflight.K80ExpectedGenerationExecutionArtifactFileName),
            CreateRequirement(
                "terminal-token-evidence",
                requiredFor: "Required For GPU Terminal Token Evidence",
                isSatisfied: terminalTokenEvidencePresent,
                evidenceState: terminalTokenEvidencePresent ? "present" : "missing",
                evidenceCount: terminalTokenEvidencePresent ? 1 : 0,
                blocksLaunch: false,
                blocksSession: false,
                blocksTokenization: false,
                blocksInference: false,
                blocksInferenceClaim: true),
            CreateRequirement(
                "completed-token-result",
                requiredFor: "Required For Completed Read-Only Token Result",
                isSatisfied: completedTokenResultPresent,
                evidenceState: completedTokenResultPresent ? "present" : "missing",
                evidenceCount: completedTokenResultPresent ? 1 : 0,
                blocksLaunch: false,
                blocksSession: false,
                blocksTokenization: false,
                blocksInference: false,
                blocksInferenceClaim: true),
            CreateRequirement(
                "ordered-token-observation",
                requiredFor: "Required For Ordered Token Observation Evidence",
                isSatisfied: orderedTokenObservationPresent,
                evidenceState: orderedTokenObservationPresent ? "present" : "missing",
                evidenceCount: orderedTokenObservationPresent ? 1 : 0,
                blocksLaunch: false,
                blocksSession: false,
                blocksTokenization: false,
                blocksInference: false,
                blocksInferenceClaim: true),
            CreateRequirement(
                "completed-token-comparison",
                requiredFor: "Required For Completed Token Comparison",
                isSatisfied: completedTokenComparisonAccepted,
                evidenceState: completedTokenComparisonAccepted ? "accepted" : "missing-or-blocked",
                evidenceCount: completedTokenComparisonAccepted ? 1 : 0,
                blocksLaunch: false,
                blocksSession: false,
                blocksTokenization: false,
                blocksInference: false,
                blocksInferenceClaim: true),
            CreateRequirement(
                "runtime-device-use-gpu-evidence",
                requiredFor: "Required For Actual GPU Runtime Device-Use Evidence",
                isSatisfied: runtimeDeviceUseEvidenceAccepted && actualGpuExecutionEvidencePresent,
                evidenceState: runtimeDeviceUseEvidenceAccepted && actualGpuExecutionEvidencePresent ? "accepted" : "missing-or-blocked",
                evidenceCount: runtimeDeviceUseEvidenceAccepted && actualGpuExecutionEvidencePresent ? 1 : 0,
                blocksLaunch: false,
                blocksSession: false,
                blocksTokenization: false,
                blocksInference: false,
                blocksInferenceClaim: true),
            CreateRequirement(
                "systems-with-gpu-compatibility",
                requiredFor: "Required For Compatibility Required For Systems With GPUs",
                isSatisfied: true,
                evidenceState: "required",
                evidenceCount: 1,
                blocksLaunch: false,
                blocksSession: false,
                blocksTokenization: false,
                blocksInference: false,
                blocksInferenceClaim: false),
            CreateRequirement(
                "systems-without-gpu-compatibility",
                requiredFor: "Required For Compatibility Required For Systems Without GPUs",
                isSatisfied: true,
                evidenceState: "required",
                evidenceCount: 1,
                blocksLaunch: false,
                blocksSession: false,
                blocksTokenization: false,
                blocksInference: false,
                blocksInferenceClaim: false),
            CreateRequirement(
                "maximise-compatibility",
                requiredFor: "Required For Maximise Compatibility For All Systems",
                isSatisfied: true,
                evidenceState: "required",
                evidenceCount: 1,
                blocksLaunch: false,
                blocksSession: false,
                blocksTokenization: false,
                blocksInference: false,
                blocksInferenceClaim: false)
        };
    }

    /// <summary>
    /// Projects each requirement into an adoption item, keeping its flags and adding artifact and
    /// authority-boundary text.
    /// </summary>
    private static IReadOnlyList<LocalGgufK80ProofReadinessAdoptionItem> CreateAdoptionChecklist(
        IReadOnlyList<LocalGgufK80ProofReadinessRequirement> requirements)
    {
        // Block flags are copied from the requirement, so they are already false for satisfied
        // requirements.
        return requirements
            .Select(requirement => new LocalGgufK80ProofReadinessAdoptionItem
            {
                Code = requirement.Code,
                RequiredFor = requirement.RequiredFor,
                IsSatisfied = requirement.IsSatisfied,
                EvidenceState = requirement.EvidenceState,
                EvidenceIdentity = requirement.EvidenceIdentity,
                RequiredEvidenceArtifact = RequiredEvidenceArtifactFor(requirement),
                ExpectedNativeGenerationBinaryFileName = requirement.ExpectedNativeGenerationBinaryFileName,
                ExpectedProofReceiptFileName = requirement.ExpectedProofReceiptFileName,
                ExpectedGenerationExecutionArtifactFileName = requirement.ExpectedGenerationExecutionArtifactFileName,
                AuthorityBoundary = AuthorityBoundaryFor(requirement),
                BlocksWorkerProcessLaunch = requirement.BlocksWorkerProcessLaunch,
                BlocksModelSessionAllocation = requirement.BlocksModelSessionAllocation,
                BlocksPromptTokenization = requirement.BlocksPromptTokenization,
                BlocksInference = requirement.BlocksInference,
                BlocksGgufGpuInferenceClaim = requirement.BlocksGgufGpuInferenceClaim,
                Finding = requirement.IsSatisfied
                    ? requirement.RequiredFor + " adoption evidence is satisfied."
                    : requirement.RequiredFor + " adoption evidence is still required."
            })
            .ToList();
    }

    /// <summary>
    /// Describes the evidence artifact a requirement needs, chosen by its code.
    /// </summary>
    private static string RequiredEvidenceArtifactFor(LocalGgufK80ProofReadinessRequirement requirement)
    {
        // The K80 package lane is handled first because its text depends on the requirement's
        // expected file names.
        if (string.Equals(requirement.Code, "tesla-k80-package-lane-readiness", StringComparison.Ordinal))
        {
            // Keeps only non-blank expected file names, in the order binary, receipt, execution
            // artifact.
            var expectedFiles = new[]
                {
                    requirement.ExpectedNativeGenerationBinaryFileName,
                    requirement.ExpectedProofReceiptFileName,
                    requirement.ExpectedGenerationExecutionArtifactFileName
                }
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .ToList();
            // With no names the base text is returned. With two names, for example "a.bin" and
            // "r.json", ": a.bin; r.json" is appended.
            return expectedFiles.Count == 0
                ? "Reviewed sm_37 Tesla K80 native binary package, identity-only proof receipt, and matching generation proof artifact"
                : "Reviewed sm_37 Tesla K80 native binary package, identity-only proof receipt, and matching generation proof artifact: " + string.Join("; ", expectedFiles);
        }

        // Every code produced by CreateRequirements has an entry here; an unknown code falls back
        // to the generic text.
        return requirement.Code switch
        {
            "cuda-driver-memory-operation" => "Bounded Tesla K80 CUDA driver memory-operation evidence",
            "gguf-generation-preflight" => "Passed explicit Tesla K80 GGUF generation preflight evidence",
            "gpu-generation-handoff" => "Accepted Local GGUF GPU generation handoff evidence",
            "reviewed-gpu-selector-identity" => "Reviewed GPU backend ID and backend-local device ID accepted for local runtime handoff",
            "native-package-lane-readiness" => "Reviewed native package manifest, native binary SHA-256, lane binding, and accepted proof receipt identity",
            "terminal-token-evidence" => "Terminal token evidence from a completed local runtime session",
            "completed-token-result" => "Completed read-only token result evidence",
            "ordered-token-observation" => "Ordered emitted-token observation evidence",
            "completed-token-comparison" => "Completed token comparison evidence",
            "runtime-device-use-gpu-evidence" => "Actual GPU runtime device-use evidence with selected backend and device identity",
            "systems-with-gpu-compatibility" => "Compatibility evidence for systems with GPUs",
            "systems-without-gpu-compatibility" => "Compatibility evidence for systems without GPUs",
            "maximise-compatibility" => "Compatibility evidence for modern Windows systems",
            _ => "Display-safe K80 proof-readiness evidence"
        };
    }

    /// <summary>
    /// Formats the selector identity used as the reviewed-selector requirement's evidence identity.
    /// </summary>
    private static string CreateReviewedGpuSelectorIdentity(
        LocalModelRuntimeGpuGenerationReadinessEvidence? gpuGenerationReadiness)
    {
        // A missing object or a blank ID yields an empty identity rather than a partial one.
        if (gpuGenerationReadiness is null
            || string.IsNullOrWhiteSpace(gpuGenerationReadiness.BackendId)
            || string.IsNullOrWhiteSpace(gpuGenerationReadiness.DeviceId))
        {
            return string.Empty;
        }

        // Both IDs are trimmed, so a backend " cuda " with device "0" gives
        // "backend=cuda;device=0".
        return "backend=" + gpuGenerationReadiness.BackendId.Trim() + ";device=" + gpuGenerationReadiness.DeviceId.Trim();
    }

    /// <summary>
    /// Picks the identity shown on the K80 package-lane requirement.
    /// </summary>
    private static string CreateK80PackageLaneEvidenceIdentity(
        LocalGgufK80GgufGenerationPreflightEvidence preflight)
    {
        // The proof receipt identity wins whenever it is non-blank.
        if (!string.IsNullOrWhiteSpace(preflight.K80PackageLaneProofReceiptIdentity))
        {
            return preflight.K80PackageLaneProofReceiptIdentity;
        }

        // Falls back to the lane evidence identity, which may itself be empty.
        return preflight.K80PackageLaneEvidenceIdentity;
    }

    /// <summary>
    /// Explains what a requirement still blocks, using the block flags after CreateRequirement has
    /// cleared them.
    /// </summary>
    private static string AuthorityBoundaryFor(LocalGgufK80ProofReadinessRequirement requirement)
    {
        // Any runtime block, launch through inference, takes priority over the claim-only message.
        if (requirement.BlocksWorkerProcessLaunch
            || requirement.BlocksModelSessionAllocation
            || requirement.BlocksPromptTokenization
            || requirement.BlocksInference)
        {
            return "Evidence only; worker launch, model session allocation, prompt tokenization, and inference remain blocked until this item is satisfied.";
        }

        // Reached by the five token and device requirements while they are unsatisfied.
        if (requirement.BlocksGgufGpuInferenceClaim)
        {
            return "Evidence only; GGUF GPU inference claims remain blocked until this item is satisfied.";
        }

        // Reached by every satisfied requirement and by the compatibility items.
        return "Evidence only; this item does not grant runtime execution authority by itself.";
    }

    /// <summary>
    /// Normalises one gate. Optional identity and file-name arguments default to empty, and each
    /// block flag is kept only while the gate is unsatisfied.
    /// </summary>
    private static LocalGgufK80ProofReadinessRequirement CreateRequirement(
        string code,
        string requiredFor,
        bool isSatisfied,
        string evidenceState,
        int evidenceCount,
        bool blocksLaunch,
        bool blocksSession,
        bool blocksTokenization,
        bool blocksInference,
        bool blocksInferenceClaim,
        string evidenceIdentity = "",
        string expectedNativeGenerationBinaryFileName = "",
        string expectedProofReceiptFileName = "",
        string expectedGenerationExecutionArtifactFileName = "")
    {
        // A blank evidence state falls back to "satisfied" or "blocked". A negative count such as
        // -2 is clamped to 0, and null strings become empty.
        return new LocalGgufK80ProofReadinessRequirement
        {
            Code = code,
            RequiredFor = requiredFor,
            IsSatisfied = isSatisfied,
            EvidenceState = string.IsNullOrWhiteSpace(evidenceState)
                ? isSatisfied
                    ? "satisfied"
                    : "blocked"
                : evidenceState,
            EvidenceCount = Math.Max(0, evidenceCount),
            EvidenceIdentity = evidenceIdentity ?? string.Empty,
            ExpectedNativeGenerationBinaryFileName = expectedNativeGenerationBinaryFileName ?? string.Empty,
            ExpectedProofReceiptFileName = expectedProofReceiptFileName ?? string.Empty,
            ExpectedGenerationExecutionArtifactFileName = expectedGenerationExecutionArtifactFileName ?? string.Empty,
            BlocksWorkerProcessLaunch = !isSatisfied && blocksLaunch,
            BlocksModelSessionAllocation = !isSatisfied && blocksSession,
            BlocksPromptTokenization = !isSatisfied && blocksTokenization,
            BlocksInference = !isSatisfied && blocksInference,
            BlocksGgufGpuInferenceClaim = !isSatisfied && blocksInferenceClaim,
            Finding = isSatisfied
                ? requiredFor + " is satisfied."
                : requiredFor + " is required before this gate can pass."
        };
    }
}
