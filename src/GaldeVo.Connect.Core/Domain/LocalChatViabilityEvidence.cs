/*
 * Decides whether a local chat turn may be handed to a worker by running a fixed series of checks
 * over four inputs: the chat boundary, runtime readiness, model selection and prompt assembly.
 * Every check that fails adds its own finding, so one call can report several problems at once.
 * Any finding makes the result not viable and carries those findings. With no findings, the result
 * is viable and carries a single pass message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalChatViabilityEvidence
{
    [Display(Name = "Is Viable For Worker")]
    public bool IsViableForWorker { get; init; }

    [Display(Name = "Requires No Op")]
    public bool RequiresNoOp => !IsViableForWorker;

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// All four arguments are required. The checks do not return early, so the order in which
    /// findings are added follows the order of the checks below.
    /// </summary>
    public static LocalChatViabilityEvidence Create(
        LocalChatBoundary boundary,
        LocalModelRuntimeReadiness readiness,
        LocalChatModelSelectionEvidence modelSelection,
        LocalChatPromptAssembly promptAssembly)
    {
        ArgumentNullException.ThrowIfNull(boundary);
        ArgumentNullException.ThrowIfNull(readiness);
        ArgumentNullException.ThrowIfNull(modelSelection);
        ArgumentNullException.ThrowIfNull(promptAssembly);

        var findings = new List<string>();

        // Fails if any single boundary flag is on. All six flags share one finding, so the text
        // does not say which flag tripped.
        if (boundary.PromptEgressEnabledByDefault ||
            boundary.WebsitePromptIntakeAllowed ||
            boundary.ProviderApisAllowed ||
            boundary.CommandExecutionAllowed ||
            boundary.NetworkAccessAllowed ||
            boundary.TelemetryEnabledByDefault)
        {
            findings.Add("Required For Chat Viability: local chat boundary must keep prompt egress, website prompt intake, provider APIs, command execution, network access, and telemetry disabled.");
        }

        // Reads the boundary nested inside readiness, which is separate from the chat boundary
        // checked above.
        if (readiness.Boundary.RuntimeStartEnabledByDefault ||
            readiness.Boundary.LocalApiEnabledByDefault ||
            readiness.Boundary.NetworkAccessAllowed ||
            readiness.Boundary.WebsiteRuntimeAllowed ||
            readiness.Boundary.TelemetryEnabledByDefault ||
            readiness.Boundary.UnverifiedModelExecutionAllowed)
        {
            findings.Add("Required For Runtime Boundary Viability: runtime start by default, local API by default, network access, website runtime, telemetry by default, and unverified execution must stay disabled.");
        }

        // Both conditions must hold. For example, gate ReadyForWorker with RuntimeExecutionAllowed
        // false still adds this finding.
        if (readiness.GateState != LocalModelRuntimeGateState.ReadyForWorker || !readiness.RuntimeExecutionAllowed)
        {
            findings.Add("Required For Runtime Viability: readiness gate must be ReadyForWorker and runtimeExecutionAllowed must be true.");
        }

        if (!modelSelection.TurnMayUseActiveModel)
        {
            findings.Add("Required For Model Selection Viability: requested model must match the verified active runtime model or defer to the active model without stale selection.");
        }

        // A whitespace-only worker contract counts as missing, the same as null or empty.
        if (!readiness.WorkerEngineAvailable || string.IsNullOrWhiteSpace(readiness.WorkerContract))
        {
            findings.Add("Required For Worker Engine Viability: worker engine must be available with a local worker contract.");
        }

        // Only the two kinds listed in IsRunnableRuntimeKind pass; every other runtime kind value
        // adds a finding.
        if (!IsRunnableRuntimeKind(readiness.RuntimeKind))
        {
            findings.Add("Required For Runtime Kind Viability: runtime kind must be GGUF chat/instruct or ONNX portable inference.");
        }

        // PlanningOnly and GpuRequiredNotSatisfied modes fail even when BlocksRuntimeReadiness is
        // false.
        if (readiness.RuntimeOffloadPlan.BlocksRuntimeReadiness ||
            readiness.RuntimeOffloadPlan.Mode is LocalModelRuntimeOffloadMode.GpuRequiredNotSatisfied or LocalModelRuntimeOffloadMode.PlanningOnly)
        {
            findings.Add("Required For Runtime Offload Viability: offload plan must not block runtime readiness.");
        }

        // Catches a plan that asks for a GPU but would still let the work fall back to the CPU.
        if (readiness.RuntimeOffloadPlan.Preference == LocalModelRuntimeOffloadPreference.GpuRequired &&
            readiness.RuntimeOffloadPlan.CpuFallbackAllowed)
        {
            findings.Add("Required For GPU-Required Viability: GPU-required handoff must not allow CPU fallback.");
        }

        // These two checks together mean an enabled API needs Disabled, NamedPipe or
        // Loopback127001, and a disabled API needs Disabled.
        if (readiness.LocalApiEnabled && !IsAcceptedLocalApiBinding(readiness.LocalApiBinding))
        {
            findings.Add("Required For Local API Viability: local API binding must stay disabled, named-pipe, or loopback-only after explicit readiness approval.");
        }

        if (!readiness.LocalApiEnabled && readiness.LocalApiBinding != LocalModelLocalApiBinding.Disabled)
        {
            findings.Add("Required For Local API Viability: local API binding must be Disabled when localApiEnabled is false.");
        }

        // Checks one flag from readiness and five from prompt assembly, and reports all of them
        // under a single memory authority finding.
        if (readiness.MemoryCanOverridePolicy ||
            promptAssembly.MemoryCanOverridePolicy ||
            promptAssembly.CommandExecutionAllowed ||
            promptAssembly.NetworkAccessAllowed ||
            promptAssembly.ProviderApisAllowed ||
            promptAssembly.WebsitePromptIntakeAllowed)
        {
            findings.Add("Required For Memory Authority Viability: runtime readiness and prompt assembly must not allow memory policy override, command execution, network access, provider APIs, or website prompt intake.");
        }

        // The flags are derived from the prompt's runtime context. If they grant any authority,
        // the flags object writes the denial text itself, using the prefix passed in here.
        var solveliaAuthority = LocalSolveliaRuntimeAuthorityFlags.FromContext(promptAssembly.SolveliaRuntimeContext);
        if (solveliaAuthority.GrantsAuthority)
        {
            findings.Add(solveliaAuthority.CreateDeniedAuthorityFinding("Required For SOLVELIA Runtime Context Viability"));
        }

        // Runs only when a loaded profile and the long-term wiki are both present. It adds the
        // context evidence's own findings.
        if (promptAssembly.SolveliaRuntimeContext.LoadedSolveliaProfilePresent &&
            promptAssembly.LongTermWikiIncluded)
        {
            // protocolObjectPresent is passed as true, and the nested evidence's findings are
            // copied in with the same prefix as the authority check above.
            findings.AddRange(LocalSolveliaRuntimeContextEvidence.Create(
                promptAssembly.SolveliaRuntimeContext,
                protocolObjectPresent: true,
                findingPrefix: "Required For SOLVELIA Runtime Context Viability").Findings);
        }

        // The failing result keeps every finding in the order it was added. Callers can tell pass
        // from fail through IsViableForWorker, not by whether Findings is empty.
        if (findings.Count > 0)
        {
            return new LocalChatViabilityEvidence
            {
                IsViableForWorker = false,
                Findings = findings
            };
        }

        // On success Findings is not empty: it holds exactly one pass message.
        return new LocalChatViabilityEvidence
        {
            IsViableForWorker = true,
            Findings = ["Chat viability passed: verified runtime, model selection, closed memory authority, local boundary, and offload evidence fit before worker envelope creation."]
        };
    }

    /// <summary>
    /// The two accepted kinds match the wording of the runtime kind finding above.
    /// </summary>
    private static bool IsRunnableRuntimeKind(LocalModelRuntimeKind runtimeKind)
    {
        return runtimeKind is LocalModelRuntimeKind.GgufChatInstruct or LocalModelRuntimeKind.OnnxPortableInference;
    }

    /// <summary>
    /// Disabled is accepted here too, so an enabled API with a Disabled binding passes this helper.
    /// </summary>
    private static bool IsAcceptedLocalApiBinding(LocalModelLocalApiBinding binding)
    {
        return binding is LocalModelLocalApiBinding.Disabled
            or LocalModelLocalApiBinding.NamedPipe
            or LocalModelLocalApiBinding.Loopback127001;
    }
}
