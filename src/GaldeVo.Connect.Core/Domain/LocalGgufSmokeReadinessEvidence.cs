/*
 * Builds an immutable readiness record for a GGUF smoke run from two sources: the runtime gate's
 * readiness and the worker package's readiness. Create validates its inputs and decides runtime
 * readiness from four runtime checks. It passes the engine status and contract to
 * LocalGgufWorkerPackageReadinessEvidence.Create and copies that result's two flags up to this
 * record. Findings list a source line first, then either one acceptance line or one line for each
 * failed runtime check, and finally the package findings.
 */
using System;
using System.Collections.Generic;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalGgufSmokeReadinessEvidence
{
    public string WorkerContract { get; init; } = string.Empty;

    public bool RuntimeReady { get; init; }

    public bool EnginePackageReady { get; init; }

    public bool EngineAuthorityClosed { get; init; }

    public LocalGgufWorkerPackageReadinessEvidence WorkerPackageReadiness { get; init; } = new();

    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    public static LocalGgufSmokeReadinessEvidence Create(
        LocalModelRuntimeReadiness runtime,
        LocalModelWorkerEngineStatus engine,
        string workerContract)
    {
        ArgumentNullException.ThrowIfNull(runtime);
        ArgumentNullException.ThrowIfNull(engine);
        // A null, empty or whitespace-only contract throws here. The contract is otherwise used
        // exactly as given, with no trimming.
        if (string.IsNullOrWhiteSpace(workerContract))
        {
            throw new ArgumentException(
                "GGUF smoke readiness worker contract is required.",
                nameof(workerContract));
        }

        // The comparison is ordinal, so it is case-sensitive and exact. For example, "gguf-v1"
        // does not match "GGUF-v1", which leaves RuntimeReady false.
        var runtimeContractMatches = string.Equals(
            runtime.WorkerContract,
            workerContract,
            StringComparison.Ordinal);
        var workerPackageReadiness = LocalGgufWorkerPackageReadinessEvidence.Create(
            engine,
            workerContract);
        // All four conditions must hold. If any one is false, RuntimeReady is false and
        // AddRuntimeBlockers runs, so the findings name every failing condition.
        var runtimeReady = runtime.GateState == LocalModelRuntimeGateState.ReadyForWorker
            && runtime.RuntimeExecutionAllowed
            && runtimeContractMatches
            && runtime.WorkerEngineAvailable;

        return new LocalGgufSmokeReadinessEvidence
        {
            WorkerContract = workerContract,
            RuntimeReady = runtimeReady,
            EnginePackageReady = workerPackageReadiness.EnginePackageReady,
            EngineAuthorityClosed = workerPackageReadiness.EngineAuthorityClosed,
            WorkerPackageReadiness = workerPackageReadiness,
            Findings = CreateFindings(
                runtime,
                workerContract,
                runtimeContractMatches,
                runtimeReady,
                workerPackageReadiness)
        };
    }

    private static IReadOnlyList<string> CreateFindings(
        LocalModelRuntimeReadiness runtime,
        string workerContract,
        bool runtimeContractMatches,
        bool runtimeReady,
        LocalGgufWorkerPackageReadinessEvidence workerPackageReadiness)
    {
        var findings = new List<string>
        {
            "GGUF smoke readiness source: active model runtime readiness and verified worker package status.",
        };

        // Exactly one acceptance line is added when runtime readiness holds. Otherwise blocker
        // lines are added instead, never both.
        if (runtimeReady)
        {
            findings.Add("Runtime readiness accepted for required GGUF worker contract.");
        }
        else
        {
            AddRuntimeBlockers(findings, runtime, workerContract, runtimeContractMatches);
        }

        findings.AddRange(workerPackageReadiness.Findings);
        return findings;
    }

    /// <summary>
    /// Each check here mirrors one term of the runtimeReady conjunction and adds its own line.
    /// Several blockers can appear together, and at least one always appears because this runs only
    /// when the conjunction is false.
    /// </summary>
    private static void AddRuntimeBlockers(
        List<string> findings,
        LocalModelRuntimeReadiness runtime,
        string workerContract,
        bool runtimeContractMatches)
    {
        if (runtime.GateState != LocalModelRuntimeGateState.ReadyForWorker)
        {
            findings.Add(
                $"Runtime readiness blocked: runtime gate state is {runtime.GateState}.");
        }

        if (!runtime.RuntimeExecutionAllowed)
        {
            findings.Add("Runtime readiness blocked: runtime execution is not allowed by the active model gate.");
        }

        if (!runtimeContractMatches)
        {
            findings.Add(
                $"Runtime readiness blocked: active worker contract does not match required contract {workerContract}.");
        }

        if (!runtime.WorkerEngineAvailable)
        {
            findings.Add("Runtime readiness blocked: verified worker engine is not available to the runtime gate.");
        }
    }
}
