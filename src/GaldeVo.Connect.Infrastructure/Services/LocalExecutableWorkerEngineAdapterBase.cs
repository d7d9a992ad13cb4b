using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// An execute-only worker engine kept in an app-local folder. Its manifest must name the engine's
/// contract and adapter protocol, close every provider, network, telemetry and command flag and
/// pin the executable and every listed file by SHA-256; a session starts only on user approval and
/// verified manifest evidence, and streams through the worker process runner.
/// </summary>
public abstract class LocalExecutableWorkerEngineAdapterBase : ILocalModelWorkerEngineAdapter
{
    /// <summary>
    /// The schema version is compared exactly with ==, so any other version string, including one
    /// that differs only in case, is reported.
    /// </summary>
    private const string ManifestSchemaVersion = "galdevo.local-model-worker-engine.v1";
    /// <summary>
    /// Web defaults read manifest properties in camelCase and case-insensitively. They also shape
    /// the receipt JSON, so changing them changes every ManifestEvidenceReceiptSha256.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly IFileSystem fileSystem;
    private readonly IAppDataPathProvider pathProvider;
    private readonly ILocalWorkerProcessRunner processRunner;
    private readonly LocalModelWorkerExecutableBoundary boundary;
    private readonly string engineKind;
    private readonly string engineLabel;
    private readonly string manifestFileName;
    private readonly ILocalModelStoragePathService? modelStoragePaths;

    /// <summary>
    /// engineKind is the manifest's EngineKind, engineLabel starts every finding, and
    /// manifestFileName is the manifest's name inside the engine root. Without a model storage
    /// path service, models resolve under the default content store (app-data "Models\Store\sha256").
    /// </summary>
    protected LocalExecutableWorkerEngineAdapterBase(
        IFileSystem fileSystem,
        IAppDataPathProvider pathProvider,
        ILocalWorkerProcessRunner processRunner,
        LocalModelWorkerExecutableBoundary boundary,
        string engineKind,
        string engineLabel,
        string manifestFileName,
        ILocalModelStoragePathService? modelStoragePaths = null)
    {
        this.fileSystem = fileSystem;
        this.pathProvider = pathProvider;
        this.processRunner = processRunner;
        this.boundary = boundary;
        this.engineKind = engineKind;
        this.engineLabel = engineLabel;
        this.manifestFileName = manifestFileName;
        this.modelStoragePaths = modelStoragePaths;
    }

    /// <summary>
    /// Every read of this property re-reads the manifest and hashes the executable and every listed
    /// file.
    /// </summary>
    public bool IsAvailable => GetManifestEvidence().IsVerified;

    public LocalModelWorkerExecutableBoundary GetExecutableBoundary() => boundary;

    public string GetEngineRootDirectory() => ToLocalPath(pathProvider.GetRootDirectory(), boundary.EngineRootRelativePath);

    public string GetManifestPath() => ToLocalPath(pathProvider.GetRootDirectory(), boundary.EngineManifestRelativePath);

    /// <summary>The manifest's file name inside an engine folder.</summary>
    internal string ManifestFileName => manifestFileName;

    /// <summary>
    /// Reads the manifest afresh on every call, so a changed executable or manifest is seen at the
    /// next start or stream.
    /// </summary>
    public LocalModelWorkerEngineManifestEvidence GetManifestEvidence() => GetManifestEvidence(GetEngineRootDirectory(), GetManifestPath());

    /// <summary>
    /// Checks an engine folder laid out like the engine root, such as a package staged before it is
    /// installed.
    /// </summary>
    internal LocalModelWorkerEngineManifestEvidence GetManifestEvidence(string root, string manifestPath)
    {
        var prefix = $"{engineLabel} worker engine manifest";
        var unverified = new LocalModelWorkerEngineManifestEvidence
        {
            EngineKind = engineKind,
            WorkerContract = boundary.RequiredWorkerContract,
            EngineRootDirectory = root,
            EngineManifestPath = manifestPath
        };
        // A missing manifest returns before any hashing, and its finding carries the boundary's
        // gate statement.
        if (!fileSystem.FileExists(manifestPath))
        {
            return unverified with { Findings = [$"{prefix}: manifest file is missing; {boundary.ManifestGateStatement}"] };
        }

        LocalModelWorkerEngineManifest? manifest;
        string manifestSha256;
        try
        {
            // The hash is taken before parsing, so the evidence pins the manifest bytes even when
            // the content later fails a rule.
            manifestSha256 = HashFile(manifestPath);
            // GetResult rethrows the original exception rather than an AggregateException, so the
            // filter below still matches IOException and UnauthorizedAccessException.
            manifest = JsonSerializer.Deserialize<LocalModelWorkerEngineManifest>(fileSystem.ReadAllTextAsync(manifestPath).GetAwaiter().GetResult(), JsonOptions);
        }
        catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException)
        {
            return unverified with { Findings = [$"{prefix}: manifest file could not be read as a worker engine manifest."] };
        }

        // A manifest whose JSON is the literal null deserializes to null and gets the same finding
        // as unreadable content.
        if (manifest is null)
        {
            return unverified with { Findings = [$"{prefix}: manifest file could not be read as a worker engine manifest."] };
        }

        // Every rule adds a finding instead of returning early, so one pass reports every broken
        // rule.
        var findings = new List<string>();
        Require(manifest.SchemaVersion == ManifestSchemaVersion, "schema version is not supported.");
        Require(manifest.EngineKind == engineKind, $"engine kind must be {engineKind}.");
        Require(manifest.WorkerContract == boundary.RequiredWorkerContract, "worker contract does not match the executable boundary.");
        Require(manifest.AdapterProtocol == boundary.RequiredAdapterProtocol, "adapter protocol does not match the executable boundary.");
        Require(manifest.LocalUseAllowed, "local use must be allowed.");
        Require(!manifest.NetworkAccessAllowed && !manifest.ProviderApisAllowed && !manifest.TelemetryAllowed && !manifest.CommandExecutionAllowed,
            "network, provider API, telemetry and command execution flags must be closed.");

        // Only the file name is checked, taken after the path is resolved. Both the extension and
        // name comparisons ignore case.
        var executableName = Path.GetFileName(ToLocalPath(root, manifest.ExecutableRelativePath));
        Require(!boundary.BlockedExecutableExtensions.Contains(Path.GetExtension(executableName), StringComparer.OrdinalIgnoreCase)
                && !boundary.BlockedExecutableFileNames.Concat(boundary.BlockedRawEngineExecutableFileNames).Contains(executableName, StringComparer.OrdinalIgnoreCase),
            "executable is a blocked script, interpreter or raw engine host.");
        // A blocked executable is still hashed, so its observed SHA-256 appears in the evidence.
        var executableSha256 = CheckPinnedFile(root, manifest.ExecutableRelativePath, manifest.ExecutableSha256, "executable", prefix, findings);
        var inventory = new StringBuilder();
        // Files are sorted ordinally, so the inventory hash does not depend on the order of the
        // manifest list. Duplicate entries are each checked and each appended.
        foreach (var file in manifest.Files.OrderBy(static file => file.RelativePath, StringComparer.Ordinal))
        {
            CheckPinnedFile(root, file.RelativePath, file.Sha256, "listed file", prefix, findings);
            // Each entry becomes one line holding the path as written in the manifest, then "|",
            // the lower-cased pinned hash and a newline. A different separator in a path changes
            // the hash; different letter case in the pinned hash does not.
            inventory.Append(file.RelativePath).Append('|').Append(file.Sha256.ToLowerInvariant()).Append('\n');
        }

        // The receipt records the manifest's own values. ManifestRelativePath is the configured
        // file name, not the boundary path, so the receipt hash does not change with the install
        // location.
        var receipt = new LocalModelWorkerEngineManifestEvidenceReceipt
        {
            EngineKind = manifest.EngineKind,
            WorkerContract = manifest.WorkerContract,
            AdapterProtocol = manifest.AdapterProtocol,
            ManifestRelativePath = manifestFileName,
            ExecutableRelativePath = manifest.ExecutableRelativePath,
            ManifestSha256 = manifestSha256,
            ExecutableSha256 = executableSha256,
            FileInventorySha256 = LocalWorkerProtocolEvidenceRules.ComputeSha256(inventory.ToString()),
            FileCount = manifest.Files.Count,
            LicenseId = manifest.LicenseId,
            Revision = manifest.Revision,
            LocalUseAllowed = manifest.LocalUseAllowed,
            NetworkAccessAllowed = manifest.NetworkAccessAllowed,
            ProviderApisAllowed = manifest.ProviderApisAllowed,
            TelemetryAllowed = manifest.TelemetryAllowed,
            CommandExecutionAllowed = manifest.CommandExecutionAllowed,
            CreatedUtc = manifest.CreatedUtc
        };
        // The manifest's values are filled in even when findings exist, so blocked evidence still
        // shows what was read. IsVerified is true only when no finding was added.
        return unverified with
        {
            IsVerified = findings.Count == 0,
            WorkerContract = manifest.WorkerContract,
            ManifestSha256 = manifestSha256,
            ExecutableRelativePath = manifest.ExecutableRelativePath,
            ExecutableSha256 = executableSha256,
            FileInventorySha256 = receipt.FileInventorySha256,
            FileCount = receipt.FileCount,
            ManifestEvidenceReceiptSha256 = LocalWorkerProtocolEvidenceRules.ComputeSha256(JsonSerializer.Serialize(receipt, JsonOptions)),
            AdapterProtocol = manifest.AdapterProtocol,
            LicenseId = manifest.LicenseId,
            Revision = manifest.Revision,
            Findings = findings
        };

        // This helper closes over findings and prefix, so each rule states only its own text.
        void Require(bool condition, string finding)
        {
            if (!condition)
            {
                findings.Add($"{prefix}: {finding}");
            }
        }
    }

    /// <summary>
    /// Checks the user's approval, the prepared turn's worker contract and prompt identity and the
    /// verified manifest, and pins the manifest evidence that the stream must still match.
    /// </summary>
    public Task<LocalModelWorkerSessionStartResult> StartAsync(
        LocalModelWorkerSessionRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        var prefix = $"{engineLabel} worker start blocked";
        // A missing envelope is replaced by an empty one. The checks below then report a missing
        // session identity and contract instead of failing on null.
        var envelope = request.PreparedTurn.WorkerTurnEnvelope ?? new LocalChatWorkerTurnEnvelope();
        var evidence = GetManifestEvidence();
        // A null prompt is hashed as empty text. The blank check below blocks it even if the
        // envelope holds that same hash.
        var promptSha256 = LocalWorkerProtocolEvidenceRules.ComputeSha256(request.PromptText ?? string.Empty);
        var findings = new List<string>();
        if (!request.UserApprovedWorkerStart)
        {
            findings.Add($"{prefix}: the user must approve the worker start.");
        }

        if (string.IsNullOrWhiteSpace(envelope.SessionId))
        {
            findings.Add($"{prefix}: the prepared turn is missing its session identity.");
        }

        if (!string.Equals(envelope.WorkerContract, boundary.RequiredWorkerContract, StringComparison.Ordinal))
        {
            findings.Add($"{prefix}: the prepared turn's worker contract is not served by this engine.");
        }

        if (string.IsNullOrWhiteSpace(request.PromptText) || !string.Equals(promptSha256, envelope.PromptSha256, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add($"{prefix}: the in-memory prompt text does not match the prepared turn.");
        }

        // Manifest findings and validation findings can repeat each other. The Distinct call below
        // keeps each text once, in first-seen order.
        findings.AddRange(evidence.Findings);
        findings.AddRange(LocalModelWorkerEngineManifestEvidenceValidation.Create(boundary.RequiredWorkerContract, evidence, prefix).Findings);
        // Streaming and cancellation are enabled only when the session is Ready, and Ready
        // requires zero findings.
        var ready = findings.Count == 0;
        return Task.FromResult(new LocalModelWorkerSessionStartResult
        {
            GeneratedUtc = generatedUtc,
            State = ready ? LocalModelWorkerSessionState.Ready : LocalModelWorkerSessionState.Blocked,
            SessionId = envelope.SessionId,
            ModelEntryId = envelope.ModelEntryId,
            WorkerContract = envelope.WorkerContract,
            RuntimeEvidenceReceiptSha256 = envelope.RuntimeEvidenceReceiptSha256,
            WorkerEngineManifestEvidenceReceiptSha256 = evidence.ManifestEvidenceReceiptSha256,
            WorkerEngineManifestSha256 = evidence.ManifestSha256,
            WorkerEngineExecutableSha256 = evidence.ExecutableSha256,
            PromptSha256 = promptSha256,
            RuntimeOffloadPlan = request.RuntimeOffloadPlan,
            StreamingEnabled = ready,
            CancellationEnabled = ready,
            Findings = findings.Distinct(StringComparer.Ordinal).ToList()
        });
    }

    /// <summary>
    /// Streams a ready session through the worker process. The manifest is verified again and must
    /// still match the evidence pinned at start; the model and its associated artifacts resolve
    /// under the content store, where the intake's stored relative paths point.
    /// </summary>
    public async IAsyncEnumerable<LocalModelWorkerStreamEvent> StreamAsync(
        LocalModelWorkerSessionStartResult session,
        LocalModelWorkerSessionRequest request,
        DateTimeOffset generatedUtc,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var prefix = $"{engineLabel} worker stream blocked";
        // The manifest is read again here, so an executable or listed file changed after start
        // fails this stream.
        var evidence = GetManifestEvidence();
        var findings = new List<string>();
        if (session.State != LocalModelWorkerSessionState.Ready)
        {
            findings.Add($"{prefix}: the session was not started ready.");
        }

        if (!evidence.IsVerified)
        {
            findings.Add($"{prefix}: the worker engine manifest is no longer verified.");
        }

        // The snapshot comparison catches a manifest that was replaced after start by another
        // manifest that still verifies.
        findings.AddRange(LocalModelWorkerEngineManifestEvidenceSnapshot.FromEvidence(evidence).CompareTo(
            LocalModelWorkerEngineManifestEvidenceSnapshot.FromSessionStart(session),
            prefix,
            "current worker engine",
            "the started session").Findings);
        // A ready session holds the hash of a non-blank prompt, so a null or different prompt is
        // blocked here. That keeps PromptText.Length safe when the request is built.
        if (!string.Equals(LocalWorkerProtocolEvidenceRules.ComputeSha256(request.PromptText ?? string.Empty), session.PromptSha256, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add($"{prefix}: request prompt text does not match the started session.");
        }

        // A blocked stream yields one terminal event and never starts the worker process.
        if (findings.Count > 0)
        {
            yield return new LocalModelWorkerStreamEvent
            {
                SessionId = session.SessionId,
                Kind = LocalModelWorkerStreamEventKind.Blocked,
                Terminal = true,
                GeneratedUtc = generatedUtc,
                Findings = findings
            };
            yield break;
        }

        var root = GetEngineRootDirectory();
        // The executable path comes from the manifest evidence read at the start of this stream,
        // not from the session.
        var runRequest = new LocalWorkerProcessRunRequest
        {
            WorkingDirectory = root,
            ExecutablePath = ToLocalPath(root, evidence.ExecutableRelativePath),
            WorkerRequest = CreateWorkerRequest(session, request)
        };
        // Runner events pass through unchanged, and cancellation reaches the runner through the
        // same token.
        await foreach (var workerEvent in processRunner.RunAsync(runRequest, generatedUtc, cancellationToken).ConfigureAwait(false))
        {
            yield return workerEvent;
        }
    }

    /// <summary>The galdevo.worker.request.v1 line for one started session.</summary>
    private LocalWorkerProtocolRequest CreateWorkerRequest(LocalModelWorkerSessionStartResult session, LocalModelWorkerSessionRequest request)
    {
        var envelope = request.PreparedTurn.WorkerTurnEnvelope ?? new LocalChatWorkerTurnEnvelope();
        // Without a storage path service, models resolve under the app-data root, in the Models,
        // Store and sha256 folders.
        var modelRoot = modelStoragePaths?.GetContentStoreDirectory() ?? Path.Combine(pathProvider.GetRootDirectory(), "Models", "Store", "sha256");
        var primary = request.RuntimeArtifactExpectation.PrimaryArtifact;
        // Associated artifacts resolve against the same model root as the primary artifact, with
        // the stored relative path kept next to the full path.
        var associated = request.RuntimeArtifactExpectation.AssociatedArtifacts.Select(artifact => new LocalWorkerProtocolAssociatedArtifact
        {
            Path = ToLocalPath(modelRoot, artifact.StoredRelativePath),
            RelativePath = artifact.StoredRelativePath,
            FileName = artifact.FileName,
            Role = artifact.Role,
            Sha256 = artifact.Sha256,
            ByteCount = artifact.ByteCount
        }).ToList();
        return new LocalWorkerProtocolRequest
        {
            WorkerContract = session.WorkerContract,
            SessionId = session.SessionId,
            TurnId = envelope.TurnId,
            RuntimeEvidenceReceiptSha256 = session.RuntimeEvidenceReceiptSha256,
            WorkerEngineManifestEvidenceReceiptSha256 = session.WorkerEngineManifestEvidenceReceiptSha256,
            WorkerEngineManifestSha256 = session.WorkerEngineManifestSha256,
            WorkerEngineExecutableSha256 = session.WorkerEngineExecutableSha256,
            PromptText = request.PromptText,
            PromptSha256 = session.PromptSha256,
            PromptCharacterCount = request.PromptText.Length,
            ModelPath = ToLocalPath(modelRoot, primary.StoredRelativePath),
            ModelRelativePath = primary.StoredRelativePath,
            ModelSha256 = primary.Sha256,
            ModelByteCount = primary.ByteCount,
            ArtifactLoadContract = request.RuntimeArtifactExpectation.RequiresMultiFileWorkerContract
                ? LocalModelWorkerArtifactLoadContractEvidence.MultiFileWorkerLoadContract
                : LocalModelWorkerArtifactLoadContractEvidence.SingleFileWorkerLoadContract,
            AssociatedArtifacts = associated,
            RuntimeOffload = LocalWorkerProtocolRuntimeOffload.FromPlan(session.RuntimeOffloadPlan),
            SolveliaRuntimeContext = envelope.SolveliaRuntimeContext,
            Temperature = envelope.Sampling.Temperature,
            TopP = envelope.Sampling.TopP,
            MaximumOutputTokens = envelope.Sampling.MaximumOutputTokens,
            ContextWindowTokens = envelope.ContextTracking.ContextWindowTokens,
            AssemblySourceCount = envelope.AssemblySourceCount,
            AssemblyCompactedSourceCount = envelope.AssemblyCompactedSourceCount
        };
    }

    /// <summary>
    /// Checks that a manifest-listed file stays inside the engine root, exists and matches its
    /// pinned SHA-256; returns the observed lower-case SHA-256, or empty when it cannot be read.
    /// </summary>
    private string CheckPinnedFile(string root, string relativePath, string expectedSha256, string label, string prefix, List<string> findings)
    {
        // The count is taken first, so only findings from this path check trigger the early
        // return; earlier findings from other rules do not.
        var count = findings.Count;
        // The path is validated in this machine's separator form, the same form that is later
        // combined with the root.
        LocalWorkerProtocolEvidenceRules.ValidateRequiredRelativePath(ToLocalRelativePath(relativePath), label, prefix, findings);
        if (findings.Count > count)
        {
            // A path that fails validation is never combined with the root or opened.
            return string.Empty;
        }

        var path = ToLocalPath(root, relativePath);
        if (!fileSystem.FileExists(path))
        {
            findings.Add($"{prefix}: {label} {relativePath} is missing.");
            return string.Empty;
        }

        var observed = HashFile(path);
        // The pinned hash may be in either case; the observed hash is always lower-case.
        if (!string.Equals(observed, expectedSha256, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add($"{prefix}: {label} {relativePath} does not match its pinned SHA-256.");
        }

        // The observed hash is returned even on a mismatch, so the evidence shows the file that is
        // actually present.
        return observed;
    }

    private string HashFile(string path)
    {
        using var stream = fileSystem.OpenRead(path);
        // The file is hashed from a stream, so large engine files are never read fully into
        // memory.
        return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
    }

    /// <summary>
    /// GetFullPath collapses "." and ".." segments and makes the result absolute.
    /// </summary>
    private static string ToLocalPath(string root, string relativePath) =>
        Path.GetFullPath(Path.Combine(root, ToLocalRelativePath(relativePath)));

    /// <summary>
    /// The one place where the stored Windows-style relative paths (backslashes) become paths of
    /// this machine, before they are checked or combined.
    /// </summary>
    private static string ToLocalRelativePath(string relativePath) =>
        (relativePath ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar);
}
