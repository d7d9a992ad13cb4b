/*
 * Takes owner-chosen local model files through a gated pipeline: a source folder is validated and
 * walked for candidate package folders, sidecars can be written beside an artifact, and a package
 * is reviewed and then copied into the app-local intake directory with hash checks. Intake
 * processing then verifies each ready candidate and commits it into a content-addressed store
 * named by its SHA-256. The registry JSON document is the shared state: lifecycle actions
 * (activate, rollback, repair, uninstall, garbage collection) load it fresh, build a changed copy
 * with record `with` expressions and write it back through SaveRegistryAsync, which also mirrors
 * it to the registry database. Intake processing appends one hashed run record to the intake
 * ledger after the registry is saved. The expected order is review, stage, process, then activate;
 * staging re-runs the review and activation re-checks the stored files rather than trusting
 * earlier results.
 */
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed partial class LocalModelIntakeService : ILocalModelIntakeService
{
    /// <summary>
    /// One static boundary instance supplies every extension list, name marker and flag used below
    /// (blocked and supported extensions, pending-write markers, required sidecar suffixes,
    /// provider markers, the extra-files and stable-file flags). GetBoundary hands callers this
    /// same instance.
    /// </summary>
    private static readonly LocalModelIntakeBoundary Boundary = new();
    /// <summary>
    /// Matches shard names such as "model-00001-of-00003.gguf": a hyphen, five digits, "-of-", five
    /// digits and then a dot, in any letter case. "model-1-of-3.gguf" does not match, because each
    /// count must have exactly five digits.
    /// </summary>
    private static readonly Regex SplitArtifactPattern = new(@"-\d{5}-of-\d{5}\.", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private readonly IFileSystem fileSystem;
    private readonly IAppDataPathProvider pathProvider;
    private readonly ILocalModelStoragePathService storagePaths;
    private readonly ILocalModelVerifier verifier;
    private readonly ILocalModelPolicyEngine policyEngine;
    /// <summary>
    /// Receives a copy of the registry after each JSON write in SaveRegistryAsync; the registry is
    /// never read back from it here.
    /// </summary>
    private readonly ILocalModelRegistryDatabase registryDatabase;
    /// <summary>
    /// Inspect is called on any selected model artifact, whatever its extension, both when a file
    /// is classified and when a package folder is reviewed; a rejection adds its findings as
    /// blocking reasons.
    /// </summary>
    private readonly LocalGgufRuntimeCompatibilityInspector ggufInspector = new();
    /// <summary>
    /// All registry reads go through this store, and the only write to it happens in
    /// SaveRegistryAsync, so every saved registry has passed the active-row selection there.
    /// </summary>
    private readonly AtomicJsonFileStore<LocalModelRegistryDocument> registryStore;
    /// <summary>
    /// Ledger reads and writes happen only inside ProcessIntakeAsync and LoadIntakeLedgerAsync;
    /// each processing run appends a record and rewrites the whole document.
    /// </summary>
    private readonly AtomicJsonFileStore<LocalModelIntakeLedgerDocument> ledgerStore;

    public LocalModelIntakeService(
        IFileSystem fileSystem,
        IAppDataPathProvider pathProvider,
        ILocalModelStoragePathService storagePaths,
        ILocalModelVerifier verifier,
        ILocalModelPolicyEngine policyEngine,
        ILocalModelRegistryDatabase registryDatabase)
    {
        // Only stores dependencies and builds the two JSON stores from the generated serializer
        // context; the sidecar stores used by WriteFolderSidecarsAsync are created on each call
        // instead.
        this.fileSystem = fileSystem;
        this.pathProvider = pathProvider;
        this.storagePaths = storagePaths;
        this.verifier = verifier;
        this.policyEngine = policyEngine;
        this.registryDatabase = registryDatabase;
        registryStore = new AtomicJsonFileStore<LocalModelRegistryDocument>(
            fileSystem,
            GaldeVoJsonContext.Default.LocalModelRegistryDocument,
            () => new LocalModelRegistryDocument());
        ledgerStore = new AtomicJsonFileStore<LocalModelIntakeLedgerDocument>(
            fileSystem,
            GaldeVoJsonContext.Default.LocalModelIntakeLedgerDocument,
            () => new LocalModelIntakeLedgerDocument());
    }

    /// <summary>
    /// These getters forward to the storage path service on every call, so no path is cached in
    /// this class.
    /// </summary>
    public string GetIntakeDirectory() => storagePaths.GetIntakeDirectory();

    public LocalModelIntakeBoundary GetBoundary() => Boundary;

    public string GetContentStoreDirectory() => storagePaths.GetContentStoreDirectory();

    public string GetRegistryPath() => storagePaths.GetRegistryPath();

    public string GetIntakeLedgerPath() => storagePaths.GetIntakeLedgerPath();

    /// <summary>
    /// Argument order differs from the public signature: the token is passed first and the
    /// timestamp second. ProcessIntakeAsync starts each run from this scan.
    /// </summary>
    public Task<LocalModelIntakeSnapshot> ScanAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default) =>
        CreateSnapshotAsync(cancellationToken, generatedUtc);

    /// <summary>
    /// Each call reads the registry file anew; callers then work on that copy and save it back, so
    /// two overlapping calls can each save their own version.
    /// </summary>
    public Task<LocalModelRegistryDocument> LoadRegistryAsync(CancellationToken cancellationToken = default) =>
        registryStore.ReadAsync(GetRegistryPath(), cancellationToken);

    public Task<LocalModelIntakeLedgerDocument> LoadIntakeLedgerAsync(CancellationToken cancellationToken = default) =>
        ledgerStore.ReadAsync(GetIntakeLedgerPath(), cancellationToken);

    /// <summary>
    /// Accepts an existing, ordinary, fully qualified local folder outside the app's own storage;
    /// web addresses, network shares and linked folders are refused. No file is read.
    /// </summary>
    public LocalModelSourceRootValidationResult ValidateSourceRoot(LocalModelSourceRootValidationRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // A null path becomes empty and outer whitespace is trimmed, so "   " is handled the same
        // as no selection.
        var path = (request.SourceRootPath ?? string.Empty).Trim();
        var findings = new List<string>();
        // The checks form one else-if chain, so at most one blocking finding is recorded and the
        // first failing rule wins.
        if (path.Length == 0)
        {
            findings.Add("Source root blocked: select a local folder.");
        }
        else if (path.Contains("://", StringComparison.Ordinal) || path.StartsWith(@"\\", StringComparison.Ordinal) || path.StartsWith("//", StringComparison.Ordinal))
        {
            findings.Add("Source root blocked: web addresses and network shares are not local model sources.");
        }
        else if (!Path.IsPathFullyQualified(path))
        {
            findings.Add("Source root blocked: the folder path must be fully qualified.");
        }
        else
        {
            // Resolving "." and ".." segments before the containment checks stops a path such as
            // C:\Other\..\AppRoot from slipping past IsUnder; the resolved path is also the one
            // returned.
            path = Path.GetFullPath(path);
            if (!fileSystem.DirectoryExists(path))
            {
                findings.Add("Source root blocked: the folder does not exist.");
            }
            else if (IsReparsePoint(path))
            {
                findings.Add("Source root blocked: linked folders are not followed.");
            }
            else if (IsUnder(path, pathProvider.GetRootDirectory()) || IsUnder(path, storagePaths.GetModelStorageRootDirectory()))
            {
                findings.Add("Source root blocked: the folder is inside GaldeVo app-local storage.");
            }
        }

        // The acceptance text is added only after all checks pass, so Findings is never empty and
        // a caller can show it directly.
        var accepted = findings.Count == 0;
        if (accepted)
        {
            findings.Add("Source root accepted: existing ordinary local folder outside app-local storage.");
        }

        // The name comes from the path with trailing separators trimmed, so "C:\Models\" gives
        // "Models"; an empty path gives an empty name.
        return new LocalModelSourceRootValidationResult
        {
            SourceRootName = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)),
            SourceRootPath = path,
            SourceRootAccepted = accepted,
            RuntimeExecutionAllowed = false,
            Findings = findings
        };
    }

    /// <summary>
    /// Walks the source root breadth first down to the requested depth (at most 8) and reports each
    /// folder that holds a model artifact. Linked and unreadable folders are skipped and counted.
    /// </summary>
    public Task<LocalModelSourceFolderDiscoveryResult> DiscoverSourceFoldersAsync(
        LocalModelSourceFolderDiscoveryRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The source root is validated by the same rules as ValidateSourceRoot, and the walk
        // starts from its normalized path, not the raw request text.
        var validation = ValidateSourceRoot(new LocalModelSourceRootValidationRequest { SourceRootPath = request.SourceRootPath });
        // Negative depths become 0 (only the root is reviewed) and anything above 8 becomes 8; for
        // example 20 is clamped to 8.
        var depth = Math.Clamp(request.MaximumDepth, 0, 8);
        // A refused root returns the validation findings with SourceRootScanned and the counts
        // left at their defaults.
        if (!validation.SourceRootAccepted)
        {
            return Task.FromResult(new LocalModelSourceFolderDiscoveryResult
            {
                GeneratedUtc = generatedUtc,
                SourceRootName = validation.SourceRootName,
                MaximumDepth = depth,
                Findings = validation.Findings
            });
        }

        var candidates = new List<LocalModelSourceFolderDiscoveryCandidate>();
        int skippedLinked = 0, skippedUnreadable = 0;
        // A queue of (path, level) pairs seeded with the root at level 0 makes the walk breadth
        // first: every level-1 folder is reviewed before any level-2 folder.
        var pending = new Queue<(string Path, int Level)>([(validation.SourceRootPath, 0)]);
        while (pending.Count > 0)
        {
            // Cancellation is checked once per folder, so a deep tree stops between folders rather
            // than in the middle of one.
            cancellationToken.ThrowIfCancellationRequested();
            var (folder, level) = pending.Dequeue();
            IReadOnlyList<string> subfolders;
            try
            {
                // Subfolders are listed before the review, so a folder whose subfolders cannot be
                // listed is counted as unreadable and is neither reviewed nor descended. In
                // Discovery mode ReviewPackage rethrows listing errors into the same catch.
                subfolders = fileSystem.ListDirectories(folder);
                var review = ReviewPackage(folder, string.Empty, LocalModelFolderIntakeAction.Discovery);
                // A folder becomes a candidate as soon as it holds one model artifact, even if its
                // review lists blocking kinds; folders without artifacts are walked but not
                // reported.
                if (review.ModelArtifactNames.Count > 0)
                {
                    candidates.Add(CreateDiscoveryCandidate(validation.SourceRootPath, folder, review));
                }
            }
            catch (Exception exception) when (IsFileSystemEnumerationException(exception))
            {
                skippedUnreadable++;
                continue;
            }

            // Children are queued only while level is below depth: with depth 2 the root (0) and
            // its children (1) queue their subfolders, while grandchildren (2) are reviewed but
            // not expanded.
            foreach (var subfolder in level < depth ? subfolders : [])
            {
                // A linked subfolder is counted and never entered; a subfolder whose attributes
                // cannot be read is counted here too, since IsReparsePoint treats that failure as
                // linked.
                if (IsReparsePoint(subfolder))
                {
                    skippedLinked++;
                }
                else
                {
                    pending.Enqueue((subfolder, level + 1));
                }
            }
        }

        // All work runs synchronously before the completed task is returned, so cancellation only
        // takes effect at the per-folder check.
        return Task.FromResult(new LocalModelSourceFolderDiscoveryResult
        {
            GeneratedUtc = generatedUtc,
            SourceRootName = validation.SourceRootName,
            MaximumDepth = depth,
            SourceRootScanned = true,
            Candidates = candidates,
            SkippedLinkedFolderCount = skippedLinked,
            SkippedUnreadableFolderCount = skippedUnreadable,
            RuntimeExecutionAllowed = false,
            Findings = [$"Source discovery read folder and file names only, down to depth {depth.ToString(CultureInfo.InvariantCulture)}."]
        });
    }

    /// <summary>
    /// Reports what staging would copy (the selected artifact and its two sidecars) and every
    /// reason it would be refused. Nothing is copied.
    /// </summary>
    public Task<LocalModelFolderIntakeReviewResult> ReviewFolderForIntakeAsync(
        LocalModelFolderIntakeReviewRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The chosen folder is validated as a source root, so the same local, existing, not-linked
        // and outside-app-storage rules apply to it.
        var validation = ValidateSourceRoot(new LocalModelSourceRootValidationRequest { SourceRootPath = request.SourceFolderPath });
        // IntakePackageName and ArtifactFileName must not be null; both are trimmed before use.
        var packageName = request.IntakePackageName.Trim();
        var findings = new List<string>();
        // With an empty review, the file counts and name lists in the result stay empty when the
        // folder itself is refused.
        var review = PackageReview.Empty;
        if (!validation.SourceRootAccepted)
        {
            // Validation texts are reworded so that "Source root blocked: ..." reads "Folder
            // review blocked: ..."; the acceptance text is never among them on this path.
            findings.AddRange(validation.Findings.Select(finding => finding.Replace("Source root", "Folder review", StringComparison.Ordinal)));
        }
        else
        {
            // An empty artifact name lets ReviewPackage pick the folder's only model artifact; the
            // Review action also runs the sidecar content policy.
            review = ReviewPackage(validation.SourceRootPath, request.ArtifactFileName.Trim(), LocalModelFolderIntakeAction.Review);
            findings.AddRange(review.Findings);
        }

        // The package name is checked whether or not the folder passed, so folder and name
        // findings can be reported together.
        if (!IsSafeName(packageName))
        {
            findings.Add("Folder review blocked: intake package name must be one plain folder name.");
        }
        else if (fileSystem.DirectoryExists(Path.Combine(GetIntakeDirectory(), packageName)))
        {
            findings.Add("Folder review blocked: an intake package with that name already exists.");
        }

        // Ready only when the folder, package and name checks all produced no finding.
        var ready = findings.Count == 0;
        if (ready)
        {
            findings.Add("Folder review passed: the selected artifact and its sidecars are ready for an approved stage copy.");
        }

        return Task.FromResult(new LocalModelFolderIntakeReviewResult
        {
            GeneratedUtc = generatedUtc,
            SourceFolderName = validation.SourceRootName,
            IntakePackageRelativePath = packageName,
            SourceFileCount = review.SourceFileNames.Count,
            SourceFileNames = review.SourceFileNames,
            PackageFileCount = review.PackageFileNames.Count,
            PackageFileNames = review.PackageFileNames,
            ModelArtifactNames = review.ModelArtifactNames,
            SelectedModelArtifactName = review.SelectedArtifactName,
            ReadyForStage = ready,
            RuntimeExecutionAllowed = false,
            Findings = findings
        });
    }

    /// <summary>
    /// Copies the reviewed package files into a new intake package folder after the owner's
    /// approval, checking each copy's SHA-256 against its source. A failed copy leaves no package.
    /// </summary>
    public async Task<LocalModelFolderIntakeStageResult> StageFolderToIntakeAsync(
        LocalModelFolderIntakeStageRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The full review runs again at stage time, so a folder changed since its earlier review
        // is judged on its current state.
        var review = await ReviewFolderForIntakeAsync(
            new LocalModelFolderIntakeReviewRequest
            {
                SourceFolderPath = request.SourceFolderPath,
                IntakePackageName = request.IntakePackageName,
                ArtifactFileName = request.ArtifactFileName
            },
            generatedUtc,
            cancellationToken).ConfigureAwait(false);
        LocalModelFolderIntakeStageResult Blocked(IReadOnlyList<string> findings) => new()
        {
            Outcome = LocalModelFolderIntakeStageOutcome.Blocked,
            Findings = findings
        };

        // Approval is checked before review readiness and before any write, so an unapproved
        // request reports only the approval finding.
        if (!request.UserApprovedStage)
        {
            return Blocked(["Folder stage blocked: owner approval is required before copying into app-local intake."]);
        }

        if (!review.ReadyForStage)
        {
            // Review texts are reworded from "Folder review" to "Folder stage" so the caller sees
            // which step refused.
            return Blocked(review.Findings.Select(finding => finding.Replace("Folder review", "Folder stage", StringComparison.Ordinal)).ToList());
        }

        // The same trim and full-path normalization as validation, so the source folder here is
        // the folder the review accepted.
        var sourceFolder = Path.GetFullPath(request.SourceFolderPath.Trim());
        // The package name passed IsSafeName during review, so this is always a direct child of
        // the intake directory.
        var packageDirectory = Path.Combine(GetIntakeDirectory(), review.IntakePackageRelativePath);
        var evidence = new List<LocalModelFolderIntakeStageFileEvidence>();
        try
        {
            // The package folder is created before the first copy; every failure path below
            // deletes it recursively, so a refused stage leaves no partial package.
            fileSystem.CreateDirectory(packageDirectory);
            // A ready review always has a selected artifact, so this list is exactly the artifact,
            // its license sidecar and its inventory sidecar, in that order.
            foreach (var fileName in review.PackageFileNames)
            {
                // The source is hashed between two metadata reads before copying; a file that
                // changes meanwhile throws and is caught below.
                var source = await ReadSourceEvidenceAsync(Path.Combine(sourceFolder, fileName), fileName, cancellationToken).ConfigureAwait(false);
                var target = Path.Combine(packageDirectory, fileName);
                await CopyFileAsync(Path.Combine(sourceFolder, fileName), target, cancellationToken).ConfigureAwait(false);
                var copySha256 = await ComputeSha256Async(target, cancellationToken).ConfigureAwait(false);
                // Both hashes come from the same helper, so an exact ordinal comparison is enough
                // to detect a damaged or altered copy.
                if (!string.Equals(copySha256, source.Sha256, StringComparison.Ordinal))
                {
                    // Thrown as an IOException so the catch below handles it together with real
                    // file errors, deleting the package and reporting this message.
                    throw new IOException($"Folder stage blocked: the copy of {fileName} did not match its source SHA-256.");
                }

                evidence.Add(new LocalModelFolderIntakeStageFileEvidence { FileName = fileName, SizeBytes = source.SizeBytes, Sha256 = copySha256 });
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ContentAddressedSnapshotCommitException)
        {
            fileSystem.DeleteDirectory(packageDirectory, recursive: true);
            // Only these three exception types become a Blocked result; anything else,
            // cancellation included, propagates. A commit exception reports its second finding,
            // for example "Content-addressed commit blocked: source model.gguf changed while
            // SHA-256 evidence was being created."
            return Blocked([exception is ContentAddressedSnapshotCommitException commit ? commit.Findings[1] : exception.Message]);
        }

        // The per-file size and hash evidence goes to the receipt, whose own rules decide
        // acceptance; a refusal removes the package just like a failed copy.
        var receipt = LocalModelFolderStageEvidenceReceipt.Create(evidence, review.SourceFolderName, review.IntakePackageRelativePath);
        if (!receipt.Accepted)
        {
            fileSystem.DeleteDirectory(packageDirectory, recursive: true);
            return Blocked(receipt.Findings);
        }

        // On success the receipt findings are kept and one next-step line is appended.
        return new LocalModelFolderIntakeStageResult
        {
            Outcome = LocalModelFolderIntakeStageOutcome.Staged,
            Findings = [.. receipt.Findings, "Staged into app-local intake; process intake to verify and store it."]
        };
    }

    /// <summary>
    /// Writes the owner's declared license and inventory sidecars beside one artifact of a source
    /// folder, after approval and only where neither sidecar exists yet.
    /// </summary>
    public async Task<LocalModelFolderSidecarWriteResult> WriteFolderSidecarsAsync(
        LocalModelFolderSidecarWriteRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var validation = ValidateSourceRoot(new LocalModelSourceRootValidationRequest { SourceRootPath = request.SourceFolderPath });
        // ArtifactFileName must not be null; it is trimmed before use.
        var artifactName = request.ArtifactFileName.Trim();
        // The artifact path stays empty when the folder is refused or the name is not one plain
        // file name, so "sub/model.gguf" or "..\model.gguf" never reaches outside the chosen
        // folder.
        var artifactPath = validation.SourceRootAccepted && IsSafeName(artifactName) ? Path.Combine(validation.SourceRootPath, artifactName) : string.Empty;
        var licensePath = LocalModelSidecarPaths.GetLicenseSidecarPath(artifactPath);
        var inventoryPath = LocalModelSidecarPaths.GetInventorySidecarPath(artifactPath);
        // The format is classified even for a blocked request so the result can still report it.
        var format = ClassifyFormat(artifactName);
        var findings = new List<string>();
        // Blocking checks accumulate instead of returning early, so one response lists every
        // reason together.
        if (!request.UserApprovedWrite)
        {
            findings.Add("Sidecar write blocked: owner approval is required before writing sidecars.");
        }

        // Validation findings are copied only on refusal, because an accepted root's findings
        // contain just the acceptance text.
        findings.AddRange(validation.SourceRootAccepted ? [] : validation.Findings);
        // With an accepted root the artifact must be a plain name with a supported extension that
        // exists on disk; otherwise the sidecar check runs, and one existing sidecar of either
        // kind is enough to block, so an existing sidecar is never overwritten.
        if (validation.SourceRootAccepted && (artifactPath.Length == 0 || !IsModelArtifact(artifactName) || !fileSystem.FileExists(artifactPath)))
        {
            findings.Add("Sidecar write blocked: the artifact must be an existing GGUF, ONNX or safetensors file in the folder.");
        }
        else if (artifactPath.Length > 0 && (fileSystem.FileExists(licensePath) || fileSystem.FileExists(inventoryPath)))
        {
            findings.Add("Sidecar write blocked: sidecars already exist for this artifact.");
        }

        // Null, empty or whitespace-only license, revision or hardware fit values all block the
        // write.
        if (string.IsNullOrWhiteSpace(request.LicenseId) || string.IsNullOrWhiteSpace(request.Revision) || string.IsNullOrWhiteSpace(request.HardwareFit))
        {
            findings.Add("Sidecar write blocked: license, revision and hardware fit must be declared.");
        }

        // The result is built as Blocked first and reused for success through a `with` copy, so
        // both paths share the names, format and sidecar file names.
        var result = new LocalModelFolderSidecarWriteResult
        {
            GeneratedUtc = generatedUtc,
            Outcome = LocalModelFolderSidecarWriteOutcome.Blocked,
            SourceFolderName = validation.SourceRootName,
            ArtifactName = artifactName,
            ArtifactFormat = format,
            SidecarFileNames = artifactPath.Length == 0 ? [] : [Path.GetFileName(licensePath), Path.GetFileName(inventoryPath)],
            RuntimeExecutionAllowed = false,
            Findings = findings
        };
        // Any finding returns before a file is hashed or written.
        if (findings.Count > 0)
        {
            return result;
        }

        // The artifact is hashed between two metadata reads; a change throws a commit exception,
        // which is not caught here and reaches the caller.
        var source = await ReadSourceEvidenceAsync(artifactPath, artifactName, cancellationToken).ConfigureAwait(false);
        // The license sidecar is written before the inventory sidecar, each through an atomic
        // store built for this call.
        await new AtomicJsonFileStore<LocalModelLicenseSidecarDocument>(fileSystem, GaldeVoJsonContext.Default.LocalModelLicenseSidecarDocument, () => new()).WriteAsync(
            licensePath,
            new LocalModelLicenseSidecarDocument { LicenseId = request.LicenseId.Trim(), LocalUseAllowed = request.LocalUseAllowed, Source = "owner-declared" },
            cancellationToken).ConfigureAwait(false);
        await new AtomicJsonFileStore<LocalModelInventorySidecarDocument>(fileSystem, GaldeVoJsonContext.Default.LocalModelInventorySidecarDocument, () => new()).WriteAsync(
            inventoryPath,
            new LocalModelInventorySidecarDocument
            {
                Sha256 = source.Sha256,
                Revision = request.Revision.Trim(),
                HardwareFit = request.HardwareFit.Trim(),
                Format = format.ToString().ToLowerInvariant(),
                SourceType = "local-folder",
                SizeBytes = source.SizeBytes
            },
            cancellationToken).ConfigureAwait(false);
        // Success keeps the folder, artifact, format and sidecar names from the blocked result and
        // replaces the outcome, evidence and findings.
        return result with
        {
            Outcome = LocalModelFolderSidecarWriteOutcome.Written,
            ArtifactSizeBytes = source.SizeBytes,
            ArtifactSha256 = source.Sha256,
            Findings = ["Sidecars written from the owner's declaration; review and stage the folder next."]
        };
    }

    /// <summary>
    /// Scans intake, verifies every ready candidate, commits verified ones into content-addressed
    /// storage, records the registry (and its database snapshot) and appends one ledger record for
    /// the run. Stored or already stored intake files are removed; anything blocked stays for
    /// review.
    /// </summary>
    public async Task<LocalModelIntakeProcessResult> ProcessIntakeAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        // The scan runs first and the registry is loaded once; entries are then changed in memory
        // per candidate and saved together after the loop.
        var snapshot = await ScanAsync(generatedUtc, cancellationToken).ConfigureAwait(false);
        var registry = await LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        // Entries are keyed case-insensitively by EntryId, which is "sha256:" plus the lowercase
        // hash, so two intake files with the same content map to one registry entry.
        var entries = new Dictionary<string, LocalModelRegistryEntry>(StringComparer.OrdinalIgnoreCase);
        foreach (var existing in registry.Entries)
        {
            entries[existing.EntryId] = existing;
        }

        var processed = new List<LocalModelRegistryEntry>();
        var alreadyStored = new List<LocalModelRegistryEntry>();
        var skipped = new List<LocalModelIntakeCandidate>();
        var dispositions = new List<LocalModelIntakeLedgerCandidateDisposition>();
        List<string> cleanedArtifacts = [], cleanedFiles = [], cleanedPackages = [];
        var intakeDirectory = GetIntakeDirectory();
        foreach (var candidate in snapshot.Candidates)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Package folders and files not ready for verification are skipped with a disposition
            // taken from their scan decision; nothing of theirs is deleted.
            if (candidate.IsDirectory || candidate.Decision != LocalModelIntakeDecision.ReadyForVerification)
            {
                skipped.Add(candidate);
                dispositions.Add(CreateDisposition(candidate, ToDispositionKind(candidate), null));
                continue;
            }

            var source = ResolveSource(candidate);
            // The file-candidate handler runs first; when it returns null the candidate goes
            // through verification and content-addressed commit.
            var outcome = await ProcessIntakeFileCandidateAsync(candidate, entries, source, cancellationToken, generatedUtc).ConfigureAwait(false)
                ?? await VerifyAndCommitAsync(candidate, source, generatedUtc, cancellationToken).ConfigureAwait(false);
            (outcome.Disposition == LocalModelIntakeDispositionKind.AlreadyStored ? alreadyStored : processed).Add(outcome.Entry);
            // Stored and already-stored outcomes always replace the entry; a blocked outcome
            // replaces it only when no entry exists or the existing one has no verified stored
            // snapshot. For example, a blocked re-intake of content already stored keeps the
            // stored entry.
            if (outcome.Disposition is LocalModelIntakeDispositionKind.Stored or LocalModelIntakeDispositionKind.AlreadyStored ||
                !entries.TryGetValue(outcome.Entry.EntryId, out var current) ||
                !current.Status.HasVerifiedStoredSnapshot())
            {
                entries[outcome.Entry.EntryId] = outcome.Entry;
            }

            // The ledger disposition records this run's outcome entry even when the registry kept
            // the earlier entry.
            dispositions.Add(CreateDisposition(candidate, outcome.Disposition, outcome.Entry));
            // Intake files are deleted only when the outcome allows it; verification and commit
            // allow this only after a successful commit.
            if (outcome.CleanupIntakeArtifact)
            {
                fileSystem.DeleteFile(source.ArtifactPath);
                cleanedArtifacts.Add(candidate.RelativePath);
                cleanedFiles.Add(candidate.RelativePath);
            }

            if (outcome.CleanupIntakeSidecars)
            {
                // Sidecar paths are recorded relative to the intake directory, matching how the
                // artifact's candidate path is already relative.
                foreach (var sidecar in new[] { source.LicenseSidecarPath, source.InventorySidecarPath })
                {
                    fileSystem.DeleteFile(sidecar);
                    cleanedFiles.Add(Path.GetRelativePath(intakeDirectory, sidecar));
                }
            }

            // A package folder is removed only once it holds no files and no subfolders, and the
            // delete is non-recursive; top-level files have an empty PackageDirectory and skip
            // this.
            if (source.PackageDirectory.Length > 0 && fileSystem.ListFiles(source.PackageDirectory, "*").Count == 0 && fileSystem.ListDirectories(source.PackageDirectory).Count == 0)
            {
                fileSystem.DeleteDirectory(source.PackageDirectory, recursive: false);
                cleanedPackages.Add(Path.GetRelativePath(intakeDirectory, source.PackageDirectory));
            }
        }

        // The save goes through SaveRegistryAsync, which re-sorts entries and re-selects the
        // active one, so the dictionary's order does not matter.
        var saved = await SaveRegistryAsync(registry with { Entries = [.. entries.Values] }, generatedUtc, cancellationToken).ConfigureAwait(false);
        var cleanup = LocalModelIntakeCleanupEvidence.Create(cleanedArtifacts, cleanedFiles, cleanedPackages);
        // The registry hash covers the document exactly as saved, and its first 12 hex characters
        // end the run id, so runs at the same timestamp with different registries get different
        // ids.
        var registrySha256 = ComputeSha256(JsonSerializer.SerializeToUtf8Bytes(saved, GaldeVoJsonContext.Default.LocalModelRegistryDocument));
        var record = new LocalModelIntakeLedgerRecord
        {
            RunId = "intake-" + generatedUtc.ToString("yyyyMMdd'T'HHmmssfff'Z'", CultureInfo.InvariantCulture) + "-" + registrySha256[..12],
            GeneratedUtc = generatedUtc,
            RegistrySha256 = registrySha256,
            CandidateCount = snapshot.Candidates.Count,
            ProcessedCount = processed.Count,
            StoredCount = processed.Count(entry => entry.Status.HasVerifiedStoredSnapshot()),
            AlreadyStoredCount = alreadyStored.Count,
            ProcessingBlockedCount = processed.Count(entry => entry.Status == LocalModelRegistryStatus.VerificationBlocked),
            SkippedCount = skipped.Count,
            BlockedBeforeVerificationCount = dispositions.Count(item => item.Disposition == LocalModelIntakeDispositionKind.BlockedBeforeVerification),
            NeedsSidecarCount = dispositions.Count(item => item.Disposition == LocalModelIntakeDispositionKind.NeedsSidecar),
            MetadataOnlyCount = dispositions.Count(item => item.Disposition == LocalModelIntakeDispositionKind.MetadataOnly),
            PendingWriteCount = dispositions.Count(item => item.Disposition == LocalModelIntakeDispositionKind.PendingWrite),
            CleanupEvidence = cleanup,
            CleanedIntakeCount = cleanup.ArtifactCount,
            CleanedIntakeRelativePaths = cleanup.ArtifactRelativePaths,
            CleanedIntakeFileCount = cleanup.FileCount,
            CleanedIntakeFileRelativePaths = cleanup.FileRelativePaths,
            Candidates = dispositions
        };
        // The receipt hash is computed while RunReceiptSha256 still holds its default, then
        // stored; to recheck it, clear that field and serialize the record again.
        record = record with { RunReceiptSha256 = ComputeSha256(JsonSerializer.SerializeToUtf8Bytes(record, GaldeVoJsonContext.Default.LocalModelIntakeLedgerRecord)) };
        // The ledger is loaded after the registry is saved, so a failed ledger write leaves the
        // saved registry without a run record for it.
        var ledger = await LoadIntakeLedgerAsync(cancellationToken).ConfigureAwait(false);
        ledger = ledger with { UpdatedUtc = generatedUtc, RuntimeExecutionAllowed = false, Records = [.. ledger.Records, record] };
        await ledgerStore.WriteAsync(GetIntakeLedgerPath(), ledger, cancellationToken).ConfigureAwait(false);
        return new LocalModelIntakeProcessResult
        {
            GeneratedUtc = generatedUtc,
            ScanSnapshot = snapshot,
            ContentStoreDirectory = GetContentStoreDirectory(),
            RegistryPath = GetRegistryPath(),
            IntakeLedgerPath = GetIntakeLedgerPath(),
            Registry = saved,
            IntakeLedger = ledger,
            ProcessedEntries = processed,
            AlreadyStoredEntries = alreadyStored,
            CleanupEvidence = cleanup,
            SkippedCandidates = skipped,
            CleanedIntakeRelativePaths = cleanup.ArtifactRelativePaths,
            CleanedIntakeFileRelativePaths = cleanup.FileRelativePaths
        };
    }

    /// <summary>
    /// Selects a verified stored entry after the activation policy and a fresh check of its stored
    /// files; the previously active entry returns to VerifiedStored.
    /// </summary>
    public async Task<LocalModelLifecycleResult> ActivateAsync(string entryId, DateTimeOffset generatedUtc, string reason = "", CancellationToken cancellationToken = default)
    {
        var registry = await LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        // A missing entry returns a blocked result carrying the unchanged registry, and nothing is
        // saved.
        var entry = FindEntry(registry, entryId);
        return entry is null
            ? Lifecycle(LocalModelLifecycleAction.Activate, generatedUtc, registry, "Activation blocked: registry entry was not found.")
            : await ActivateEntryAsync(registry, entry, generatedUtc, string.IsNullOrWhiteSpace(reason) ? "Owner activation." : reason.Trim(), LocalModelLifecycleAction.Activate, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Re-activates the most recent earlier activation whose entry is still verified stored; with
    /// none the rollback is refused and the registry is left as it was.
    /// </summary>
    public async Task<LocalModelLifecycleResult> RollbackActivationAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        var registry = await LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        // History is walked newest first, skipping records for the current active entry, and the
        // first record whose entry still exists with status VerifiedStored wins. With history A,
        // B, C and C active, B is tried first; if B is tombstoned, A is chosen.
        var target = registry.ActivationHistory
            .Reverse()
            .Where(record => !string.Equals(record.EntryId, registry.ActiveEntryId, StringComparison.OrdinalIgnoreCase))
            .Select(record => FindEntry(registry, record.EntryId))
            .FirstOrDefault(entry => entry is not null && entry.Status == LocalModelRegistryStatus.VerifiedStored);
        return target is null
            ? Lifecycle(LocalModelLifecycleAction.Rollback, generatedUtc, registry, "Rollback blocked: activation history holds no earlier verified stored entry.")
            : await ActivateEntryAsync(registry, target, generatedUtc, "Rollback from " + (registry.ActiveEntryId.Length == 0 ? "no active entry" : registry.ActiveEntryId) + ".", LocalModelLifecycleAction.Rollback, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Re-checks every stored snapshot: an unhealthy one becomes RepairNeeded and loses activation
    /// (and its active selection); a RepairNeeded one whose files are healthy again returns to
    /// VerifiedStored.
    /// </summary>
    public async Task<LocalModelLifecycleResult> RepairRegistryAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        var registry = await LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        var affected = new List<string>();
        var findings = new List<string>();
        var entries = new List<LocalModelRegistryEntry>();
        foreach (var entry in registry.Entries)
        {
            // Entries whose status needs no stored-snapshot health check pass through unchanged.
            if (!entry.Status.RequiresStoredSnapshotHealth())
            {
                entries.Add(entry);
                continue;
            }

            var health = await ValidateStoredSnapshotAsync(entry, cancellationToken).ConfigureAwait(false);
            // Unhealthy and not yet RepairNeeded moves to RepairNeeded; healthy and RepairNeeded
            // moves back to VerifiedStored; every other pair, such as an unhealthy entry already
            // at RepairNeeded or a healthy Active entry, stays as it was.
            var repaired = (health.IsHealthy, entry.Status) switch
            {
                (false, not LocalModelRegistryStatus.RepairNeeded) => entry with { Status = LocalModelRegistryStatus.RepairNeeded, ActivationAllowed = false, RuntimeExecutionAllowed = false, Findings = health.Findings },
                (true, LocalModelRegistryStatus.RepairNeeded) => entry with { Status = LocalModelRegistryStatus.VerifiedStored, ActivationAllowed = true, RuntimeExecutionAllowed = false, Findings = health.Findings },
                _ => entry
            };
            // The default arm returns the same instance and `with` always makes a new one, so a
            // reference check is enough to find changed entries.
            if (!ReferenceEquals(repaired, entry))
            {
                affected.Add(entry.EntryId);
                findings.AddRange(health.Findings.Select(finding => entry.EntryId + ": " + finding));
            }

            entries.Add(repaired);
        }

        // The registry is saved even when nothing changed, so UpdatedUtc moves and the database
        // snapshot is refreshed after every repair run.
        var saved = await SaveRegistryAsync(registry with { Entries = entries }, generatedUtc, cancellationToken).ConfigureAwait(false);
        return Lifecycle(LocalModelLifecycleAction.Repair, generatedUtc, saved, $"Repair checked stored snapshots; {affected.Count.ToString(CultureInfo.InvariantCulture)} entr(ies) changed.", LocalModelLifecycleOutcome.Succeeded, null, affected, findings);
    }

    /// <summary>
    /// Tombstones an entry (and clears it if active); its stored files stay until garbage
    /// collection.
    /// </summary>
    public async Task<LocalModelLifecycleResult> UninstallAsync(string entryId, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        var registry = await LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        var entry = FindEntry(registry, entryId);
        // An already tombstoned entry is refused with the same message as a missing one, so
        // uninstalling twice changes nothing.
        if (entry is null || entry.Status == LocalModelRegistryStatus.Tombstoned)
        {
            return Lifecycle(LocalModelLifecycleAction.Uninstall, generatedUtc, registry, "Uninstall blocked: registry entry was not found or is already uninstalled.");
        }

        var tombstoned = entry with
        {
            Status = LocalModelRegistryStatus.Tombstoned,
            ActivationAllowed = false,
            RuntimeExecutionAllowed = false,
            Findings = [.. entry.Findings, "Uninstalled: entry tombstoned; stored content is removed by garbage collection."]
        };
        // The active id is compared case-insensitively, and an uninstalled active entry clears the
        // selection rather than choosing another one.
        var wasActive = string.Equals(registry.ActiveEntryId, entry.EntryId, StringComparison.OrdinalIgnoreCase);
        var saved = await SaveRegistryAsync(
            registry with
            {
                ActiveEntryId = wasActive ? string.Empty : registry.ActiveEntryId,
                Entries = registry.Entries.Select(item => ReferenceEquals(item, entry) ? tombstoned : item).ToList()
            },
            generatedUtc,
            cancellationToken).ConfigureAwait(false);
        return Lifecycle(LocalModelLifecycleAction.Uninstall, generatedUtc, saved, wasActive ? "Uninstalled the active model; no model is active now." : "Uninstalled the model.", LocalModelLifecycleOutcome.Succeeded, tombstoned, [entry.EntryId], tombstoned.Findings);
    }

    /// <summary>
    /// Deletes content-store snapshot folders that no remaining (non-tombstoned) entry refers to.
    /// </summary>
    public async Task<LocalModelLifecycleResult> GarbageCollectAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        var registry = await LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        var root = GetContentStoreDirectory();
        // Only the first path segment of each stored path is kept, which is the snapshot folder
        // name; for example "<sha256>/model.gguf" yields "<sha256>". Tombstoned entries add
        // nothing, so their folders become collectable.
        var referenced = registry.Entries
            .Where(entry => entry.Status != LocalModelRegistryStatus.Tombstoned)
            .SelectMany(entry => new[] { entry.StoredArtifactRelativePath, entry.StoredLicenseSidecarRelativePath, entry.StoredInventorySidecarRelativePath }
                .Concat(entry.AssociatedArtifacts.Select(artifact => artifact.StoredRelativePath)))
            .Select(path => path.Split(['\\', '/'], StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        List<string> collected = [], retained = [];
        // Only the top-level folders of the content store are examined; loose files at its root
        // are left alone.
        foreach (var directory in fileSystem.ListDirectories(root))
        {
            var name = Path.GetFileName(directory);
            // Names are compared case-insensitively, matching the set built above.
            if (referenced.Contains(name))
            {
                retained.Add(name);
            }
            else
            {
                fileSystem.DeleteDirectory(directory, recursive: true);
                collected.Add(name);
            }
        }

        // Garbage collection does not save the registry; the result carries the registry as it was
        // loaded.
        return Lifecycle(LocalModelLifecycleAction.GarbageCollect, generatedUtc, registry, $"Garbage collection removed {collected.Count.ToString(CultureInfo.InvariantCulture)} unreferenced snapshot(s).", LocalModelLifecycleOutcome.Succeeded) with
        {
            GarbageCollectedContentPaths = collected,
            GarbageCollectionRetainedContentPaths = retained
        };
    }

    private async Task<LocalModelLifecycleResult> ActivateEntryAsync(
        LocalModelRegistryDocument registry,
        LocalModelRegistryEntry entry,
        DateTimeOffset generatedUtc,
        string reason,
        LocalModelLifecycleAction action,
        CancellationToken cancellationToken)
    {
        // The policy runs before the file health check, and either one can block with its own
        // findings and no registry write.
        var decision = policyEngine.EvaluateActivationSelection(entry);
        if (!decision.IsAllowed)
        {
            return Lifecycle(action, generatedUtc, registry, "Activation blocked by local model policy.", LocalModelLifecycleOutcome.Blocked, entry, [], decision.Findings);
        }

        var health = await ValidateStoredSnapshotAsync(entry, cancellationToken).ConfigureAwait(false);
        if (!health.IsHealthy)
        {
            return Lifecycle(action, generatedUtc, registry, "Activation blocked: stored snapshot failed its integrity check; repair the registry.", LocalModelLifecycleOutcome.Blocked, entry, [], health.Findings);
        }

        var previous = registry.ActiveEntryId;
        // The chosen entry becomes Active and every other Active entry falls back to
        // VerifiedStored, so no more than one entry is marked Active before the save.
        var active = entry with { Status = LocalModelRegistryStatus.Active };
        var saved = await SaveRegistryAsync(
            registry with
            {
                ActiveEntryId = entry.EntryId,
                ActivationHistory = [.. registry.ActivationHistory, new LocalModelActivationRecord { EntryId = entry.EntryId, Name = entry.Name, Sha256 = entry.Sha256, ActivatedUtc = generatedUtc, Reason = reason }],
                Entries = registry.Entries.Select(item => ReferenceEquals(item, entry)
                    ? active
                    : item.Status == LocalModelRegistryStatus.Active ? item with { Status = LocalModelRegistryStatus.VerifiedStored } : item).ToList()
            },
            generatedUtc,
            cancellationToken).ConfigureAwait(false);
        // When nothing was active, or the same entry was already active, only that id is affected;
        // otherwise both the new and previous ids are. For example, switching from A to B reports
        // [B, A].
        var affected = previous.Length == 0 || string.Equals(previous, entry.EntryId, StringComparison.OrdinalIgnoreCase) ? new[] { entry.EntryId } : [entry.EntryId, previous];
        // The entry is read back from the saved registry because SaveRegistryAsync may have
        // changed it during the active-row selection.
        return Lifecycle(action, generatedUtc, saved, $"Activated {entry.Name}. Runtime start remains a separate approval.", LocalModelLifecycleOutcome.Succeeded, FindEntry(saved, entry.EntryId), affected, [.. decision.Findings, .. health.Findings]);
    }

    /// <summary>
    /// Every registry write goes through the active-row selection, so at most one activation-safe
    /// entry stays Active, and refreshes the registry database snapshot.
    /// </summary>
    private async Task<LocalModelRegistryDocument> SaveRegistryAsync(LocalModelRegistryDocument registry, DateTimeOffset generatedUtc, CancellationToken cancellationToken)
    {
        // Entries are sorted by name and then id, case-insensitively, so the saved order is stable
        // however the caller built the list.
        var selection = LocalModelRegistryActiveSelection.Create(
            registry.Entries.OrderBy(entry => entry.Name, StringComparer.OrdinalIgnoreCase).ThenBy(entry => entry.EntryId, StringComparer.OrdinalIgnoreCase),
            registry.ActiveEntryId);
        var saved = registry with
        {
            UpdatedUtc = generatedUtc,
            ActiveEntryId = selection.ActiveEntryId,
            Entries = selection.Entries,
            ActivationAllowed = selection.Entries.Any(entry => entry.ActivationAllowed && entry.Status.HasVerifiedStoredSnapshot()),
            RuntimeExecutionAllowed = false
        };
        // The JSON file is written first and the database snapshot second, and the saved copy is
        // returned so callers report what was actually written.
        await registryStore.WriteAsync(GetRegistryPath(), saved, cancellationToken).ConfigureAwait(false);
        await registryDatabase.SaveSnapshotAsync(saved, generatedUtc, cancellationToken).ConfigureAwait(false);
        return saved;
    }

    /// <summary>
    /// When no findings are given, the message itself becomes the only finding, so every result has
    /// at least one.
    /// </summary>
    private static LocalModelLifecycleResult Lifecycle(
        LocalModelLifecycleAction action,
        DateTimeOffset generatedUtc,
        LocalModelRegistryDocument registry,
        string message,
        LocalModelLifecycleOutcome outcome = LocalModelLifecycleOutcome.Blocked,
        LocalModelRegistryEntry? entry = null,
        IReadOnlyList<string>? affectedEntryIds = null,
        IReadOnlyList<string>? findings = null) => new()
        {
            GeneratedUtc = generatedUtc,
            Action = action,
            Outcome = outcome,
            Message = message,
            Registry = registry,
            Entry = entry,
            AffectedEntryIds = affectedEntryIds ?? [],
            RuntimeExecutionAllowed = false,
            Findings = findings ?? [message]
        };

    /// <summary>
    /// The requested id is trimmed and matched case-insensitively; a null id matches nothing and
    /// returns null.
    /// </summary>
    private static LocalModelRegistryEntry? FindEntry(LocalModelRegistryDocument registry, string entryId) =>
        registry.Entries.FirstOrDefault(entry => string.Equals(entry.EntryId, entryId?.Trim(), StringComparison.OrdinalIgnoreCase));

    private async Task<LocalModelIntakeCandidateProcessingOutcome> VerifyAndCommitAsync(
        LocalModelIntakeCandidate candidate,
        LocalModelIntakeCandidateSource source,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken)
    {
        // The verifier checks the intake file before anything is copied; a refusal produces a
        // VerificationBlocked entry with empty stored paths, and no cleanup is allowed, so the
        // intake files stay for review.
        var verification = await verifier.VerifyIntakeCandidateAsync(source.ArtifactPath, candidate, generatedUtc, cancellationToken).ConfigureAwait(false);
        if (!verification.IsVerified)
        {
            return LocalModelIntakeCandidateProcessingOutcome.Processed(
                CreateRegistryEntry(candidate, generatedUtc, LocalModelRegistryStatus.VerificationBlocked, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, verification.LicenseId, verification.Revision, verification.HardwareFit, verification.Findings, verification, null),
                false,
                false,
                false);
        }

        // The tracker records only final paths this call created; files already present with a
        // matching hash are not tracked, so a rollback never deletes content from an earlier
        // commit.
        var tracker = new ContentAddressedSnapshotRollbackTracker();
        var root = GetContentStoreDirectory();
        var stagedPaths = new List<string>();
        try
        {
            // The artifact is hashed again and compared with the scan's hash and size, so a file
            // replaced between scan and commit is refused.
            var artifact = await ReadSourceEvidenceAsync(source.ArtifactPath, "artifact", cancellationToken).ConfigureAwait(false);
            if (!string.Equals(artifact.Sha256, candidate.Sha256, StringComparison.OrdinalIgnoreCase))
            {
                throw ContentAddressedSnapshotCommitException.SourceHashMismatch("artifact");
            }

            if (artifact.SizeBytes != candidate.SizeBytes)
            {
                throw ContentAddressedSnapshotCommitException.SourceSizeMismatch("artifact");
            }

            var license = await ReadSourceEvidenceAsync(source.LicenseSidecarPath, "license sidecar", cancellationToken).ConfigureAwait(false);
            var inventory = await ReadSourceEvidenceAsync(source.InventorySidecarPath, "inventory sidecar", cancellationToken).ConfigureAwait(false);
            // The snapshot folder is the content root plus the lowercase hash, and the artifact
            // keeps its intake file name inside it.
            var paths = new ContentAddressedSnapshotPaths(Path.Combine(root, candidate.Sha256.ToLowerInvariant()), candidate.Name);
            // Each staging name is the final path plus a 32-hex-digit GUID and ".staging", for
            // example "model.gguf.<32 hex>.staging", so it sits beside its final file and cannot
            // collide with another run.
            ContentAddressedSnapshotCommitFile Plan(ContentAddressedSnapshotCommitFileKind kind, string sourcePath, string storedPath, ContentAddressedSnapshotSourceEvidence evidence) =>
                new(kind, sourcePath, $"{storedPath}.{Guid.NewGuid():N}.staging", storedPath, evidence.Sha256, evidence.SizeBytes);
            var plan = new ContentAddressedSnapshotCommitPlan(
                paths,
                Plan(ContentAddressedSnapshotCommitFileKind.Artifact, source.ArtifactPath, paths.ArtifactPath, artifact),
                Plan(ContentAddressedSnapshotCommitFileKind.LicenseSidecar, source.LicenseSidecarPath, paths.LicenseSidecarPath, license),
                Plan(ContentAddressedSnapshotCommitFileKind.InventorySidecar, source.InventorySidecarPath, paths.InventorySidecarPath, inventory),
                []);
            // Files are committed in the order artifact, license sidecar, inventory sidecar, then
            // any associated artifacts.
            foreach (var file in plan.Files)
            {
                // The staged path is recorded before copying so the catch can delete a partly
                // written staging file.
                stagedPaths.Add(file.StagedPath);
                await CopyFileAsync(file.SourcePath, file.StagedPath, cancellationToken).ConfigureAwait(false);
                // The staged copy must match the source evidence hash, compared
                // case-insensitively.
                if (!string.Equals(await ComputeSha256Async(file.StagedPath, cancellationToken).ConfigureAwait(false), file.Sha256, StringComparison.OrdinalIgnoreCase))
                {
                    throw ContentAddressedSnapshotCommitException.StagedHashMismatch(file);
                }

                // A stored file that already exists is never overwritten: it must match the
                // incoming hash, and if it does the staged copy is simply discarded.
                if (fileSystem.FileExists(file.StoredPath))
                {
                    if (!string.Equals(await ComputeSha256Async(file.StoredPath, cancellationToken).ConfigureAwait(false), file.Sha256, StringComparison.OrdinalIgnoreCase))
                    {
                        throw ContentAddressedSnapshotCommitException.ExistingImmutableDestinationMismatch(file);
                    }

                    fileSystem.DeleteFile(file.StagedPath);
                }
                else
                {
                    // A new file is moved into place atomically from its staging name and tracked
                    // for rollback.
                    await fileSystem.AtomicReplaceAsync(file.StagedPath, file.StoredPath, cancellationToken).ConfigureAwait(false);
                    tracker.TrackCreatedFinalPath(file.StoredPath);
                }
            }

            var commit = plan.ToCommit(root);
            var entry = CreateRegistryEntry(candidate, generatedUtc, LocalModelRegistryStatus.VerifiedStored, commit.ArtifactRelativePath, commit.LicenseSidecarRelativePath, commit.LicenseSidecarSha256, commit.InventorySidecarRelativePath, commit.InventorySidecarSha256, verification.LicenseId, verification.Revision, verification.HardwareFit, [.. verification.Findings, "Stored as an immutable content-addressed snapshot."], verification, commit.AssociatedArtifacts);
            // A successful commit reports Stored and allows deleting the intake artifact and both
            // sidecars.
            return LocalModelIntakeCandidateProcessingOutcome.Processed(entry, true, true, true);
        }
        catch (Exception exception) when (exception is ContentAddressedSnapshotCommitException or IOException or UnauthorizedAccessException)
        {
            // Rollback deletes the created final files newest first, then removes any staging
            // files still present.
            tracker.Rollback(fileSystem);
            foreach (var staged in stagedPaths.Where(fileSystem.FileExists))
            {
                fileSystem.DeleteFile(staged);
            }

            // Commit exceptions supply their three ready-made findings; other I/O or access errors
            // become one finding with the exception message.
            IReadOnlyList<string> findings = exception is ContentAddressedSnapshotCommitException commitException
                ? commitException.Findings
                : [$"Processing blocked: content-addressed storage commit failed ({exception.Message})."];
            return LocalModelIntakeCandidateProcessingOutcome.Processed(
                CreateRegistryEntry(candidate, generatedUtc, LocalModelRegistryStatus.VerificationBlocked, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, verification.LicenseId, verification.Revision, verification.HardwareFit, findings, verification, null),
                false,
                false,
                false);
        }
    }

    /// <summary>
    /// Activation is allowed only for a verified stored snapshot; runtime execution never comes
    /// from intake.
    /// </summary>
    private static LocalModelRegistryEntry CreateRegistryEntry(
        LocalModelIntakeCandidate candidate,
        DateTimeOffset processedUtc,
        LocalModelRegistryStatus status,
        string storedArtifactRelativePath,
        string storedLicenseSidecarRelativePath,
        string storedLicenseSidecarSha256,
        string storedInventorySidecarRelativePath,
        string storedInventorySidecarSha256,
        string licenseId,
        string revision,
        string hardwareFit,
        IReadOnlyList<string> findings,
        LocalModelVerificationResult? verification,
        IReadOnlyList<LocalModelAssociatedArtifact>? associatedArtifacts)
    {
        // The stored flag sets ContentAddressed, ImmutableSnapshot and ActivationAllowed together,
        // so every status other than VerifiedStored leaves all three false.
        var stored = status == LocalModelRegistryStatus.VerifiedStored;
        // EntryId and Sha256 both use the lowercase hash, so a candidate hash "AB12..." gives
        // "sha256:ab12..."; without a verification result every hardware field is zero or empty.
        return new LocalModelRegistryEntry
        {
            EntryId = "sha256:" + candidate.Sha256.ToLowerInvariant(),
            Name = candidate.Name,
            SourceRelativePath = candidate.RelativePath,
            Format = candidate.Format,
            SizeBytes = candidate.SizeBytes,
            Sha256 = candidate.Sha256.ToLowerInvariant(),
            Status = status,
            StoredArtifactRelativePath = storedArtifactRelativePath,
            StoredLicenseSidecarRelativePath = storedLicenseSidecarRelativePath,
            StoredLicenseSidecarSha256 = storedLicenseSidecarSha256,
            StoredInventorySidecarRelativePath = storedInventorySidecarRelativePath,
            StoredInventorySidecarSha256 = storedInventorySidecarSha256,
            AssociatedArtifacts = associatedArtifacts ?? [],
            LicenseId = licenseId,
            Revision = revision,
            HardwareFit = hardwareFit,
            RequiredCpuThreads = verification?.RequiredCpuThreads ?? 0,
            RequiredMemoryBytes = verification?.RequiredMemoryBytes ?? 0,
            RequiredDiskBytes = verification?.RequiredDiskBytes ?? 0,
            RequiredGpuMemoryBytes = verification?.RequiredGpuMemoryBytes ?? 0,
            LocalCpuThreads = verification?.LocalCpuThreads ?? 0,
            LocalAvailableMemoryBytes = verification?.LocalAvailableMemoryBytes ?? 0,
            LocalAvailableDiskBytes = verification?.LocalAvailableDiskBytes ?? 0,
            LocalGpuMemoryBytes = verification?.LocalGpuMemoryBytes ?? 0,
            HardwareProfileSource = verification?.HardwareProfileSource ?? string.Empty,
            ContentAddressed = stored,
            ImmutableSnapshot = stored,
            ActivationAllowed = stored,
            RuntimeExecutionAllowed = false,
            ProcessedUtc = processedUtc,
            Findings = findings
        };
    }

    /// <summary>
    /// Intake paths come from the candidate's relative path: "pkg/model.gguf" gives a
    /// PackageDirectory of intake/pkg, while a top-level "model.gguf" gives an empty one.
    /// </summary>
    private LocalModelIntakeCandidateSource ResolveSource(LocalModelIntakeCandidate candidate)
    {
        var intakeDirectory = GetIntakeDirectory();
        var artifactPath = Path.Combine(intakeDirectory, candidate.RelativePath);
        var packageDirectory = Path.GetDirectoryName(artifactPath) ?? intakeDirectory;
        return new LocalModelIntakeCandidateSource(
            artifactPath,
            LocalModelSidecarPaths.GetLicenseSidecarPath(artifactPath),
            LocalModelSidecarPaths.GetInventorySidecarPath(artifactPath),
            [],
            IsUnder(packageDirectory, intakeDirectory) && !PathsEqual(packageDirectory, intakeDirectory) ? packageDirectory : string.Empty);
    }

    /// <summary>
    /// Both sidecar hashes are returned only when both files exist; a missing sidecar, or an I/O or
    /// access error while hashing, yields null.
    /// </summary>
    private async Task<LocalModelSourceSidecarEvidence?> TryReadSourceSidecarEvidenceAsync(LocalModelIntakeCandidateSource source, CancellationToken cancellationToken)
    {
        try
        {
            return fileSystem.FileExists(source.LicenseSidecarPath) && fileSystem.FileExists(source.InventorySidecarPath)
                ? new LocalModelSourceSidecarEvidence(
                    await ComputeSha256Async(source.LicenseSidecarPath, cancellationToken).ConfigureAwait(false),
                    await ComputeSha256Async(source.InventorySidecarPath, cancellationToken).ConfigureAwait(false))
                : null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>
    /// Completeness is judged by the stored snapshot evidence built from the entry.
    /// </summary>
    private static bool HasCompleteStoredSnapshotEvidence(LocalModelRegistryEntry entry) =>
        LocalModelStoredSnapshotEvidence.FromEntry(entry).IsComplete;

    /// <summary>
    /// Stored files are checked under the content store root with the same hash helper used at
    /// commit, using the Repair finding style and the given healthy message.
    /// </summary>
    private Task<LocalModelStoredSnapshotEvidenceHealth> ValidateStoredSnapshotAsync(LocalModelRegistryEntry entry, CancellationToken cancellationToken) =>
        LocalModelStoredSnapshotReadinessEvidence.FromEntry(entry).ValidateAsync(
            GetContentStoreDirectory(),
            fileSystem,
            ComputeSha256Async,
            LocalModelStoredSnapshotFindingStyle.Repair,
            "Stored snapshot healthy: artifact and sidecar SHA-256 values and sidecar contents match the registry entry.",
            cancellationToken);

    /// <summary>
    /// A top-level intake file: sidecars are metadata, pending writes wait, blocked or unknown
    /// types are refused; a model artifact is hashed (twice-stable when required), a GGUF must pass
    /// the runtime compatibility check, and both sidecars must be present.
    /// </summary>
    private async Task<LocalModelIntakeCandidate> ClassifyFileAsync(string boundaryPath, string path, CancellationToken cancellationToken)
    {
        // The candidate starts as Blocked with no hash; each check below returns a copy with its
        // decision and findings.
        var name = Path.GetFileName(path);
        var candidate = new LocalModelIntakeCandidate
        {
            Name = name,
            RelativePath = Path.GetRelativePath(GetIntakeDirectory(), path),
            Extension = Path.GetExtension(name).ToLowerInvariant(),
            Format = ClassifyFormat(name),
            Decision = LocalModelIntakeDecision.Blocked
        };
        LocalModelIntakeCandidate Decide(LocalModelIntakeDecision decision, params string[] findings) =>
            candidate with { Decision = decision, Findings = findings };

        // The caller's boundary path is matched as a plain case-insensitive prefix of the resolved
        // file path.
        if (!Path.GetFullPath(path).StartsWith(boundaryPath, StringComparison.OrdinalIgnoreCase))
        {
            return Decide(LocalModelIntakeDecision.Blocked, "Model intake blocked: file is outside the app-local intake directory.");
        }

        // Pending-write markers are checked before the sidecar rule, so a half-written sidecar is
        // reported as pending rather than as metadata.
        if (IsPendingWrite(name))
        {
            return Decide(LocalModelIntakeDecision.PendingWrite, "Model intake waiting: file is still being written.");
        }

        if (LocalModelSidecarPaths.IsSidecarFileName(name))
        {
            return Decide(LocalModelIntakeDecision.MetadataOnly, "Sidecar metadata is read with its artifact.");
        }

        // Links are refused before any hashing, so a linked file is never opened.
        if (IsReparsePoint(path))
        {
            return Decide(LocalModelIntakeDecision.Blocked, "Model intake blocked: linked files are not followed.");
        }

        // Blocked extensions are checked before supported ones, so a type on both lists is
        // refused.
        if (Boundary.BlockedArtifactExtensions.Contains(candidate.Extension, StringComparer.OrdinalIgnoreCase))
        {
            return Decide(LocalModelIntakeDecision.Blocked, "Model intake blocked: framework, script, binary and archive files need a sandboxed conversion first.");
        }

        if (!IsModelArtifact(name))
        {
            return Decide(LocalModelIntakeDecision.Blocked, "Model intake blocked: unsupported file type.");
        }

        // The size and write time are read before and after hashing; the stored size comes from
        // the second read.
        var before = LocalModelFileEvidenceSnapshot.From(fileSystem.GetFileInfo(path));
        var sha256 = await ComputeSha256Async(path, cancellationToken).ConfigureAwait(false);
        var after = LocalModelFileEvidenceSnapshot.From(fileSystem.GetFileInfo(path));
        candidate = candidate with { SizeBytes = after.Length, Sha256 = sha256 };
        // A file that changed during hashing waits as PendingWrite for a later scan rather than
        // being refused.
        if (Boundary.DirectIntakeStableFileRequired && !LocalModelFileEvidenceSnapshot.IsStable(before, after))
        {
            return Decide(LocalModelIntakeDecision.PendingWrite, "Model intake waiting: file changed while it was hashed.");
        }

        var inspection = ggufInspector.Inspect(path);
        if (!inspection.IsAccepted)
        {
            return Decide(LocalModelIntakeDecision.Blocked, [.. inspection.Findings]);
        }

        // Each required suffix is appended to the full artifact path; the message lists the
        // missing names as the artifact name plus that suffix.
        var missing = Boundary.RequiredProcessingSidecars.Where(suffix => !fileSystem.FileExists(path + suffix)).ToList();
        return missing.Count > 0
            ? Decide(LocalModelIntakeDecision.NeedsSidecar, "Model intake needs sidecars: " + string.Join(", ", missing.Select(suffix => name + suffix)) + ".")
            : Decide(LocalModelIntakeDecision.ReadyForVerification, "Ready for verification: artifact hashed and required sidecars are present.");
    }

    /// <summary>
    /// An intake package folder must hold one model artifact with its sidecars and nothing else the
    /// boundary refuses; otherwise the folder itself is one blocked (or pending) candidate.
    /// </summary>
    private async Task<IReadOnlyList<LocalModelIntakeCandidate>> ClassifyDirectoryAsync(string boundaryPath, string path, CancellationToken cancellationToken)
    {
        // The Stage action counts subfolders as a finding and skips the sidecar content check.
        var review = ReviewPackage(path, string.Empty, LocalModelFolderIntakeAction.Stage);
        // Missing sidecars and runtime incompatibility do not block at folder level, because the
        // file check below reports them itself as NeedsSidecar or Blocked.
        var blocking = review.Kinds.Where(kind => kind is not (LocalModelIntakePackageFindingKind.MissingRequiredSidecars or LocalModelIntakePackageFindingKind.RuntimeCompatibilityBlocked)).ToList();
        // A clean folder is replaced in the scan by the candidate for its one selected artifact.
        if (blocking.Count == 0 && review.SelectedArtifactName.Length > 0)
        {
            return [await ClassifyFileAsync(boundaryPath, Path.Combine(path, review.SelectedArtifactName), cancellationToken).ConfigureAwait(false)];
        }

        return
        [
            new LocalModelIntakeCandidate
            {
                Name = Path.GetFileName(path),
                RelativePath = Path.GetRelativePath(GetIntakeDirectory(), path),
                IsDirectory = true,
                Format = LocalModelArtifactFormat.Unknown,
                Decision = blocking.All(kind => kind == LocalModelIntakePackageFindingKind.PendingWriteFiles) ? LocalModelIntakeDecision.PendingWrite : LocalModelIntakeDecision.Blocked,
                Findings = review.Findings
            }
        ];
    }

    /// <summary>
    /// Reads one folder's file names (and, for a selected artifact, its GGUF metadata and, outside
    /// the intake scan, its sidecars' contents) and lists every refusal reason. A folder that cannot
    /// be listed throws during discovery and is a finding otherwise.
    /// </summary>
    private PackageReview ReviewPackage(string folder, string requestedArtifactName, LocalModelFolderIntakeAction action)
    {
        var kinds = new List<LocalModelIntakePackageFindingKind>();
        var details = new List<string>();
        // A linked folder is never listed; its review holds only that one kind.
        if (IsReparsePoint(folder))
        {
            kinds.Add(LocalModelIntakePackageFindingKind.ReparsePointFolder);
            return new PackageReview([], [], string.Empty, [], kinds, FindingTexts(kinds, action, details));
        }

        IReadOnlyList<string> files, folders;
        try
        {
            // Only bare file and folder names are kept; every later check works on names.
            files = fileSystem.ListFiles(folder, "*").Select(file => Path.GetFileName(file)).ToList();
            folders = fileSystem.ListDirectories(folder).Select(item => Path.GetFileName(item)).ToList();
        }
        catch (Exception exception) when (IsFileSystemEnumerationException(exception) && action != LocalModelFolderIntakeAction.Discovery)
        {
            kinds.Add(LocalModelIntakePackageFindingKind.UnreadableFolder);
            return new PackageReview([], [], string.Empty, [], kinds, FindingTexts(kinds, action, details));
        }

        var models = files.Where(IsModelArtifact).ToList();
        // A folder whose own name contains any provider marker is refused, whatever it holds.
        if (Boundary.BlockedProviderMarkers.Any(marker => Path.GetFileName(folder).Contains(marker, StringComparison.OrdinalIgnoreCase)))
        {
            kinds.Add(LocalModelIntakePackageFindingKind.ProviderFolder);
        }

        // A ".git" subfolder or any ".py" file marks the folder as a source repository.
        if (folders.Any(item => item.Equals(".git", StringComparison.OrdinalIgnoreCase)) || files.Any(file => file.EndsWith(".py", StringComparison.OrdinalIgnoreCase)))
        {
            kinds.Add(LocalModelIntakePackageFindingKind.SourceRepository);
        }

        // Subfolders are not a finding in discovery, because discovery descends into them.
        if (action != LocalModelFolderIntakeAction.Discovery && folders.Count > 0)
        {
            kinds.Add(LocalModelIntakePackageFindingKind.NestedFolders);
        }

        if (files.Count == 0)
        {
            kinds.Add(LocalModelIntakePackageFindingKind.EmptyFolder);
        }

        if (files.Any(IsPendingWrite))
        {
            kinds.Add(LocalModelIntakePackageFindingKind.PendingWriteFiles);
        }

        if (files.Any(file => Boundary.BlockedArtifactExtensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase)))
        {
            kinds.Add(LocalModelIntakePackageFindingKind.HardBlockedFiles);
        }

        // Each file's attributes are read; a file whose attributes cannot be read also counts as
        // linked.
        if (files.Any(file => IsReparsePoint(Path.Combine(folder, file))))
        {
            kinds.Add(LocalModelIntakePackageFindingKind.ReparsePointFiles);
        }

        // Files already covered by their own kind (model artifacts, sidecars, pending writes,
        // blocked extensions) are excluded, so this flags only other files, and only when the
        // boundary allows no extras.
        if (!Boundary.PackageFolderExtraFilesAllowed && files.Any(file =>
                !IsModelArtifact(file) && !LocalModelSidecarPaths.IsSidecarFileName(file) && !IsPendingWrite(file) &&
                !Boundary.BlockedArtifactExtensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase)))
        {
            kinds.Add(LocalModelIntakePackageFindingKind.UnsupportedPackageFiles);
        }

        if (models.Any(model => SplitArtifactPattern.IsMatch(model)))
        {
            kinds.Add(LocalModelIntakePackageFindingKind.SplitModelArtifacts);
        }

        // Any model artifact with "mmproj" in its name, in any letter case, adds this kind even
        // when another artifact is selected.
        if (models.Any(model => model.Contains("mmproj", StringComparison.OrdinalIgnoreCase)))
        {
            kinds.Add(LocalModelIntakePackageFindingKind.ProjectionCompanionArtifacts);
        }

        var selected = string.Empty;
        if (requestedArtifactName.Length > 0)
        {
            // The requested name must match a model artifact exactly and case-sensitively, so
            // requesting "Model.gguf" when the folder has "model.gguf" reports not found.
            selected = models.FirstOrDefault(model => string.Equals(model, requestedArtifactName, StringComparison.Ordinal)) ?? string.Empty;
            if (selected.Length == 0)
            {
                kinds.Add(LocalModelIntakePackageFindingKind.SelectedModelArtifactNotFound);
            }
        }
        else if (models.Count == 1)
        {
            // With no request, a single artifact is chosen automatically; none or several adds a
            // finding instead.
            selected = models[0];
        }
        else if (models.Count == 0)
        {
            kinds.Add(LocalModelIntakePackageFindingKind.MissingModelArtifact);
        }
        else
        {
            kinds.Add(LocalModelIntakePackageFindingKind.MultipleModelArtifacts);
        }

        IReadOnlyList<string> packageFiles = [];
        if (selected.Length > 0)
        {
            var selectedPath = Path.Combine(folder, selected);
            // The package list is the artifact followed by its license and inventory sidecar
            // names, derived from the artifact name.
            packageFiles = [selected, Path.GetFileName(LocalModelSidecarPaths.GetLicenseSidecarPath(selected)), Path.GetFileName(LocalModelSidecarPaths.GetInventorySidecarPath(selected))];
            // Skip(1) leaves only the two sidecars, and both must be among the listed files.
            if (!packageFiles.Skip(1).All(files.Contains))
            {
                kinds.Add(LocalModelIntakePackageFindingKind.MissingRequiredSidecars);
            }
            else if (action != LocalModelFolderIntakeAction.Stage && AddSidecarContentFindings(selectedPath, ClassifyFormat(selected), details))
            {
                kinds.Add(LocalModelIntakePackageFindingKind.RejectedSidecarContent);
            }

            // The selected artifact is inspected even when its sidecars are missing, so both kinds
            // can be reported together.
            var inspection = ggufInspector.Inspect(selectedPath);
            if (!inspection.IsAccepted)
            {
                kinds.Add(LocalModelIntakePackageFindingKind.RuntimeCompatibilityBlocked);
                details.AddRange(inspection.Findings);
            }
        }

        return new PackageReview(files, models, selected, packageFiles, kinds, FindingTexts(kinds, action, details));
    }

    /// <summary>
    /// Runs the sidecar content policy on a source folder's sidecars; true when it found a refusal.
    /// </summary>
    private bool AddSidecarContentFindings(string artifactPath, LocalModelArtifactFormat format, List<string> details)
    {
        var findings = new List<string>();
        foreach (var (path, isLicense) in new[] { (LocalModelSidecarPaths.GetLicenseSidecarPath(artifactPath), true), (LocalModelSidecarPaths.GetInventorySidecarPath(artifactPath), false) })
        {
            try
            {
                // The read is awaited synchronously; the parsed document is disposed after the
                // policy runs.
                using var document = JsonDocument.Parse(fileSystem.ReadAllTextAsync(path).GetAwaiter().GetResult());
                if (isLicense)
                {
                    LocalModelSidecarContentPolicy.ValidateLicense(document.RootElement, findings, LocalModelLicenseSidecarFindingText.ForIntake(string.Empty), "license sidecar", string.Empty);
                }
                else
                {
                    LocalModelSidecarContentPolicy.ValidateInventory(document.RootElement, format, findings, LocalModelInventorySidecarFindingText.ForIntake(string.Empty), "inventory sidecar", string.Empty);
                }
            }
            catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException)
            {
                // A sidecar that cannot be read or parsed adds one finding, for example "license
                // sidecar JSON is invalid.", and the other sidecar is still checked.
                findings.Add((isLicense ? "license" : "inventory") + " sidecar JSON is invalid.");
            }
        }

        details.AddRange(findings);
        return findings.Count > 0;
    }

    private static IReadOnlyList<string> FindingTexts(IEnumerable<LocalModelIntakePackageFindingKind> kinds, LocalModelFolderIntakeAction action, IEnumerable<string> details)
    {
        // The prefix names the step: Stage reads "Model intake package blocked: ", so
        // NestedFolders during review becomes "Folder review blocked: a package folder must not
        // hold subfolders."
        var prefix = action switch
        {
            LocalModelFolderIntakeAction.Discovery => "Source discovery",
            LocalModelFolderIntakeAction.Review => "Folder review",
            _ => "Model intake package"
        } + " blocked: ";
        // The default arm gives RuntimeCompatibilityBlocked its text; detail findings follow the
        // kind texts, and exact duplicates are dropped while the first occurrence keeps its place.
        return kinds.Select(kind => prefix + kind switch
            {
                LocalModelIntakePackageFindingKind.ProviderFolder => "the folder names a provider API or credential.",
                LocalModelIntakePackageFindingKind.ReparsePointFolder => "linked folders are not followed.",
                LocalModelIntakePackageFindingKind.SourceRepository => "source repositories and Python files need a sandboxed conversion.",
                LocalModelIntakePackageFindingKind.NestedFolders => "a package folder must not hold subfolders.",
                LocalModelIntakePackageFindingKind.EmptyFolder => "the folder is empty.",
                LocalModelIntakePackageFindingKind.UnreadableFolder => "the folder could not be read.",
                LocalModelIntakePackageFindingKind.PendingWriteFiles => "files are still being written.",
                LocalModelIntakePackageFindingKind.HardBlockedFiles => "framework, script, binary or archive files are present.",
                LocalModelIntakePackageFindingKind.ReparsePointFiles => "linked files are not followed.",
                LocalModelIntakePackageFindingKind.MissingModelArtifact => "no GGUF, ONNX or safetensors artifact was found.",
                LocalModelIntakePackageFindingKind.MissingRequiredSidecars => "the selected artifact needs its .license.json and .inventory.json sidecars.",
                LocalModelIntakePackageFindingKind.MultipleModelArtifacts => "several model artifacts are present; select one.",
                LocalModelIntakePackageFindingKind.SelectedModelArtifactNotFound => "the selected artifact is not a model artifact in the folder.",
                LocalModelIntakePackageFindingKind.SplitModelArtifacts => "split model artifacts are not supported.",
                LocalModelIntakePackageFindingKind.ProjectionCompanionArtifacts => "projection companion artifacts need their own review.",
                LocalModelIntakePackageFindingKind.UnsupportedPackageFiles => "files other than model artifacts and sidecars are present.",
                LocalModelIntakePackageFindingKind.RejectedSidecarContent => "sidecar content was rejected.",
                _ => "the GGUF artifact is not compatible with the managed runtime."
            })
            .Concat(details)
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }

    private static LocalModelSourceFolderDiscoveryCandidate CreateDiscoveryCandidate(string root, string folder, PackageReview review)
    {
        // Discovery reviews never add NestedFolders, so a folder with no other kind is ready even
        // if it has subfolders.
        var requiresSelection = review.Kinds.Contains(LocalModelIntakePackageFindingKind.MultipleModelArtifacts);
        var ready = review.Kinds.Count == 0;
        var name = Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        return new LocalModelSourceFolderDiscoveryCandidate
        {
            SourceFolderRelativePath = Path.GetRelativePath(root, folder),
            SourceFolderName = name,
            IntakePackageRelativePath = new string(name.Select(character => char.IsLetterOrDigit(character) || character is '-' or '_' or '.' ? character : '-').ToArray()).Trim('.'),
            SourceFileCount = review.SourceFileNames.Count,
            SourceFileNames = review.SourceFileNames,
            ModelArtifactNames = review.ModelArtifactNames,
            SelectedModelArtifactName = review.SelectedArtifactName,
            StageReadinessState = ready ? "ReadyForReview" : requiresSelection ? "ArtifactSelectionRequired" : "Blocked",
            RequiredForStageAction = ready ? "Review the folder, then approve the stage copy." : requiresSelection ? "Select one artifact file name." : "Resolve the findings or write the sidecars.",
            RequiresArtifactSelection = requiresSelection,
            ReadyForStage = ready,
            RuntimeExecutionAllowed = false,
            Findings = review.Findings
        };
    }

    /// <summary>
    /// Entry values win over candidate values when an entry exists; the hash falls back to the
    /// candidate's.
    /// </summary>
    private static LocalModelIntakeLedgerCandidateDisposition CreateDisposition(LocalModelIntakeCandidate candidate, LocalModelIntakeDispositionKind kind, LocalModelRegistryEntry? entry) => new()
    {
        Name = candidate.Name,
        RelativePath = candidate.RelativePath,
        IsDirectory = candidate.IsDirectory,
        Format = candidate.Format,
        Decision = candidate.Decision,
        Disposition = kind,
        RegistryStatus = entry?.Status,
        EntryId = entry?.EntryId ?? string.Empty,
        Sha256 = entry?.Sha256 ?? candidate.Sha256,
        ActivationAllowed = false,
        RuntimeExecutionAllowed = false,
        Findings = entry?.Findings ?? candidate.Findings
    };

    /// <summary>
    /// Any decision without its own arm maps to SkippedBeforeVerification.
    /// </summary>
    private static LocalModelIntakeDispositionKind ToDispositionKind(LocalModelIntakeCandidate candidate) => candidate.Decision switch
    {
        LocalModelIntakeDecision.NeedsSidecar => LocalModelIntakeDispositionKind.NeedsSidecar,
        LocalModelIntakeDecision.MetadataOnly => LocalModelIntakeDispositionKind.MetadataOnly,
        LocalModelIntakeDecision.PendingWrite => LocalModelIntakeDispositionKind.PendingWrite,
        LocalModelIntakeDecision.Blocked => LocalModelIntakeDispositionKind.BlockedBeforeVerification,
        _ => LocalModelIntakeDispositionKind.SkippedBeforeVerification
    };

    /// <summary>
    /// Sidecar suffixes are checked before extensions, so an artifact name followed by a sidecar
    /// suffix is a sidecar, not a model.
    /// </summary>
    private static LocalModelArtifactFormat ClassifyFormat(string fileName)
    {
        if (fileName.EndsWith(LocalModelSidecarPaths.LicenseSuffix, StringComparison.OrdinalIgnoreCase))
        {
            return LocalModelArtifactFormat.LicenseSidecar;
        }

        if (fileName.EndsWith(LocalModelSidecarPaths.InventorySuffix, StringComparison.OrdinalIgnoreCase))
        {
            return LocalModelArtifactFormat.InventorySidecar;
        }

        // Extensions are lowercased first, so "model.GGUF" is Gguf; only the last extension
        // counts, so "x.tar.gz" is Archive through ".gz", and ".bin" is Unknown.
        return Path.GetExtension(fileName).ToLowerInvariant() switch
        {
            ".gguf" => LocalModelArtifactFormat.Gguf,
            ".onnx" => LocalModelArtifactFormat.Onnx,
            ".safetensors" => LocalModelArtifactFormat.Safetensors,
            ".zip" or ".tar" or ".gz" or ".7z" => LocalModelArtifactFormat.Archive,
            ".py" or ".ipynb" => LocalModelArtifactFormat.SourceRepository,
            ".pt" or ".pth" or ".ckpt" or ".pb" or ".h5" => LocalModelArtifactFormat.RawFrameworkArtifact,
            _ => LocalModelArtifactFormat.Unknown
        };
    }

    /// <summary>
    /// Only the extension decides, case-insensitively against the boundary's supported list.
    /// </summary>
    private static bool IsModelArtifact(string fileName) =>
        Boundary.SupportedModelExtensions.Contains(Path.GetExtension(fileName), StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Markers are matched as case-insensitive name endings.
    /// </summary>
    private static bool IsPendingWrite(string fileName) =>
        Boundary.PendingWriteFileMarkers.Any(marker => fileName.EndsWith(marker, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Rejects empty, "." and "..", any name with a directory part such as "a/b", invalid file-name
    /// characters, and backslashes, which are valid file-name characters on Unix-like systems but
    /// separators on Windows.
    /// </summary>
    private static bool IsSafeName(string name) =>
        name.Length > 0 && name is not ("." or "..") &&
        string.Equals(Path.GetFileName(name), name, StringComparison.Ordinal) &&
        name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && !name.Contains('\\', StringComparison.Ordinal);

    private bool IsReparsePoint(string path)
    {
        try
        {
            // A file or folder whose attributes cannot be read is treated as linked, so it is
            // refused or skipped rather than followed.
            return (fileSystem.GetAttributes(path) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
        }
        catch (Exception exception) when (IsFileSystemEnumerationException(exception))
        {
            return true;
        }
    }

    /// <summary>
    /// ArgumentException and NotSupportedException are included so malformed paths are handled like
    /// unreadable ones.
    /// </summary>
    private static bool IsFileSystemEnumerationException(Exception exception) =>
        exception is IOException or UnauthorizedAccessException or System.Security.SecurityException or ArgumentException or NotSupportedException;

    /// <summary>
    /// The trailing separator keeps "C:\Models2" from counting as inside "C:\Models".
    /// </summary>
    private static string EnsureTrailingSeparator(string path) =>
        Path.EndsInDirectorySeparator(path) ? path : path + Path.DirectorySeparatorChar;

    /// <summary>
    /// Both sides are resolved first, and a path counts as under itself: IsUnder("C:\Models",
    /// "C:\Models\") is true.
    /// </summary>
    private static bool IsUnder(string path, string root) =>
        EnsureTrailingSeparator(Path.GetFullPath(path)).StartsWith(EnsureTrailingSeparator(Path.GetFullPath(root)), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Trailing separators and letter case are ignored, so "C:\Intake" equals "c:\intake\".
    /// </summary>
    private static bool PathsEqual(string left, string right) =>
        string.Equals(EnsureTrailingSeparator(Path.GetFullPath(left)), EnsureTrailingSeparator(Path.GetFullPath(right)), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The same helper is passed as a delegate to the stored-snapshot check, so commit and health
    /// checks hash identically.
    /// </summary>
    private Task<string> ComputeSha256Async(string path, CancellationToken cancellationToken) =>
        LocalModelSidecarEvidence.ComputeSha256Async(fileSystem, path, cancellationToken);

    /// <summary>
    /// Lowercase hex, 64 characters for SHA-256.
    /// </summary>
    private static string ComputeSha256(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();

    /// <summary>
    /// Hashes a source file between two metadata reads; a file that moved meanwhile is refused.
    /// </summary>
    private async Task<ContentAddressedSnapshotSourceEvidence> ReadSourceEvidenceAsync(string path, string evidenceLabel, CancellationToken cancellationToken)
    {
        var before = LocalModelFileEvidenceSnapshot.From(fileSystem.GetFileInfo(path));
        // A missing file is not hashed, and IsStable then fails, so it is reported as changed
        // evidence rather than as missing.
        var sha256 = before.Exists ? await ComputeSha256Async(path, cancellationToken).ConfigureAwait(false) : string.Empty;
        var after = LocalModelFileEvidenceSnapshot.From(fileSystem.GetFileInfo(path));
        return LocalModelFileEvidenceSnapshot.IsStable(before, after)
            ? new ContentAddressedSnapshotSourceEvidence(sha256, after.Length)
            : throw ContentAddressedSnapshotCommitException.SourceEvidenceChanged(evidenceLabel);
    }

    /// <summary>
    /// Both streams are disposed even when the copy fails; the target is opened through the file
    /// system's create call.
    /// </summary>
    private async Task CopyFileAsync(string sourcePath, string targetPath, CancellationToken cancellationToken)
    {
        await using var source = fileSystem.OpenRead(sourcePath);
        await using var target = fileSystem.OpenCreate(targetPath);
        await source.CopyToAsync(target, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// One content-addressed snapshot: a folder named by the artifact's SHA-256 holding the
    /// artifact and its two sidecars under their intake names.
    /// </summary>
    private sealed record ContentAddressedSnapshotPaths(string SnapshotDirectory, string ArtifactFileName)
    {
        /// <summary>
        /// The artifact sits directly in the snapshot folder, and the sidecar paths are derived
        /// from it with the same rule as intake.
        /// </summary>
        public string ArtifactPath => Path.Combine(SnapshotDirectory, ArtifactFileName);

        public string LicenseSidecarPath => LocalModelSidecarPaths.GetLicenseSidecarPath(ArtifactPath);

        public string InventorySidecarPath => LocalModelSidecarPaths.GetInventorySidecarPath(ArtifactPath);
    }

    /// <summary>
    /// Paths are relative to the content store root.
    /// </summary>
    private sealed partial record ContentAddressedSnapshotCommit(
        string ArtifactRelativePath,
        string LicenseSidecarRelativePath,
        string LicenseSidecarSha256,
        string InventorySidecarRelativePath,
        string InventorySidecarSha256,
        IReadOnlyList<LocalModelAssociatedArtifact> AssociatedArtifacts);

    /// <summary>
    /// Where one intake candidate's files are; PackageDirectory is empty for a top-level file.
    /// </summary>
    private sealed record LocalModelIntakeCandidateSource(
        string ArtifactPath,
        string LicenseSidecarPath,
        string InventorySidecarPath,
        IReadOnlyList<string> AssociatedArtifactPaths,
        string PackageDirectory);

    /// <summary>
    /// What processing one candidate decided, and which of its intake files may be removed.
    /// </summary>
    private sealed record LocalModelIntakeCandidateProcessingOutcome(
        LocalModelRegistryEntry Entry,
        LocalModelIntakeDispositionKind Disposition,
        bool CleanupIntakeArtifact,
        bool CleanupIntakeSidecars)
    {
        /// <summary>
        /// Already stored content allows deleting both the intake artifact and its sidecars.
        /// </summary>
        public static LocalModelIntakeCandidateProcessingOutcome AlreadyStored(LocalModelRegistryEntry entry) =>
            new(entry, LocalModelIntakeDispositionKind.AlreadyStored, true, true);

        /// <summary>
        /// Stored or BlockedDuringVerification depends only on the stored flag; the cleanup flags
        /// are passed separately.
        /// </summary>
        public static LocalModelIntakeCandidateProcessingOutcome Processed(LocalModelRegistryEntry entry, bool stored, bool cleanupIntakeArtifact, bool cleanupIntakeSidecars) =>
            new(entry, stored ? LocalModelIntakeDispositionKind.Stored : LocalModelIntakeDispositionKind.BlockedDuringVerification, cleanupIntakeArtifact, cleanupIntakeSidecars);
    }

    private sealed record PackageReview(
        IReadOnlyList<string> SourceFileNames,
        IReadOnlyList<string> ModelArtifactNames,
        string SelectedArtifactName,
        IReadOnlyList<string> PackageFileNames,
        IReadOnlyList<LocalModelIntakePackageFindingKind> Kinds,
        IReadOnlyList<string> Findings)
    {
        /// <summary>
        /// Shared empty review used when a folder is refused before it is read.
        /// </summary>
        public static PackageReview Empty { get; } = new([], [], string.Empty, [], [], []);
    }

    private sealed partial record ContentAddressedSnapshotCommit;

    /// <summary>
    /// The hash and the byte length taken from the second metadata read.
    /// </summary>
    private sealed record ContentAddressedSnapshotSourceEvidence(
        string Sha256,
        long SizeBytes);

    private sealed record LocalModelFileEvidenceSnapshot(
        bool Exists,
        long Length,
        DateTime LastWriteTimeUtc)
    {
        /// <summary>
        /// A missing file records length 0 together with whatever write time FileInfo reports.
        /// </summary>
        public static LocalModelFileEvidenceSnapshot From(FileInfo fileInfo) =>
            new(
                fileInfo.Exists,
                fileInfo.Exists ? fileInfo.Length : 0,
                fileInfo.LastWriteTimeUtc);

        /// <summary>
        /// Stable means both reads saw the file, with equal lengths and equal last-write times.
        /// </summary>
        public static bool IsStable(LocalModelFileEvidenceSnapshot before, LocalModelFileEvidenceSnapshot after) =>
            before.Exists &&
            after.Exists &&
            before.Length == after.Length &&
            before.LastWriteTimeUtc == after.LastWriteTimeUtc;
    }

    private sealed record ContentAddressedSnapshotCommitPlan(
        ContentAddressedSnapshotPaths Paths,
        ContentAddressedSnapshotCommitFile Artifact,
        ContentAddressedSnapshotCommitFile LicenseSidecar,
        ContentAddressedSnapshotCommitFile InventorySidecar,
        IReadOnlyList<ContentAddressedSnapshotCommitFile> AssociatedArtifacts)
    {
        /// <summary>
        /// Order here is the commit order: artifact, license, inventory, then associated files.
        /// </summary>
        public IReadOnlyList<ContentAddressedSnapshotCommitFile> Files =>
            [Artifact, LicenseSidecar, InventorySidecar, .. AssociatedArtifacts];

        /// <summary>
        /// Relative paths are computed against the content root, which is the form
        /// GarbageCollectAsync splits to find snapshot folders.
        /// </summary>
        public ContentAddressedSnapshotCommit ToCommit(string rootDirectory)
        {
            var artifactRelativePath = Path.GetRelativePath(rootDirectory, Artifact.StoredPath);
            var licenseRelativePath = Path.GetRelativePath(rootDirectory, LicenseSidecar.StoredPath);
            var licenseSha256 = LicenseSidecar.Sha256;
            var inventoryRelativePath = Path.GetRelativePath(rootDirectory, InventorySidecar.StoredPath);
            var inventorySha256 = InventorySidecar.Sha256;
            var associatedArtifacts = new List<LocalModelAssociatedArtifact>();
            associatedArtifacts.AddRange(AssociatedArtifacts.Select(file => new LocalModelAssociatedArtifact
            {
                FileName = Path.GetFileName(file.StoredPath) ?? string.Empty,
                Role = file.Role,
                StoredRelativePath = Path.GetRelativePath(rootDirectory, file.StoredPath),
                Sha256 = file.Sha256,
                SizeBytes = file.SizeBytes
            }));

            return new ContentAddressedSnapshotCommit(
                artifactRelativePath,
                licenseRelativePath,
                licenseSha256,
                inventoryRelativePath,
                inventorySha256,
                associatedArtifacts);
        }
    }

    private sealed record ContentAddressedSnapshotCommitFile(
        ContentAddressedSnapshotCommitFileKind Kind,
        string SourcePath,
        string StagedPath,
        string StoredPath,
        string Sha256,
        long SizeBytes,
        string Role = "")
    {
        /// <summary>
        /// For example, Artifact gives "stored artifact", which commit findings quote.
        /// </summary>
        public string EvidenceLabel => GetEvidenceLabel(Kind);

        public static string GetEvidenceLabel(ContentAddressedSnapshotCommitFileKind kind) =>
            kind switch
            {
                ContentAddressedSnapshotCommitFileKind.Artifact => "stored artifact",
                ContentAddressedSnapshotCommitFileKind.LicenseSidecar => "stored license sidecar",
                ContentAddressedSnapshotCommitFileKind.InventorySidecar => "stored inventory sidecar",
                ContentAddressedSnapshotCommitFileKind.AssociatedArtifact => "stored associated artifact",
                _ => "stored file"
            };
    }

    /// <summary>
    /// Findings always holds three lines: the processing line, the commit detail and the
    /// preservation line; staging reports the second one.
    /// </summary>
    private sealed class ContentAddressedSnapshotCommitException : InvalidOperationException
    {
        private ContentAddressedSnapshotCommitException(string message, IReadOnlyList<string> findings)
            : base(message)
        {
            Findings = findings;
        }

        public IReadOnlyList<string> Findings { get; }

        public static ContentAddressedSnapshotCommitException ExistingImmutableDestinationMismatch(ContentAddressedSnapshotCommitFile file) =>
            Create(
                $"existing {file.EvidenceLabel} hash mismatch",
                $"existing {file.EvidenceLabel} hash did not match the incoming verified SHA-256.");

        public static ContentAddressedSnapshotCommitException StagedHashMismatch(ContentAddressedSnapshotCommitFile file) =>
            Create(
                $"staged {file.EvidenceLabel} hash mismatch",
                $"staged {file.EvidenceLabel} hash did not match the incoming verified SHA-256.");

        public static ContentAddressedSnapshotCommitException SourceEvidenceChanged(string evidenceLabel) =>
            Create(
                $"source {evidenceLabel} evidence changed",
                $"source {evidenceLabel} changed while SHA-256 evidence was being created.");

        public static ContentAddressedSnapshotCommitException SourceHashMismatch(string evidenceLabel) =>
            Create(
                $"source {evidenceLabel} hash mismatch",
                $"source {evidenceLabel} hash did not match the verified intake candidate SHA-256.");

        public static ContentAddressedSnapshotCommitException SourceSizeMismatch(string evidenceLabel) =>
            Create(
                $"source {evidenceLabel} size mismatch",
                $"source {evidenceLabel} size did not match the verified intake candidate byte count.");

        /// <summary>
        /// For example, SourceHashMismatch("artifact") has the message "source artifact hash
        /// mismatch", and its first finding wraps that message in "Processing blocked: ...".
        /// </summary>
        private static ContentAddressedSnapshotCommitException Create(string message, string finding) =>
            new(
                message,
                [
                    $"Processing blocked: content-addressed storage commit failed ({message}).",
                    $"Content-addressed commit blocked: {finding}",
                    "Registry activation state was preserved; restaged intake candidate remains for review."
                ]);
    }

    /// <summary>
    /// Records final files created during one commit so a failure can remove them again.
    /// </summary>
    private sealed class ContentAddressedSnapshotRollbackTracker
    {
        private readonly List<string> createdFinalPaths = [];

        public IReadOnlyList<string> CreatedFinalPaths => createdFinalPaths;

        public void TrackCreatedFinalPath(string path)
        {
            createdFinalPaths.Add(path);
        }

        public void Rollback(IFileSystem fileSystem)
        {
            // Paths are deleted newest first, so the files created last are removed first.
            foreach (var path in createdFinalPaths.AsEnumerable().Reverse())
            {
                fileSystem.DeleteFile(path);
            }
        }
    }
}
