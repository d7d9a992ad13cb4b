/*
 * Turns separate pieces of local GGUF smoke-test evidence into a fixed checklist with an overall
 * passed, pending or blocked verdict. It also judges whether an installed worker engine package is
 * ready. LocalGgufSmokeEvidenceChecklist.Create maps each input to one item with a state, an
 * evidence sentence, a requirement label and a flag saying whether the item gates the smoke run.
 * Only the gating items feed the overall verdict and summary.
 * LocalGgufWorkerPackageReadinessEvidence.Create checks an engine status against a required
 * contract, hash identity and closed authority flags, and lists a finding for each failed check.
 */
using System.Text.Json;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Create fills all three properties from the same item list, so for instances it returns the
/// summary sentence always matches OverallState.
/// </summary>
public sealed record LocalGgufSmokeEvidenceChecklist
{
    /// <summary>
    /// Defaults to Pending, so an instance built without Create reports pending rather than passed.
    /// </summary>
    public LocalGgufSmokeTestEvidenceState OverallState { get; init; } = LocalGgufSmokeTestEvidenceState.Pending;

    public string Summary { get; init; } = string.Empty;

    /// <summary>
    /// Create always produces eleven items in a fixed order, from the worker package through
    /// generated-text no-persistence.
    /// </summary>
    public IReadOnlyList<LocalGgufSmokeTestEvidenceItem> Items { get; init; } = Array.Empty<LocalGgufSmokeTestEvidenceItem>();

    /// <summary>
    /// The two booleans arrive as already-computed gates, while each evidence object supplies its
    /// own acceptance flag or state and, for several items, its own requirement label. Failures of
    /// package, runtime, model identity, device-use acceptance or privacy map to Blocked. Evidence
    /// not yet collected (token streaming, cancellation, installed-app identity) maps to Pending.
    /// </summary>
    public static LocalGgufSmokeEvidenceChecklist Create(
        bool enginePackageReady,
        bool runtimeReady,
        LocalGgufSmokeActiveModelEvidence activeModelEvidence,
        LocalGgufSmokeSessionEvidence smokeSessionEvidence,
        LocalDesktopAppRuntimeIdentityEvidence desktopIdentityEvidence,
        LocalModelWorkerTerminalArtifactPrivacyEvidence registryPrivacyEvidence,
        LocalModelRuntimeDeviceUseEvidence runtimeDeviceUseEvidence,
        LocalGgufActualGpuSmokeEvidence actualGpuSmokeEvidence,
        LocalGgufK80GpuSmokeEvidence k80GpuSmokeEvidence)
    {
        // Every evidence object is dereferenced unconditionally while the list is built, so null
        // is rejected up front. The two booleans need no check.
        ArgumentNullException.ThrowIfNull(activeModelEvidence);
        ArgumentNullException.ThrowIfNull(smokeSessionEvidence);
        ArgumentNullException.ThrowIfNull(desktopIdentityEvidence);
        ArgumentNullException.ThrowIfNull(registryPrivacyEvidence);
        ArgumentNullException.ThrowIfNull(runtimeDeviceUseEvidence);
        ArgumentNullException.ThrowIfNull(actualGpuSmokeEvidence);
        ArgumentNullException.ThrowIfNull(k80GpuSmokeEvidence);

        // Persistence in either the registry or a terminal record counts. For example, a clean
        // registry with TerminalRecordPromptTextPersisted true still blocks the prompt item.
        var promptTextPersisted = registryPrivacyEvidence.RegistryPromptTextPersisted || registryPrivacyEvidence.TerminalRecordPromptTextPersisted;
        var generatedTextPersisted = registryPrivacyEvidence.RegistryGeneratedTextPersisted || registryPrivacyEvidence.TerminalRecordGeneratedTextPersisted;
        // The installed-app identity and both GPU items pass blocksSmokeRun false, so they are
        // reported but never change OverallState. The device-use item gates only when its evidence
        // is not accepted. The token counts are read from LatestCompletedWithTokenOutputSession
        // only in the branch where TokenStreamingEvidencePresent is true, and they are formatted
        // with the invariant culture so the sentence does not vary with locale.
        var items = new List<LocalGgufSmokeTestEvidenceItem>
        {
            Item(
                "GGUF worker package",
                enginePackageReady ? LocalGgufSmokeTestEvidenceState.Passed : LocalGgufSmokeTestEvidenceState.Blocked,
                enginePackageReady
                    ? "Verified GGUF worker package is installed with closed network, provider API, telemetry, shell, and command-execution flags."
                    : "Verified GGUF worker package is missing or its boundary flags are not closed.",
                "Required For Local GGUF Smoke Test",
                blocksSmokeRun: true),
            Item(
                "Runtime readiness",
                runtimeReady ? LocalGgufSmokeTestEvidenceState.Passed : LocalGgufSmokeTestEvidenceState.Blocked,
                runtimeReady
                    ? "Runtime gate passed for the active verified GGUF model and worker contract."
                    : "Runtime gate has not passed for an active verified GGUF model and worker contract.",
                "Required For Local GGUF Smoke Test",
                blocksSmokeRun: true),
            Item(
                "Active GGUF model identity",
                activeModelEvidence.IsAccepted ? LocalGgufSmokeTestEvidenceState.Passed : LocalGgufSmokeTestEvidenceState.Blocked,
                activeModelEvidence.IsAccepted
                    ? "Active reviewed GGUF model identity is present with artifact SHA-256 and byte count."
                    : "Active reviewed GGUF model identity is missing or malformed.",
                activeModelEvidence.RequiredFor,
                blocksSmokeRun: true),
            Item(
                "Token streaming evidence",
                smokeSessionEvidence.TokenStreamingEvidencePresent ? LocalGgufSmokeTestEvidenceState.Passed : LocalGgufSmokeTestEvidenceState.Pending,
                smokeSessionEvidence.TokenStreamingEvidencePresent
                    ? $"A completed GGUF worker stream session recorded {smokeSessionEvidence.LatestCompletedWithTokenOutputSession.TokenEventCount.ToString(System.Globalization.CultureInfo.InvariantCulture)} token event(s) and {smokeSessionEvidence.LatestCompletedWithTokenOutputSession.StreamedContentCharacterCount.ToString(System.Globalization.CultureInfo.InvariantCulture)} streamed character(s) without generated text persistence and with current runtime/worker evidence."
                    : "Run one GGUF chat turn to completion with token output after the current runtime and worker package evidence is ready.",
                "Required For Token Streaming Smoke Evidence",
                blocksSmokeRun: true),
            Item(
                "Cancellation evidence",
                smokeSessionEvidence.CancellationEvidencePresent ? LocalGgufSmokeTestEvidenceState.Passed : LocalGgufSmokeTestEvidenceState.Pending,
                smokeSessionEvidence.CancellationEvidencePresent
                    ? "A cancelled GGUF worker stream session recorded terminal evidence without generated text persistence and with current runtime/worker evidence."
                    : "Cancel one active GGUF chat turn after the current runtime and worker package evidence is ready.",
                "Required For Cancellation Smoke Evidence",
                blocksSmokeRun: true),
            Item(
                "Installed-app identity",
                desktopIdentityEvidence.PackagedIdentityProven && desktopIdentityEvidence.RunningAsPackagedApp
                    ? LocalGgufSmokeTestEvidenceState.Passed
                    : LocalGgufSmokeTestEvidenceState.Pending,
                desktopIdentityEvidence.PackagedIdentityProven && desktopIdentityEvidence.RunningAsPackagedApp
                    ? "Windows package identity was collected from the installed GaldeVo desktop app."
                    : "Run the GGUF smoke flow from the installed GaldeVo desktop app and export the packet.",
                "Required For Installed-App UI GGUF Smoke Evidence",
                blocksSmokeRun: false),
            Item(
                "Runtime device-use claim",
                RuntimeDeviceUseState(runtimeDeviceUseEvidence),
                RuntimeDeviceUseText(runtimeDeviceUseEvidence),
                runtimeDeviceUseEvidence.RequiredFor,
                blocksSmokeRun: !runtimeDeviceUseEvidence.IsAccepted),
            Item(
                "Actual GPU runtime evidence",
                actualGpuSmokeEvidence.State,
                ActualGpuEvidenceText(actualGpuSmokeEvidence),
                actualGpuSmokeEvidence.RequiredFor,
                blocksSmokeRun: false),
            Item(
                "K80 GPU runtime evidence",
                k80GpuSmokeEvidence.State,
                K80GpuEvidenceText(k80GpuSmokeEvidence),
                k80GpuSmokeEvidence.RequiredFor,
                blocksSmokeRun: false),
            Item(
                "Prompt no-persistence",
                promptTextPersisted ? LocalGgufSmokeTestEvidenceState.Blocked : LocalGgufSmokeTestEvidenceState.Passed,
                promptTextPersisted
                    ? "Worker registry or GGUF session evidence indicates prompt text persistence."
                    : "Worker registry and GGUF session evidence do not persist prompt text.",
                "Required For Local Worker Registry Privacy",
                blocksSmokeRun: true),
            Item(
                "Generated text no-persistence",
                generatedTextPersisted ? LocalGgufSmokeTestEvidenceState.Blocked : LocalGgufSmokeTestEvidenceState.Passed,
                generatedTextPersisted
                    ? "Worker registry or GGUF session evidence indicates generated text persistence."
                    : "Worker registry and GGUF session evidence do not persist generated text.",
                "Required For Local Worker Registry Privacy",
                blocksSmokeRun: true),
        };

        // The overall state is resolved from the finished list before the summary is chosen,
        // because CreateSummary keys only off that state.
        var overallState = ResolveOverallState(items);
        return new LocalGgufSmokeEvidenceChecklist
        {
            OverallState = overallState,
            Summary = CreateSummary(overallState),
            Items = items,
        };
    }

    /// <summary>
    /// Keeps each entry in Create's list to a single call, with the blocking flag passed by name at
    /// every call site.
    /// </summary>
    private static LocalGgufSmokeTestEvidenceItem Item(
        string displayName,
        LocalGgufSmokeTestEvidenceState state,
        string evidence,
        string requiredFor,
        bool blocksSmokeRun)
    {
        return new LocalGgufSmokeTestEvidenceItem
        {
            DisplayName = displayName,
            State = state,
            Evidence = evidence,
            RequiredFor = requiredFor,
            BlocksSmokeRun = blocksSmokeRun,
        };
    }

    /// <summary>
    /// Precedence is Blocked over Pending over Passed, considering only items whose BlocksSmokeRun
    /// is true. Example: package, runtime, model and privacy items are Passed, cancellation is
    /// Pending and device-use is Blocked; the result is Blocked. If the device-use evidence were
    /// accepted, the same list would resolve to Pending.
    /// </summary>
    private static LocalGgufSmokeTestEvidenceState ResolveOverallState(IReadOnlyList<LocalGgufSmokeTestEvidenceItem> items)
    {
        var smokeItems = items.Where(item => item.BlocksSmokeRun).ToList();
        // A single blocked gating item decides the result, whatever the other items say.
        if (smokeItems.Any(item => item.State == LocalGgufSmokeTestEvidenceState.Blocked))
        {
            return LocalGgufSmokeTestEvidenceState.Blocked;
        }

        // With no blocked or pending gating item the result is Passed. A pending non-gating item,
        // such as K80 evidence still unclaimed, leaves Passed unchanged.
        return smokeItems.Any(item => item.State == LocalGgufSmokeTestEvidenceState.Pending)
            ? LocalGgufSmokeTestEvidenceState.Pending
            : LocalGgufSmokeTestEvidenceState.Passed;
    }

    private static string CreateSummary(LocalGgufSmokeTestEvidenceState state)
    {
        // Any state other than Passed or Blocked, including Pending, falls through to the pending
        // wording.
        return state switch
        {
            LocalGgufSmokeTestEvidenceState.Passed => "GGUF smoke packet passed: package, runtime, completed stream, cancellation, and no-persistence evidence are present.",
            LocalGgufSmokeTestEvidenceState.Blocked => "GGUF smoke packet blocked: required local evidence is failing.",
            _ => "GGUF smoke packet pending: run completed and cancelled Chat turns after installing a verified GGUF worker package.",
        };
    }

    /// <summary>
    /// Rejected evidence is Blocked. Accepted GpuCompatibilityOnly is Pending, and any other
    /// accepted claim, such as CpuOnly or GpuObserved, is Passed. Because Create sets
    /// blocksSmokeRun to !IsAccepted, the Pending case here never holds back the overall verdict.
    /// </summary>
    private static LocalGgufSmokeTestEvidenceState RuntimeDeviceUseState(LocalModelRuntimeDeviceUseEvidence evidence)
    {
        if (!evidence.IsAccepted)
        {
            return LocalGgufSmokeTestEvidenceState.Blocked;
        }

        return evidence.Claim == LocalModelRuntimeDeviceUseClaim.GpuCompatibilityOnly
            ? LocalGgufSmokeTestEvidenceState.Pending
            : LocalGgufSmokeTestEvidenceState.Passed;
    }

    private static string RuntimeDeviceUseText(LocalModelRuntimeDeviceUseEvidence evidence)
    {
        // The sentence depends only on Claim and not on IsAccepted. Claims outside the three named
        // values get the blocking sentence.
        return evidence.Claim switch
        {
            LocalModelRuntimeDeviceUseClaim.CpuOnly => "CPU-only runtime device-use claim is accepted; no GPU execution claim is made.",
            LocalModelRuntimeDeviceUseClaim.GpuObserved => "Actual GPU execution claim is accepted from reviewed runtime adapter device-use evidence.",
            LocalModelRuntimeDeviceUseClaim.GpuCompatibilityOnly => "GPU compatibility evidence is present, but actual GPU execution remains unclaimed until reviewed runtime adapter device-use evidence observes GPU execution.",
            _ => "Runtime device-use evidence blocks CPU/GPU execution claims.",
        };
    }

    private static string ActualGpuEvidenceText(LocalGgufActualGpuSmokeEvidence evidence)
    {
        // The wording follows the state carried by the evidence object itself. The adapter device
        // name is interpolated only for Passed.
        return evidence.State switch
        {
            LocalGgufSmokeTestEvidenceState.Passed => $"Actual GPU runtime execution was proven by reviewed adapter evidence for device '{evidence.RuntimeAdapterDeviceName}'.",
            LocalGgufSmokeTestEvidenceState.Blocked => "Actual GPU runtime evidence is malformed or blocked by runtime device-use evidence.",
            _ => "Actual GPU runtime execution remains unclaimed until reviewed adapter evidence records GPU execution.",
        };
    }

    private static string K80GpuEvidenceText(LocalGgufK80GpuSmokeEvidence evidence)
    {
        // Mirrors ActualGpuEvidenceText, but its blocked wording attributes the block to the
        // actual GPU evidence, and its pending wording asks for a CUDA K80 device.
        return evidence.State switch
        {
            LocalGgufSmokeTestEvidenceState.Passed => $"K80 GPU runtime execution was proven by reviewed CUDA adapter evidence for device '{evidence.RuntimeAdapterDeviceName}'.",
            LocalGgufSmokeTestEvidenceState.Blocked => "K80 GPU runtime evidence is blocked because actual GPU runtime evidence is blocked.",
            _ => "K80 GPU runtime execution remains unclaimed until actual GPU evidence identifies a CUDA K80 device.",
        };
    }
}

/// <summary>
/// Snapshot of one engine status judged against a required contract. The raw hashes and file count
/// are copied through beside the derived booleans, so a reader can see both the inputs and the
/// verdict.
/// </summary>
public sealed record LocalGgufWorkerPackageReadinessEvidence
{
    public string WorkerContract { get; init; } = string.Empty;

    public bool ContractSupported { get; init; }

    public bool ContractMatches { get; init; }

    public bool EngineAvailable { get; init; }

    public bool EngineIdentityPresent { get; init; }

    /// <summary>
    /// True only when all five permission flags on the engine status are false.
    /// </summary>
    public bool EngineAuthorityClosed { get; init; }

    /// <summary>
    /// True only when the contract is supported and matches, the engine is available, identity is
    /// present and authority is closed.
    /// </summary>
    public bool EnginePackageReady { get; init; }

    public string ManifestEvidenceReceiptSha256 { get; init; } = string.Empty;

    public string EngineManifestSha256 { get; init; } = string.Empty;

    public string EngineExecutableSha256 { get; init; } = string.Empty;

    public string FileInventorySha256 { get; init; } = string.Empty;

    public int FileCount { get; init; }

    /// <summary>
    /// Holds exactly one acceptance line when the package is ready, otherwise one line per failed
    /// check.
    /// </summary>
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    public static LocalGgufWorkerPackageReadinessEvidence Create(
        LocalModelWorkerEngineStatus engine,
        string workerContract)
    {
        ArgumentNullException.ThrowIfNull(engine);
        // A null, empty or whitespace-only contract is rejected before any comparison or
        // evaluation takes place.
        if (string.IsNullOrWhiteSpace(workerContract))
        {
            throw new ArgumentException("GGUF worker package readiness contract is required.", nameof(workerContract));
        }

        // Ordinal comparison is exact and case-sensitive, so "abc" does not match "ABC", and
        // surrounding whitespace also breaks the match.
        var contractMatches = string.Equals(engine.WorkerContract, workerContract, StringComparison.Ordinal);
        // All four hashes must pass IsSha256 and at least one file must be listed. One malformed
        // hash fails the whole identity check.
        var identityPresent = IsSha256(engine.ManifestEvidenceReceiptSha256)
            && IsSha256(engine.EngineManifestSha256)
            && IsSha256(engine.EngineExecutableSha256)
            && IsSha256(engine.FileInventorySha256)
            && engine.FileCount > 0;
        // A single open flag among the five is enough to make authority not closed.
        var authorityClosed = !engine.ShellExecutionAllowed
            && !engine.NetworkAccessAllowed
            && !engine.ProviderApisAllowed
            && !engine.TelemetryAllowed
            && !engine.CommandExecutionAllowed;
        // Each of the five conditions is kept as its own property as well, so a consumer can tell
        // which gate failed without parsing findings.
        var packageReady = engine.ContractSupported
            && contractMatches
            && engine.EngineAvailable
            && identityPresent
            && authorityClosed;

        return new LocalGgufWorkerPackageReadinessEvidence
        {
            WorkerContract = workerContract,
            ContractSupported = engine.ContractSupported,
            ContractMatches = contractMatches,
            EngineAvailable = engine.EngineAvailable,
            EngineIdentityPresent = identityPresent,
            EngineAuthorityClosed = authorityClosed,
            EnginePackageReady = packageReady,
            ManifestEvidenceReceiptSha256 = engine.ManifestEvidenceReceiptSha256,
            EngineManifestSha256 = engine.EngineManifestSha256,
            EngineExecutableSha256 = engine.EngineExecutableSha256,
            FileInventorySha256 = engine.FileInventorySha256,
            FileCount = engine.FileCount,
            Findings = CreateFindings(engine, workerContract, contractMatches, identityPresent, authorityClosed, packageReady),
        };
    }

    /// <summary>
    /// Since packageReady is the conjunction of the five checks tested below, a package that is not
    /// ready always gets at least one finding. Findings accumulate in a fixed order: support,
    /// match, availability, identity, then authority.
    /// </summary>
    private static IReadOnlyList<string> CreateFindings(
        LocalModelWorkerEngineStatus engine,
        string workerContract,
        bool contractMatches,
        bool identityPresent,
        bool authorityClosed,
        bool packageReady)
    {
        // The ready case short-circuits, so an accepted package reports one line and no blockers.
        if (packageReady)
        {
            return new[] { "Worker package accepted for required GGUF worker contract with verified identity and closed authority flags." };
        }

        var findings = new List<string>();
        if (!engine.ContractSupported)
        {
            findings.Add("Worker package blocked: worker contract is not supported.");
        }

        if (!contractMatches)
        {
            findings.Add($"Worker package blocked: status worker contract does not match required contract {workerContract}.");
        }

        if (!engine.EngineAvailable)
        {
            findings.Add("Worker package blocked: verified engine package is not available.");
        }

        // Per-field identity and authority detail is added only when the aggregate check failed,
        // so each bad hash or open flag is listed separately.
        if (!identityPresent)
        {
            AddIdentityBlockers(findings, engine);
        }

        if (!authorityClosed)
        {
            AddAuthorityBlockers(findings, engine);
        }

        return findings;
    }

    /// <summary>
    /// Re-runs the same per-field tests used for identityPresent in order to name which field
    /// failed. For example, a 63-character executable hash together with FileCount 0 adds two
    /// findings.
    /// </summary>
    private static void AddIdentityBlockers(List<string> findings, LocalModelWorkerEngineStatus engine)
    {
        if (!IsSha256(engine.ManifestEvidenceReceiptSha256))
        {
            findings.Add("Worker package blocked: manifest evidence receipt SHA-256 is missing or malformed.");
        }

        if (!IsSha256(engine.EngineManifestSha256))
        {
            findings.Add("Worker package blocked: manifest SHA-256 is missing or malformed.");
        }

        if (!IsSha256(engine.EngineExecutableSha256))
        {
            findings.Add("Worker package blocked: executable SHA-256 is missing or malformed.");
        }

        if (!IsSha256(engine.FileInventorySha256))
        {
            findings.Add("Worker package blocked: file inventory SHA-256 is missing or malformed.");
        }

        // Zero and negative counts both fail here, matching the FileCount > 0 test in Create.
        if (engine.FileCount <= 0)
        {
            findings.Add("Worker package blocked: file count must be greater than zero.");
        }
    }

    /// <summary>
    /// Adds one finding per open flag, so a status with three open flags yields three lines.
    /// </summary>
    private static void AddAuthorityBlockers(List<string> findings, LocalModelWorkerEngineStatus engine)
    {
        if (engine.ShellExecutionAllowed)
        {
            findings.Add("Worker package blocked: shell execution flag is open.");
        }

        if (engine.NetworkAccessAllowed)
        {
            findings.Add("Worker package blocked: network access flag is open.");
        }

        if (engine.ProviderApisAllowed)
        {
            findings.Add("Worker package blocked: provider API flag is open.");
        }

        if (engine.TelemetryAllowed)
        {
            findings.Add("Worker package blocked: telemetry flag is open.");
        }

        if (engine.CommandExecutionAllowed)
        {
            findings.Add("Worker package blocked: command execution flag is open.");
        }
    }

    /// <summary>
    /// Requires exactly 64 characters, each an ASCII hex digit of either case. An uppercase digest
    /// passes as readily as a lowercase one, while a 64-character string containing a single 'g'
    /// fails.
    /// </summary>
    private static bool IsSha256(string value)
    {
        return value.Length == 64 && value.All(character => char.IsAsciiHexDigit(character));
    }
}
