/*
 * Validates and normalizes the result of a machine-local CUDA driver probe into an immutable
 * record, then turns that record into a diagnostic check. Create runs range checks and
 * display-text checks. Each failing check appends a prefixed finding and clears a shared accepted
 * flag, which the helpers receive by ref together with the findings list. Create then compares the
 * selected device against an optional name and compute-capability target. ToDiagnosticCheck reads
 * only the stored record, and the three claim properties are fixed at false.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalCudaProbeDiagnosticEvidence
{
    /// <summary>
    /// Upper bound on the trimmed length of every display text, each diagnostic included. Longer
    /// text is rejected and stored as empty, never truncated.
    /// </summary>
    private const int MaximumDisplayTextLength = 512;

    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Probe Result Present")]
    public bool ProbeResultPresent { get; init; }

    [Display(Name = "Probe Succeeded")]
    public bool ProbeSucceeded { get; init; }

    [Display(Name = "Driver Loaded")]
    public bool DriverLoaded { get; init; }

    [Display(Name = "Device Count")]
    public int DeviceCount { get; init; }

    [Display(Name = "Selected Device Ordinal")]
    public int SelectedDeviceOrdinal { get; init; } = -1;

    [Display(Name = "Device Name")]
    public string DeviceName { get; init; } = string.Empty;

    [Display(Name = "Backend Name")]
    public string BackendName { get; init; } = "CUDA Driver";

    [Display(Name = "Compute Capability Major")]
    public int ComputeCapabilityMajor { get; init; }

    [Display(Name = "Compute Capability Minor")]
    public int ComputeCapabilityMinor { get; init; }

    [Display(Name = "Device Memory Bytes")]
    public long? DeviceMemoryBytes { get; init; }

    [Display(Name = "Allocation Byte Count")]
    public int AllocationByteCount { get; init; }

    [Display(Name = "Target Requirement Present")]
    public bool TargetRequirementPresent { get; init; }

    [Display(Name = "Target Device Name Contains")]
    public string TargetDeviceNameContains { get; init; } = string.Empty;

    [Display(Name = "Target Compute Capability Major")]
    public int TargetComputeCapabilityMajor { get; init; }

    [Display(Name = "Target Compute Capability Minor")]
    public int TargetComputeCapabilityMinor { get; init; }

    [Display(Name = "Target Device Matched")]
    public bool TargetDeviceMatched { get; init; }

    [Display(Name = "Proof")]
    public string Proof { get; init; } = string.Empty;

    [Display(Name = "Failure Reason")]
    public string FailureReason { get; init; } = string.Empty;

    /// <summary>
    /// Expression-bodied, so it is false for every instance whatever the probe outcome, and no
    /// initializer can set it.
    /// </summary>
    [Display(Name = "GGUF GPU Inference Claim Allowed")]
    public bool GgufGpuInferenceClaimAllowed => false;

    [Display(Name = "Runtime GPU Device Use Evidence Allowed")]
    public bool RuntimeGpuDeviceUseEvidenceAllowed => false;

    [Display(Name = "Actual GPU Execution Evidence Present")]
    public bool ActualGpuExecutionEvidencePresent => false;

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Bad input never throws: each out-of-range argument adds a finding, clears accepted and is
    /// later clamped, so deviceCount -3 is stored as 0 with IsAccepted false. Every finding Create
    /// writes starts with findingPrefix; diagnostics are passed through unprefixed.
    /// </summary>
    public static LocalCudaProbeDiagnosticEvidence Create(
        bool probeResultPresent,
        bool probeSucceeded,
        bool driverLoaded,
        int deviceCount,
        int selectedDeviceOrdinal,
        string deviceName,
        int computeCapabilityMajor,
        int computeCapabilityMinor,
        long? deviceMemoryBytes,
        int allocationByteCount,
        string proof,
        string failureReason,
        IReadOnlyList<string> diagnostics,
        string findingPrefix,
        string? targetDeviceNameContains = null,
        int targetComputeCapabilityMajor = 0,
        int targetComputeCapabilityMinor = 0)
    {
        // This first finding is added unconditionally, so Findings is never empty.
        var findings = new List<string>
        {
            findingPrefix + ": CUDA driver probe diagnostics are machine-local diagnostics and are not GGUF inference evidence."
        };
        var accepted = true;

        if (!probeResultPresent)
        {
            accepted = false;
            findings.Add(findingPrefix + ": CUDA driver probe result is required for CUDA probe diagnostics.");
        }

        if (deviceCount < 0)
        {
            accepted = false;
            findings.Add(findingPrefix + ": CUDA device count must be zero or greater.");
        }

        if (selectedDeviceOrdinal < -1)
        {
            accepted = false;
            findings.Add(findingPrefix + ": selected CUDA device ordinal must be -1 or greater.");
        }

        if (allocationByteCount < 0)
        {
            accepted = false;
            findings.Add(findingPrefix + ": CUDA probe allocation byte count must be zero or greater.");
        }

        // The `is < 0` pattern is false for null, so an unknown memory size is allowed and stays
        // null in the record.
        if (deviceMemoryBytes is < 0)
        {
            accepted = false;
            findings.Add(findingPrefix + ": CUDA device memory byte count must be zero or greater.");
        }

        // Negative targets are flagged here and then clamped to 0 before matching, so they act as
        // no compute requirement.
        if (targetComputeCapabilityMajor < 0 || targetComputeCapabilityMinor < 0)
        {
            accepted = false;
            findings.Add(findingPrefix + ": CUDA target compute capability must be zero or greater.");
        }

        // These calls may clear accepted, and they all run before targetDeviceMatched is computed,
        // so an over-long or malformed text also prevents a target match. A rejected device name
        // becomes empty.
        var normalizedDeviceName = NormalizeDisplayText(deviceName, "DeviceName", findingPrefix, findings, ref accepted);
        var normalizedProof = NormalizeDisplayText(proof, "Proof", findingPrefix, findings, ref accepted);
        var normalizedFailureReason = NormalizeDisplayText(
            failureReason,
            "FailureReason",
            findingPrefix,
            findings,
            ref accepted);
        var normalizedTargetDeviceNameContains = NormalizeDisplayText(
            targetDeviceNameContains,
            "TargetDeviceNameContains",
            findingPrefix,
            findings,
            ref accepted);
        var normalizedDiagnostics = NormalizeDiagnostics(diagnostics, findingPrefix, findings, ref accepted);
        var targetMajor = Math.Max(0, targetComputeCapabilityMajor);
        var targetMinor = Math.Max(0, targetComputeCapabilityMinor);
        // A target counts only if the name filter is non-blank or a target component is above
        // zero; 0.0 with no name means no requirement.
        var targetRequirementPresent = !string.IsNullOrWhiteSpace(normalizedTargetDeviceNameContains) ||
                                       targetMajor > 0 ||
                                       targetMinor > 0;
        // A blank filter matches any name; otherwise this is an ordinal case-insensitive substring
        // test, so filter "device-a" matches "Vendor DEVICE-A 24GB".
        var targetNameMatched = string.IsNullOrWhiteSpace(normalizedTargetDeviceNameContains) ||
                                normalizedDeviceName.Contains(
                                    normalizedTargetDeviceNameContains,
                                    StringComparison.OrdinalIgnoreCase);
        // Compares major first, then minor. Target 8.6 matches device 9.0 and 8.6 but not 8.0.
        var targetComputeMatched = computeCapabilityMajor > targetMajor ||
                                   (computeCapabilityMajor == targetMajor && computeCapabilityMinor >= targetMinor);
        // Needs accepted as it stands here, so any earlier finding forces a mismatch even when
        // name and capability agree.
        var targetDeviceMatched = accepted && probeSucceeded && targetRequirementPresent && targetNameMatched && targetComputeMatched;
        // A mismatch rejects only a successful probe; a failed probe with a target keeps its
        // acceptance. An already rejected successful probe gets this finding as well.
        if (targetRequirementPresent && probeSucceeded && !targetDeviceMatched)
        {
            accepted = false;
            findings.Add(findingPrefix + ": CUDA selected device did not match the diagnostic target requirement.");
        }

        // Exactly one closing summary is chosen, and only while still accepted: target matched,
        // plain success, driver missing, or failed probe, in that order. Rejected records get no
        // summary finding.
        if (accepted && targetDeviceMatched)
        {
            findings.Add(findingPrefix + ": CUDA diagnostic target requirement matched the selected device.");
            findings.Add(
                findingPrefix + ": CUDA driver probe succeeded as bounded driver memory-operation evidence only.");
        }
        else if (accepted && probeSucceeded)
        {
            findings.Add(findingPrefix + ": CUDA driver probe succeeded as bounded driver memory-operation evidence only.");
        }
        else if (accepted && !driverLoaded)
        {
            findings.Add(findingPrefix + ": CUDA driver was not available; no-GPU systems remain compatible.");
        }
        else if (accepted)
        {
            findings.Add(findingPrefix + ": CUDA driver probe did not pass; no runtime GPU execution claim is allowed.");
        }

        // Stored numbers are clamped to the ranges checked above, so the record holds in-range
        // values even when IsAccepted is false. Findings puts Create's own findings before the
        // diagnostics and removes ordinal duplicates, keeping the first occurrence.
        return new LocalCudaProbeDiagnosticEvidence
        {
            IsAccepted = accepted,
            ProbeResultPresent = probeResultPresent,
            ProbeSucceeded = probeSucceeded,
            DriverLoaded = driverLoaded,
            DeviceCount = Math.Max(0, deviceCount),
            SelectedDeviceOrdinal = Math.Max(-1, selectedDeviceOrdinal),
            DeviceName = normalizedDeviceName,
            ComputeCapabilityMajor = Math.Max(0, computeCapabilityMajor),
            ComputeCapabilityMinor = Math.Max(0, computeCapabilityMinor),
            DeviceMemoryBytes = deviceMemoryBytes is < 0 ? 0 : deviceMemoryBytes,
            AllocationByteCount = Math.Max(0, allocationByteCount),
            TargetRequirementPresent = targetRequirementPresent,
            TargetDeviceNameContains = normalizedTargetDeviceNameContains,
            TargetComputeCapabilityMajor = targetMajor,
            TargetComputeCapabilityMinor = targetMinor,
            TargetDeviceMatched = targetDeviceMatched,
            Proof = normalizedProof,
            FailureReason = normalizedFailureReason,
            Findings = findings.Concat(normalizedDiagnostics).Distinct(StringComparer.Ordinal).ToList()
        };
    }

    /// <summary>
    /// Accepted and succeeded gives Pass/Info, accepted but not succeeded gives Warning/Low, and
    /// any rejected record gives Warning/Medium whatever the probe did. observedUtc is passed
    /// through unchanged.
    /// </summary>
    public DiagnosticCheck ToDiagnosticCheck(DateTimeOffset observedUtc)
    {
        var status = ProbeSucceeded ? DiagnosticCheckStatus.Pass : DiagnosticCheckStatus.Warning;
        var severity = ProbeSucceeded ? DiagnosticCheckSeverity.Info : DiagnosticCheckSeverity.Low;
        if (!IsAccepted)
        {
            status = DiagnosticCheckStatus.Warning;
            severity = DiagnosticCheckSeverity.Medium;
        }

        var summary = ProbeSucceeded
            ? "CUDA driver probe passed as diagnostic evidence only; no GGUF GPU inference claim is made."
            : "CUDA driver probe did not produce GPU inference evidence; CPU and no-GPU execution remain compatible.";

        // Built with invariant culture, so output does not vary by locale, for example "CUDA
        // Driver; device=Device-A; ordinal=0; compute=8.6; inferenceClaimAllowed=false". The
        // failure form prints the bool as "True" or "False", as in "driverLoaded=False;
        // deviceCount=0; inferenceClaimAllowed=false".
        var evidence = ProbeSucceeded
            ? BackendName +
              "; device=" + DeviceName +
              "; ordinal=" + SelectedDeviceOrdinal.ToString(CultureInfo.InvariantCulture) +
              "; compute=" + ComputeCapabilityMajor.ToString(CultureInfo.InvariantCulture) + "." +
              ComputeCapabilityMinor.ToString(CultureInfo.InvariantCulture) +
              "; inferenceClaimAllowed=false"
            : "driverLoaded=" + DriverLoaded.ToString(CultureInfo.InvariantCulture) +
              "; deviceCount=" + DeviceCount.ToString(CultureInfo.InvariantCulture) +
              "; inferenceClaimAllowed=false";

        return new DiagnosticCheck
        {
            CheckKey = "cuda-driver-probe-diagnostics",
            Title = "Runtime: CUDA driver probe diagnostics",
            Status = status,
            Severity = severity,
            Summary = summary,
            Evidence = evidence,
            ObservedUtc = observedUtc
        };
    }

    /// <summary>
    /// Null or empty input yields an empty list with no finding. Each entry is checked as field
    /// "Diagnostic": a rejected entry adds a finding, clears accepted and is dropped, and blank
    /// entries are dropped silently. Survivors are deduplicated ordinally.
    /// </summary>
    private static IReadOnlyList<string> NormalizeDiagnostics(
        IReadOnlyList<string>? diagnostics,
        string findingPrefix,
        List<string> findings,
        ref bool accepted)
    {
        if (diagnostics is null || diagnostics.Count == 0)
        {
            return Array.Empty<string>();
        }

        var normalized = new List<string>();
        foreach (var diagnostic in diagnostics)
        {
            var value = NormalizeDisplayText(diagnostic, "Diagnostic", findingPrefix, findings, ref accepted);
            if (!string.IsNullOrWhiteSpace(value))
            {
                normalized.Add(value);
            }
        }

        return normalized.Distinct(StringComparer.Ordinal).ToList();
    }

    /// <summary>
    /// Null or whitespace returns empty with no finding. Otherwise it returns the trimmed text, or
    /// empty after the first problem found, so each value adds at most one finding.
    /// </summary>
    private static string NormalizeDisplayText(
        string? value,
        string fieldName,
        string findingPrefix,
        List<string> findings,
        ref bool accepted)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var trimmed = value.Trim();
        // Length counts UTF-16 code units after trimming, so a surrogate pair counts as two and a
        // 513-unit string is rejected.
        if (trimmed.Length > MaximumDisplayTextLength)
        {
            accepted = false;
            findings.Add(findingPrefix + ": " + fieldName + " exceeds the display-safe text limit.");
            return string.Empty;
        }

        for (var index = 0; index < trimmed.Length; index++)
        {
            // Checks the characters at index and index+1, so a lone high surrogate, or a low
            // surrogate reached on its own, is reported as malformed.
            var isSurrogatePair = char.IsSurrogatePair(trimmed, index);
            if (char.IsSurrogate(trimmed[index]) && !isSurrogatePair)
            {
                accepted = false;
                findings.Add(findingPrefix + ": " + fieldName + " contains malformed UTF-16.");
                return string.Empty;
            }

            // For a valid pair this reads the whole code point. Rejected categories include tab,
            // line feed, Unicode line and paragraph separators, and invisible format characters
            // such as zero-width joiners.
            var category = CharUnicodeInfo.GetUnicodeCategory(trimmed, index);
            if (category is UnicodeCategory.LineSeparator or UnicodeCategory.ParagraphSeparator or
                UnicodeCategory.Control or UnicodeCategory.Format)
            {
                accepted = false;
                findings.Add(findingPrefix + ": " + fieldName + " contains a non-display-safe character.");
                return string.Empty;
            }

            // Skips the low half of a pair already classified with its high half, so it is not
            // checked again as a lone surrogate.
            index += isSurrogatePair ? 1 : 0;
        }

        return trimmed;
    }
}
