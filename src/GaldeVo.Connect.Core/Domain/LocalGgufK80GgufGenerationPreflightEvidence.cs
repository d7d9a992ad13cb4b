using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Captures the fail-closed preflight evidence that must exist before the Windows
/// Tesla K80 GGUF integration harness is allowed to spawn the worker process.
/// </summary>
/// <remarks>
/// This type is safe to construct in normal tests. It does not launch worker
/// processes, allocate model sessions, read model artifacts, or execute inference.
/// It only records whether explicit GPU/K80/GGUF proof prerequisites are present.
/// </remarks>
public sealed record LocalGgufK80GgufGenerationPreflightEvidence
{
    /// <summary>
    /// Gets the preflight state.
    /// </summary>
    [Display(Name = "State")]
    public LocalGgufSmokeTestEvidenceState State { get; init; } = LocalGgufSmokeTestEvidenceState.Pending;

    /// <summary>
    /// Gets a value indicating whether accepted K80 GGUF generation proof evidence was recorded.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted => State == LocalGgufSmokeTestEvidenceState.Passed;

    /// <summary>
    /// Gets a value indicating whether explicit integration tests were enabled by process environment.
    /// </summary>
    [Display(Name = "Integration Enabled")]
    public bool IntegrationEnabled { get; init; }

    /// <summary>
    /// Gets a value indicating whether the host operating system is Windows.
    /// </summary>
    [Display(Name = "Windows Supported")]
    public bool WindowsSupported { get; init; }

    /// <summary>
    /// Gets a value indicating whether the built worker executable is present.
    /// </summary>
    [Display(Name = "Worker Executable Present")]
    public bool WorkerExecutablePresent { get; init; }

    /// <summary>
    /// Gets a value indicating whether the local model fixture is present.
    /// </summary>
    [Display(Name = "Model Fixture Present")]
    public bool ModelFixturePresent { get; init; }

    /// <summary>
    /// Gets a value indicating whether reviewed GPU generation readiness evidence was supplied.
    /// </summary>
    [Display(Name = "GPU Generation Readiness Present")]
    public bool GpuGenerationReadinessPresent { get; init; }

    /// <summary>
    /// Gets a value indicating whether GPU generation readiness allowed worker process launch handoff.
    /// </summary>
    [Display(Name = "GPU Generation Handoff Allowed")]
    public bool GpuGenerationHandoffAllowed { get; init; }

    /// <summary>
    /// Gets a value indicating whether accepted native package-lane readiness evidence was recorded for generation launch.
    /// </summary>
    [Display(Name = "Native Package Lane Readiness Accepted")]
    public bool NativePackageLaneReadinessAccepted { get; init; }

    /// <summary>
    /// Gets the count of accepted native package lanes that fed this generation launch gate.
    /// </summary>
    [Display(Name = "Native Package Lane Readiness Accepted Count")]
    public int NativePackageLaneReadinessAcceptedCount { get; init; }

    /// <summary>
    /// Gets a value indicating whether accepted Tesla K80 package-lane proof evidence was recorded for generation launch.
    /// </summary>
    [Display(Name = "K80 Package Lane Readiness Accepted")]
    public bool K80PackageLaneReadinessAccepted { get; init; }

    /// <summary>
    /// Gets the accepted Tesla K80 package-lane readiness state that fed this generation launch gate.
    /// </summary>
    [Display(Name = "K80 Package Lane Readiness State")]
    public string K80PackageLaneReadinessState { get; init; } = "missing";

    /// <summary>
    /// Gets the Tesla K80 package-lane proof receipt identity that fed this generation launch gate.
    /// </summary>
    [Display(Name = "K80 Package Lane Proof Receipt Identity")]
    public string K80PackageLaneProofReceiptIdentity { get; init; } = string.Empty;

    /// <summary>
    /// Gets the Tesla K80 package-lane evidence identity that fed this generation launch gate.
    /// </summary>
    [Display(Name = "K80 Package Lane Evidence Identity")]
    public string K80PackageLaneEvidenceIdentity { get; init; } = string.Empty;

    /// <summary>
    /// Gets the exact native generation binary candidate identity text accepted from the Tesla K80 package-lane handoff.
    /// </summary>
    [Display(Name = "K80 Package Lane Generation Binary Candidate Identity Text")]
    public string K80PackageLaneGenerationBinaryCandidateIdentityText { get; init; } = string.Empty;

    /// <summary>
    /// Gets the Tesla K80 native generation binary file name accepted for worker launch handoff.
    /// </summary>
    [Display(Name = "K80 Expected Native Generation Binary File Name")]
    public string K80ExpectedNativeGenerationBinaryFileName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the Tesla K80 proof receipt file name required for worker launch handoff.
    /// </summary>
    [Display(Name = "K80 Expected Proof Receipt File Name")]
    public string K80ExpectedProofReceiptFileName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the Tesla K80 generation execution artifact file name required for worker launch handoff.
    /// </summary>
    [Display(Name = "K80 Expected Generation Execution Artifact File Name")]
    public string K80ExpectedGenerationExecutionArtifactFileName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the module and supported-role contract affected by this evidence.
    /// </summary>
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Explicit Tesla K80 GGUF Generation Proof";

    /// <summary>
    /// Gets the non-secret findings explaining why the preflight state was produced.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// Creates K80 GGUF generation preflight evidence from explicit, already-discovered inputs.
    /// </summary>
    /// <param name="integrationEnabled">
    /// Whether <c>GALDEVO_RUN_CUDA_K80_GGUF_INTEGRATION</c> is set to the exact value <c>1</c>.
    /// </param>
    /// <param name="windowsSupported">Whether the host operating system is Windows.</param>
    /// <param name="workerExecutablePresent">Whether the built GGUF worker executable is present.</param>
    /// <param name="modelFixturePresent">Whether the local GGUF model fixture is present.</param>
    /// <param name="gpuGenerationReadiness">
    /// Supplied GPU generation readiness evidence. There is no default inventory lookup.
    /// </param>
    /// <param name="findingPrefix">Non-secret finding prefix supplied by the caller.</param>
    public static LocalGgufK80GgufGenerationPreflightEvidence Create(
        bool integrationEnabled,
        bool windowsSupported,
        bool workerExecutablePresent,
        bool modelFixturePresent,
        LocalModelRuntimeGpuGenerationReadinessEvidence? gpuGenerationReadiness,
        string findingPrefix)
    {
        var findings = new List<string>();
        var hasFail = false;

        if (!integrationEnabled)
        {
            findings.Add(findingPrefix + ": explicit K80 GGUF generation proof waits for GALDEVO_RUN_CUDA_K80_GGUF_INTEGRATION=1.");
            return CreateResult(LocalGgufSmokeTestEvidenceState.Pending, integrationEnabled, windowsSupported, workerExecutablePresent, modelFixturePresent, gpuGenerationReadiness, findings);
        }

        if (!windowsSupported)
        {
            findings.Add(findingPrefix + ": Windows host support is required before this K80 GGUF generation proof can launch.");
            hasFail = true;
        }

        if (!workerExecutablePresent)
        {
            findings.Add(findingPrefix + ": built GGUF worker output is required before worker process launch.");
            hasFail = true;
        }

        if (!modelFixturePresent)
        {
            findings.Add(findingPrefix + ": local GGUF fixture model is required before model session allocation.");
            hasFail = true;
        }

        if (gpuGenerationReadiness is null)
        {
            findings.Add(findingPrefix + ": reviewed GPU generation readiness evidence is required before worker process launch, model session allocation, prompt tokenization, or inference.");
            hasFail = true;
        }
        else
        {
            if (!gpuGenerationReadiness.PackageLaneReadinessAccepted)
            {
                findings.Add(findingPrefix + ": accepted native package lane readiness is required before worker process launch, model session allocation, prompt tokenization, or inference.");
                hasFail = true;
            }

            if (!gpuGenerationReadiness.TeslaK80PackageLaneReadinessAccepted)
            {
                findings.Add(findingPrefix + ": accepted Tesla K80 package lane readiness is required before worker process launch, model session allocation, prompt tokenization, or inference.");
                hasFail = true;
            }

            if (!gpuGenerationReadiness.GpuGenerationHandoffAllowed)
            {
                findings.Add(findingPrefix + ": GPU generation handoff readiness must pass before worker process launch.");
                hasFail = true;
            }

            if (hasFail)
            {
                findings.AddRange(gpuGenerationReadiness.Findings);
            }
        }

        if (!hasFail)
        {
            findings.Add(findingPrefix + ": explicit K80 GGUF generation preflight passed.");
        }

        return CreateResult(
            hasFail ? LocalGgufSmokeTestEvidenceState.Blocked : LocalGgufSmokeTestEvidenceState.Passed,
            integrationEnabled,
            windowsSupported,
            workerExecutablePresent,
            modelFixturePresent,
            gpuGenerationReadiness,
            findings);
    }

    /// <summary>
    /// Creates one evidence result from discovered fixture, executable, and policy state.
    /// </summary>
    private static LocalGgufK80GgufGenerationPreflightEvidence CreateResult(
        LocalGgufSmokeTestEvidenceState state,
        bool integrationEnabled,
        bool windowsSupported,
        bool workerExecutablePresent,
        bool modelFixturePresent,
        LocalModelRuntimeGpuGenerationReadinessEvidence? gpuGenerationReadiness,
        IReadOnlyList<string> findings)
    {
        return new LocalGgufK80GgufGenerationPreflightEvidence
        {
            State = state,
            IntegrationEnabled = integrationEnabled,
            WindowsSupported = windowsSupported,
            WorkerExecutablePresent = workerExecutablePresent,
            ModelFixturePresent = modelFixturePresent,
            GpuGenerationReadinessPresent = gpuGenerationReadiness is not null,
            GpuGenerationHandoffAllowed = gpuGenerationReadiness?.GpuGenerationHandoffAllowed == true,
            NativePackageLaneReadinessAccepted = gpuGenerationReadiness?.PackageLaneReadinessAccepted == true,
            NativePackageLaneReadinessAcceptedCount = gpuGenerationReadiness?.PackageLaneReadinessAcceptedNativeAssetPackageLaneCount ?? 0,
            K80PackageLaneReadinessAccepted = gpuGenerationReadiness?.TeslaK80PackageLaneReadinessAccepted == true,
            K80PackageLaneReadinessState = gpuGenerationReadiness?.TeslaK80PackageLaneReadinessState ?? "missing",
            K80PackageLaneProofReceiptIdentity = gpuGenerationReadiness?.TeslaK80PackageLaneProofReceiptIdentity ?? string.Empty,
            K80PackageLaneEvidenceIdentity = gpuGenerationReadiness?.TeslaK80PackageLaneEvidenceIdentity ?? string.Empty,
            K80PackageLaneGenerationBinaryCandidateIdentityText = gpuGenerationReadiness?.TeslaK80PackageLaneGenerationBinaryCandidateIdentityText ?? string.Empty,
            K80ExpectedNativeGenerationBinaryFileName = gpuGenerationReadiness?.TeslaK80ExpectedNativeGenerationBinaryFileName ?? string.Empty,
            K80ExpectedProofReceiptFileName = gpuGenerationReadiness?.TeslaK80ExpectedProofReceiptFileName ?? string.Empty,
            K80ExpectedGenerationExecutionArtifactFileName = gpuGenerationReadiness?.TeslaK80ExpectedGenerationExecutionArtifactFileName ?? string.Empty,
            Findings = findings.Where(static finding => !string.IsNullOrWhiteSpace(finding)).Distinct(StringComparer.Ordinal).ToList()
        };
    }
}
