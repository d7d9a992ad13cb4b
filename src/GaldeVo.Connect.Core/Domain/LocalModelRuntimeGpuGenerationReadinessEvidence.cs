/*
 * Builds an immutable readiness record that says whether local GGUF generation may be handed to a
 * selected backend and GPU device. It checks a validated backend/device selection against the
 * runtime inventory under a GPU-only offload plan. It also checks native generation asset
 * acceptance for the matched backend and evidence of inference claims. The three-argument-flag
 * overload turns a terminal-token flag into claim evidence and delegates to the main overload. The
 * main overload gathers findings from every check in a fixed order, derives one acceptance flag,
 * and copies per-check details into the record for display.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Instances are meant to come from Create, which assigns every reported property; the property
/// initializers only matter when a caller constructs the record directly.
/// </summary>
public sealed record LocalModelRuntimeGpuGenerationReadinessEvidence
{
    /// <summary>
    /// Re-exposes the acceptance type's set rather than keeping a separate copy, so both types
    /// report the same accepted states; it is read once, when this type is initialized.
    /// </summary>
    public static readonly IReadOnlySet<string> AcceptedNativeAssetStates =
        LocalModelRuntimeNativeGenerationAssetAcceptance.AcceptedNativeAssetStates;

    /// <summary>
    /// Create sets this to the same value as GpuGenerationHandoffAllowed; it does not depend on the
    /// inference-claim evidence.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    /// <summary>
    /// Holds the normalized selection's backend ID, not necessarily the caller's raw input.
    /// </summary>
    [Display(Name = "Backend ID")]
    public string BackendId { get; init; } = string.Empty;

    [Display(Name = "Device ID")]
    public string DeviceId { get; init; } = string.Empty;

    /// <summary>
    /// Reflects only the selector's own validation, not whether the selected IDs exist in the
    /// inventory.
    /// </summary>
    [Display(Name = "Selector Accepted")]
    public bool SelectorAccepted { get; init; }

    /// <summary>
    /// This and the backend/device flags below fall back to false when the case-insensitive lookup
    /// finds no match, so false can mean either "absent" or "present but not allowed".
    /// </summary>
    [Display(Name = "Backend Present")]
    public bool BackendPresent { get; init; }

    [Display(Name = "Backend Selectable")]
    public bool BackendSelectable { get; init; }

    [Display(Name = "Backend Supports GPU Execution")]
    public bool BackendSupportsGpuExecution { get; init; }

    [Display(Name = "Device Present")]
    public bool DevicePresent { get; init; }

    [Display(Name = "Device Selectable")]
    public bool DeviceSelectable { get; init; }

    [Display(Name = "Device Is GPU")]
    public bool DeviceIsGpu { get; init; }

    /// <summary>
    /// Empty when no backend matched the selected ID.
    /// </summary>
    [Display(Name = "Native Asset State")]
    public string NativeAssetState { get; init; } = string.Empty;

    [Display(Name = "Native Generation Assets Accepted")]
    public bool NativeGenerationAssetsAccepted { get; init; }

    /// <summary>
    /// These lane counts are copied unchanged from the native asset acceptance result. Only that
    /// result's overall IsAccepted feeds this record's IsAccepted.
    /// </summary>
    [Display(
        Name = "Native Asset Package Lane Count")]
    public int NativeAssetPackageLaneCount { get; init; }

    [Display(
        Name = "Accepted Native Asset Package Lane Count")]
    public int AcceptedNativeAssetPackageLaneCount { get; init; }

    [Display(
        Name = "Package Manifest Lane Binding Accepted Native Asset" +
               " Package Lane Count")]
    public int
        PackageManifestLaneBindingAcceptedNativeAssetPackageLaneCount
    {
        get;
        init;
    }

    [Display(
        Name = "Generation Asset Lane Binding Accepted Native Asset" +
               " Package Lane Count")]
    public int
        GenerationAssetLaneBindingAcceptedNativeAssetPackageLaneCount
    {
        get;
        init;
    }

    [Display(
        Name = "Lane Identity Binding Accepted Native Asset Package" +
               " Lane Count")]
    public int LaneIdentityBindingAcceptedNativeAssetPackageLaneCount
    {
        get;
        init;
    }

    /// <summary>
    /// Copied for display; the IsAccepted conjunction in Create does not test it separately.
    /// </summary>
    [Display(Name = "Lane Identity Binding Accepted")]
    public bool LaneIdentityBindingAccepted { get; init; }

    [Display(
        Name = "Proof Receipt Present Native Asset Package Lane Count")]
    public int ProofReceiptPresentNativeAssetPackageLaneCount { get; init; }

    [Display(
        Name = "Proof Receipt Identity Accepted Native Asset Package" +
               " Lane Count")]
    public int ProofReceiptIdentityAcceptedNativeAssetPackageLaneCount
    {
        get;
        init;
    }

    [Display(Name = "Proof Receipt Identity Accepted")]
    public bool ProofReceiptIdentityAccepted { get; init; }

    [Display(
        Name = "Package Lane Readiness Accepted Native Asset Package" +
               " Lane Count")]
    public int PackageLaneReadinessAcceptedNativeAssetPackageLaneCount
    {
        get;
        init;
    }

    [Display(Name = "Package Lane Readiness Accepted")]
    public bool PackageLaneReadinessAccepted { get; init; }

    /// <summary>
    /// The "missing" default applies only to records built without Create, because Create always
    /// assigns this from the acceptance result.
    /// </summary>
    [Display(Name = "Tesla K80 Package Lane Readiness State")]
    public string TeslaK80PackageLaneReadinessState { get; init; } = "missing";

    [Display(Name = "Tesla K80 Package Lane Readiness Accepted")]
    public bool TeslaK80PackageLaneReadinessAccepted { get; init; }

    [Display(Name = "Tesla K80 Package Lane Proof Receipt Identity")]
    public string TeslaK80PackageLaneProofReceiptIdentity { get; init; } = string.Empty;

    [Display(Name = "Tesla K80 Package Lane Evidence Identity")]
    public string TeslaK80PackageLaneEvidenceIdentity { get; init; } = string.Empty;

    [Display(
        Name = "Tesla K80 Package Lane Generation Binary Candidate" +
               " Identity Text")]
    public string TeslaK80PackageLaneGenerationBinaryCandidateIdentityText
    {
        get;
        init;
    } = string.Empty;

    /// <summary>
    /// Unlike the other Tesla K80 fields, the expected file names come from the lane that Create
    /// picks out by package ID. They are empty when the backend is missing or has no such lane.
    /// </summary>
    [Display(
        Name = "Tesla K80 Expected Native Generation Binary File Name")]
    public string TeslaK80ExpectedNativeGenerationBinaryFileName
    {
        get;
        init;
    } = string.Empty;

    [Display(Name = "Tesla K80 Expected Proof Receipt File Name")]
    public string TeslaK80ExpectedProofReceiptFileName { get; init; } =
        string.Empty;

    [Display(
        Name = "Tesla K80 Expected Generation Execution Artifact File" +
               " Name")]
    public string TeslaK80ExpectedGenerationExecutionArtifactFileName
    {
        get;
        init;
    } = string.Empty;

    /// <summary>
    /// The token and execution evidence flags are copied from the inference-claim evidence. They
    /// affect only GgufGpuInferenceClaimAllowed, never IsAccepted.
    /// </summary>
    [Display(Name = "Terminal Token Evidence Present")]
    public bool TerminalTokenEvidencePresent { get; init; }

    [Display(Name = "Completed Token Result Present")]
    public bool CompletedTokenResultPresent { get; init; }

    [Display(Name = "Ordered Token Observation Present")]
    public bool OrderedTokenObservationPresent { get; init; }

    [Display(Name = "Completed Token Comparison Accepted")]
    public bool CompletedTokenComparisonAccepted { get; init; }

    [Display(Name = "Runtime Device Use Evidence Accepted")]
    public bool RuntimeDeviceUseEvidenceAccepted { get; init; }

    [Display(Name = "Actual GPU Execution Evidence Present")]
    public bool ActualGpuExecutionEvidencePresent { get; init; }

    /// <summary>
    /// Always equal to IsAccepted as computed in Create.
    /// </summary>
    [Display(Name = "GPU Generation Handoff Allowed")]
    public bool GpuGenerationHandoffAllowed { get; init; }

    /// <summary>
    /// Requires both readiness and accepted claim evidence. For example, with every readiness check
    /// passing but claim evidence missing, handoff is allowed while this stays false.
    /// </summary>
    [Display(Name = "GGUF GPU Inference Claim Allowed")]
    public bool GgufGpuInferenceClaimAllowed { get; init; }

    /// <summary>
    /// Create never assigns this, so it always holds the initializer's label unless set directly.
    /// </summary>
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } =
        "Required For Local GGUF GPU Generation Handoff";

    /// <summary>
    /// Create drops blank entries and ordinal duplicates, keeping the first occurrence, so the
    /// order of the checks is preserved.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Convenience overload for callers that only know whether terminal-token evidence exists.
    /// </summary>
    public static LocalModelRuntimeGpuGenerationReadinessEvidence Create(
        LocalModelRuntimeBackendInventory inventory,
        LocalModelRuntimeBackendDeviceSelection selection,
        bool terminalTokenEvidencePresent,
        string findingPrefix = "Runtime GPU generation readiness")
    {
        // The same prefix is passed to the claim evidence, so its findings read alongside the
        // readiness findings.
        return Create(
            inventory,
            selection,
            LocalModelRuntimeGpuInferenceClaimEvidence
                .CreateFromTerminalTokenEvidence(
                    terminalTokenEvidencePresent,
                    findingPrefix),
            findingPrefix);
    }

    public static LocalModelRuntimeGpuGenerationReadinessEvidence Create(
        LocalModelRuntimeBackendInventory inventory,
        LocalModelRuntimeBackendDeviceSelection selection,
        LocalModelRuntimeGpuInferenceClaimEvidence inferenceClaimEvidence,
        string findingPrefix = "Runtime GPU generation readiness")
    {
        // Throws before any findings are gathered, because every later step reads the inventory.
        ArgumentNullException.ThrowIfNull(inventory);

        // Substituting Empty lets Validate run in every case, so its findings always seed the
        // list.
        var selectionEvidence =
            (selection ?? LocalModelRuntimeBackendDeviceSelection.Empty)
            .Validate(findingPrefix);
        var normalizedSelection = selectionEvidence.Selection;
        // Copies the findings into a mutable list so that the later checks can append to it.
        var findings = selectionEvidence.Findings.ToList();
        // Missing claim evidence still contributes its own findings and makes
        // GgufGpuInferenceClaimAllowed false.
        var inferenceClaim = inferenceClaimEvidence ??
                             LocalModelRuntimeGpuInferenceClaimEvidence
                                 .CreateMissing(findingPrefix);

        // These two findings explain a rejection that the IsAccepted conjunction enforces anyway
        // through HasBackendSelection and HasDeviceSelection.
        if (!normalizedSelection.HasBackendSelection)
        {
            findings.Add(
                findingPrefix +
                ": reviewed backend ID is required before GPU generation handoff.");
        }

        if (!normalizedSelection.HasDeviceSelection)
        {
            findings.Add(
                findingPrefix +
                ": reviewed backend-local GPU device ID is required before GPU generation handoff.");
        }

        // A GPU-required plan with CPU fallback disabled and GPU memory required makes the
        // inventory judge the selection by its strictest GPU terms. Under a looser plan, a
        // selection that would fall back to the CPU could pass.
        var gpuRequiredPlan = new LocalModelRuntimeOffloadPlan
        {
            Preference = LocalModelRuntimeOffloadPreference.GpuRequired,
            Mode = LocalModelRuntimeOffloadMode.GpuEligible,
            CpuFallbackAllowed = false,
            GpuEligible = true,
            GpuMemoryRequired = true,
            PreferredBackendId = normalizedSelection.PreferredBackendId,
            PreferredDeviceId = normalizedSelection.PreferredDeviceId
        };
        var inventorySelectionEvidence =
            inventory.ValidateSelection(gpuRequiredPlan);

        // Inventory findings follow the selector findings in the list.
        findings.AddRange(inventorySelectionEvidence.Findings);

        // Matches the first backend whose ID equals the selection, ignoring case. If several
        // differ only by case, the earliest in inventory order wins.
        var backend = inventory.Backends
            .FirstOrDefault(item => string.Equals(
                item.BackendId,
                normalizedSelection.PreferredBackendId,
                StringComparison.OrdinalIgnoreCase));
        // Devices are searched only inside the matched backend; a null backend leaves the device
        // null as well.
        var device = backend?.Devices.FirstOrDefault(item => string.Equals(
            item.DeviceId,
            normalizedSelection.PreferredDeviceId,
            StringComparison.OrdinalIgnoreCase));
        // Runs even when no backend matched, so the acceptance result, with its counts and
        // findings, always exists for copying below.
        var nativeAssetCapabilityMetadataAccepted =
            LocalModelRuntimeNativeGenerationAssetAcceptance
                .Create(backend, findingPrefix);
        // The null-conditional operator skips the whole chain when the backend is null. Otherwise
        // it keeps the first lane whose package ID equals the fixed value, ignoring case,
        // converted by the action item factory, or null when none matches.
        var teslaK80PackageLane = backend?.NativeAssetPackageLanes
            .Where(lane => string.Equals(
                lane.PackageId,
                "SOLVELIA.LmRuntime.Backends.Cuda.LegacyK80.win-x64",
                StringComparison.OrdinalIgnoreCase))
            .Select(LocalModelRuntimeNativeGenerationReadinessActionItem.Create)
            .FirstOrDefault();
        var nativeGenerationAssetsAccepted =
            nativeAssetCapabilityMetadataAccepted.IsAccepted;

        // The findings order is selector, missing selection, inventory, native assets and then
        // inference claim.
        findings.AddRange(nativeAssetCapabilityMetadataAccepted.Findings);
        findings.AddRange(inferenceClaim.Findings);

        // Each condition must hold; any single false value rejects the handoff. The inference
        // claim is deliberately absent here, so readiness can be accepted without token evidence.
        var isAccepted = selectionEvidence.IsAccepted &&
                         normalizedSelection.HasBackendSelection &&
                         normalizedSelection.HasDeviceSelection &&
                         inventorySelectionEvidence.IsAccepted &&
                         backend is not null &&
                         device is not null &&
                         backend.SelectionAllowed &&
                         backend.SupportsGpuExecution &&
                         device.SelectionAllowed &&
                         device.IsGpu &&
                         nativeGenerationAssetsAccepted;

        // Tesla K80 readiness values come from the acceptance result, while the expected file
        // names come from the lane found above.
        return new LocalModelRuntimeGpuGenerationReadinessEvidence
        {
            IsAccepted = isAccepted,
            BackendId = normalizedSelection.PreferredBackendId,
            DeviceId = normalizedSelection.PreferredDeviceId,
            SelectorAccepted = selectionEvidence.IsAccepted,
            BackendPresent = backend is not null,
            BackendSelectable = backend?.SelectionAllowed ?? false,
            BackendSupportsGpuExecution =
                backend?.SupportsGpuExecution ?? false,
            DevicePresent = device is not null,
            DeviceSelectable = device?.SelectionAllowed ?? false,
            DeviceIsGpu = device?.IsGpu ?? false,
            NativeAssetState = backend?.NativeAssetState ?? string.Empty,
            NativeGenerationAssetsAccepted = nativeGenerationAssetsAccepted,
            NativeAssetPackageLaneCount =
                nativeAssetCapabilityMetadataAccepted
                    .NativeAssetPackageLaneCount,
            AcceptedNativeAssetPackageLaneCount =
                nativeAssetCapabilityMetadataAccepted
                    .AcceptedNativeAssetPackageLaneCount,
            PackageManifestLaneBindingAcceptedNativeAssetPackageLaneCount =
                nativeAssetCapabilityMetadataAccepted
                    .PackageManifestLaneBindingAcceptedNativeAssetPackageLaneCount,
            GenerationAssetLaneBindingAcceptedNativeAssetPackageLaneCount =
                nativeAssetCapabilityMetadataAccepted
                    .GenerationAssetLaneBindingAcceptedNativeAssetPackageLaneCount,
            LaneIdentityBindingAcceptedNativeAssetPackageLaneCount =
                nativeAssetCapabilityMetadataAccepted
                    .LaneIdentityBindingAcceptedNativeAssetPackageLaneCount,
            LaneIdentityBindingAccepted =
                nativeAssetCapabilityMetadataAccepted
                    .LaneIdentityBindingAccepted,
            ProofReceiptPresentNativeAssetPackageLaneCount =
                nativeAssetCapabilityMetadataAccepted
                    .ProofReceiptPresentNativeAssetPackageLaneCount,
            ProofReceiptIdentityAcceptedNativeAssetPackageLaneCount =
                nativeAssetCapabilityMetadataAccepted
                    .ProofReceiptIdentityAcceptedNativeAssetPackageLaneCount,
            ProofReceiptIdentityAccepted =
                nativeAssetCapabilityMetadataAccepted
                    .ProofReceiptIdentityAccepted,
            PackageLaneReadinessAcceptedNativeAssetPackageLaneCount =
                nativeAssetCapabilityMetadataAccepted
                    .PackageLaneReadinessAcceptedNativeAssetPackageLaneCount,
            PackageLaneReadinessAccepted =
                nativeAssetCapabilityMetadataAccepted
                    .PackageLaneReadinessAccepted,
            TeslaK80PackageLaneReadinessState =
                nativeAssetCapabilityMetadataAccepted
                    .TeslaK80PackageLaneReadinessState,
            TeslaK80PackageLaneReadinessAccepted =
                nativeAssetCapabilityMetadataAccepted
                    .TeslaK80PackageLaneReadinessAccepted,
            TeslaK80PackageLaneProofReceiptIdentity =
                nativeAssetCapabilityMetadataAccepted
                    .TeslaK80PackageLaneProofReceiptIdentity,
            TeslaK80PackageLaneEvidenceIdentity =
                nativeAssetCapabilityMetadataAccepted
                    .TeslaK80PackageLaneEvidenceIdentity,
            TeslaK80PackageLaneGenerationBinaryCandidateIdentityText =
                nativeAssetCapabilityMetadataAccepted
                    .TeslaK80PackageLaneGenerationBinaryCandidateIdentityText,
            TeslaK80ExpectedNativeGenerationBinaryFileName =
                teslaK80PackageLane?.ExpectedNativeGenerationBinaryFileName ??
                string.Empty,
            TeslaK80ExpectedProofReceiptFileName =
                teslaK80PackageLane?.ExpectedProofReceiptFileName ??
                string.Empty,
            TeslaK80ExpectedGenerationExecutionArtifactFileName =
                teslaK80PackageLane?.ExpectedGenerationExecutionArtifactFileName ??
                string.Empty,
            TerminalTokenEvidencePresent =
                inferenceClaim.TerminalTokenEvidencePresent,
            CompletedTokenResultPresent =
                inferenceClaim.CompletedTokenResultPresent,
            OrderedTokenObservationPresent =
                inferenceClaim.OrderedTokenObservationPresent,
            CompletedTokenComparisonAccepted =
                inferenceClaim.CompletedTokenComparisonAccepted,
            RuntimeDeviceUseEvidenceAccepted =
                inferenceClaim.RuntimeDeviceUseEvidenceAccepted,
            ActualGpuExecutionEvidencePresent =
                inferenceClaim.ActualGpuExecutionEvidencePresent,
            GpuGenerationHandoffAllowed = isAccepted,
            GgufGpuInferenceClaimAllowed =
                isAccepted && inferenceClaim.IsAccepted,
            Findings = findings
                .Where(finding => !string.IsNullOrWhiteSpace(finding))
                .Distinct(StringComparer.Ordinal)
                .ToList()
        };
    }

    /// <summary>
    /// Delegates to the acceptance type so that the accepted-state rule is defined in one place.
    /// </summary>
    private static bool IsAcceptedNativeAssetState(string nativeAssetState)
    {
        return LocalModelRuntimeNativeGenerationAssetAcceptance
            .IsAcceptedNativeAssetState(nativeAssetState);
    }
}
