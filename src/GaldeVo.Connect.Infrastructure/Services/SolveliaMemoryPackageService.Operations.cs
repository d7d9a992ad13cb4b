using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed partial class SolveliaMemoryPackageService : ISolveliaMemoryPackageService
{
    public async Task<SolveliaMemoryPackageScanResult> ScanPackagesAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        EnsureUtc(generatedUtc, nameof(generatedUtc));
        var intakeDirectory = GetIntakeDirectory();
        // Created before listing, so a first scan finds an empty folder instead of a missing one.
        fileSystem.CreateDirectory(intakeDirectory);
        var candidates = new List<SolveliaMemoryPackageCandidate>();
        foreach (var packagePath in fileSystem.ListFiles(intakeDirectory, "*"))
        {
            // Files are inspected one at a time, in listing order.
            candidates.Add(await InspectPackageCandidateAsync(packagePath, intakeDirectory, cancellationToken).ConfigureAwait(false));
        }

        return new SolveliaMemoryPackageScanResult
        {
            GeneratedUtc = generatedUtc,
            IntakeDirectory = intakeDirectory,
            Boundary = Boundary,
            Candidates = candidates
        };
    }

    public async Task<SolveliaMemoryPackagePreviewResult> PreviewPackageAsync(
        string packageFileName,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        EnsureUtc(generatedUtc, nameof(generatedUtc));
        var intakeDirectory = GetIntakeDirectory();
        // A null name becomes empty, which resolves to the intake folder itself. Path.Combine
        // returns the name alone when it is rooted, and GetFullPath collapses "..", so the path
        // can lie outside intake. InspectPackageCandidateAsync receives both the path and the
        // intake folder and decides readiness.
        var packagePath = Path.GetFullPath(Path.Combine(intakeDirectory, packageFileName ?? string.Empty));
        var candidate = await InspectPackageCandidateAsync(packagePath, intakeDirectory, cancellationToken).ConfigureAwait(false);
        var preview = new SolveliaMemoryPackagePreviewResult
        {
            GeneratedUtc = generatedUtc,
            IntakeDirectory = intakeDirectory,
            Candidate = candidate,
            Message = "Package preview blocked: the package is not a ready .solvelia file in intake.",
            Findings = candidate.Findings
        };
        // A ready candidate with no hash is one whose file does not exist.
        if (!candidate.ReadyForValidation || candidate.Sha256.Length == 0)
        {
            // Without a ready candidate the package is never validated. The preview keeps its
            // blocked message and the candidate's findings.
            return preview;
        }

        var validation = await ValidatePackageAsync(packagePath, cancellationToken).ConfigureAwait(false);
        // Candidate findings come first, followed by the validation findings.
        return preview with
        {
            Outcome = validation.IsAccepted ? SolveliaMemoryPackageOutcome.Success : SolveliaMemoryPackageOutcome.Blocked,
            Message = validation.IsAccepted
                ? "Package passed local SOLVELIA validation and is ready for import approval."
                : "Package is blocked by local SOLVELIA validation.",
            ReadyForImportApproval = validation.IsAccepted,
            Findings = [.. candidate.Findings, .. validation.Findings]
        };
    }

    public async Task<SolveliaMemoryPackageProcessResult> ProcessIntakeAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        var scan = await ScanPackagesAsync(generatedUtc, cancellationToken).ConfigureAwait(false);
        var items = new List<SolveliaMemoryPackageIntakeItemResult>();
        foreach (var candidate in scan.Candidates)
        {
            // Only ready candidates are imported, and by name, so ImportPackageAsync resolves and
            // inspects each file again instead of trusting the scan.
            items.Add(candidate.ReadyForValidation
                ? SolveliaMemoryPackageIntakeItemResult.FromImportResult(
                    candidate,
                    await ImportPackageAsync(candidate.Name, generatedUtc, cancellationToken).ConfigureAwait(false))
                : SolveliaMemoryPackageIntakeItemResult.BlockedBeforeImport(candidate));
        }

        var importedCount = items.Count(item => item.IsImported);
        var blockedCount = items.Count(item => item.IsBlocked);
        return new SolveliaMemoryPackageProcessResult
        {
            GeneratedUtc = generatedUtc,
            IntakeDirectory = scan.IntakeDirectory,
            Outcome = blockedCount == 0 ? SolveliaMemoryPackageOutcome.Success : SolveliaMemoryPackageOutcome.Blocked,
            Message = $"Processed {items.Count} intake package(s): {importedCount} imported, {blockedCount} blocked. Runtime remains disabled.",
            ScannedCount = items.Count,
            ReadyCount = scan.Candidates.Count(candidate => candidate.ReadyForValidation),
            ImportedCount = importedCount,
            BlockedCount = blockedCount,
            Candidates = scan.Candidates,
            ImportedProfiles = items.Where(item => item.IsImported).Select(item => item.ImportedProfile!).ToList(),
            BlockedPackageNames = items.Where(item => item.IsBlocked).Select(item => item.PackageName).ToList(),
            Registry = await LoadRegistryAsync(cancellationToken).ConfigureAwait(false),
            Findings = items.SelectMany(item => item.Findings).ToList()
        };
    }

    public Task<SolveliaMemoryProfileRegistryDocument> LoadRegistryAsync(CancellationToken cancellationToken = default) =>
        registryStore.ReadAsync(GetRegistryPath(), cancellationToken);

    public async Task<IReadOnlyList<SolveliaMemoryLoadSessionPortableCopyPlan>> ListLoadSessionPortableCopyPlansAsync(
        CancellationToken cancellationToken = default)
    {
        var registry = await LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        var wikiResolver = SolveliaLongTermWikiPathResolver.Create(GetLongTermWikiDirectory());
        var plans = new List<SolveliaMemoryLoadSessionPortableCopyPlan>();
        foreach (var session in registry.LoadSessions)
        {
            // A missing profile leaves both paths empty, which reports both the archive finding
            // and the profile finding.
            var profile = registry.Profiles.FirstOrDefault(item => string.Equals(item.ProfileId, session.ProfileId, StringComparison.OrdinalIgnoreCase));
            var archivePath = profile is null ? string.Empty : ResolveStoragePath(profile.PackageRelativePath);
            var profilePath = profile is null ? string.Empty : ResolveStoragePath(profile.ProfileRelativePath);
            var sessionPath = ResolveStoragePath(session.SessionRelativePath);
            // A root the resolver rejects leaves the path empty, which the check below reports as
            // missing.
            var wikiRootPath = wikiResolver.TryResolveRoot(session.LongTermMemoryRootRelativePath, out var wikiRoot) ? wikiRoot.RootPath : string.Empty;
            var findings = new List<string>();
            if (profile is null || !fileSystem.FileExists(archivePath))
            {
                findings.Add("Imported package archive is missing.");
            }

            if (profile is null || !fileSystem.DirectoryExists(profilePath))
            {
                findings.Add("Expanded profile folder is missing.");
            }

            if (!fileSystem.FileExists(sessionPath))
            {
                findings.Add("Load session document is missing.");
            }

            if (wikiRootPath.Length == 0 || !fileSystem.DirectoryExists(wikiRootPath))
            {
                findings.Add("Long-term wiki root is missing.");
            }

            // Every character that is not an ASCII letter or digit becomes '-'. Dashes are then
            // trimmed from both ends only. "My Wiki!" gives "My-Wiki", "a  b" gives "a--b", and a
            // name with no ASCII letters or digits gives an empty string.
            var folderName = new string(session.DisplayName.Select(character => char.IsAsciiLetterOrDigit(character) ? character : '-').ToArray()).Trim('-');
            // The portable folder name is the cleaned display name, or "solvelia" when nothing is
            // left, plus the last eight characters of the session id. Math.Min keeps the range
            // valid for ids shorter than eight. For "My Wiki!" and id "load-1234abcd5678" it is
            // "My-Wiki-abcd5678".
            plans.Add(new SolveliaMemoryLoadSessionPortableCopyPlan
            {
                LoadSessionId = session.LoadSessionId,
                AppInstanceId = session.AppInstanceId,
                IsCurrentForAppInstance = session.IsCurrentForAppInstance,
                ProfileId = session.ProfileId,
                DisplayName = session.DisplayName,
                PackageArchiveRelativePath = profile?.PackageRelativePath ?? string.Empty,
                PackageArchivePath = archivePath,
                ExpandedProfileRelativePath = profile?.ProfileRelativePath ?? string.Empty,
                ExpandedProfilePath = profilePath,
                LoadSessionDocumentRelativePath = session.SessionRelativePath,
                LoadSessionDocumentPath = sessionPath,
                LongTermMemoryRootId = session.LongTermMemoryRootId,
                LongTermWikiRootRelativePath = session.LongTermMemoryRootRelativePath,
                LongTermWikiRootPath = wikiRootPath,
                PortableFolderName = $"{(folderName.Length == 0 ? "solvelia" : folderName)}-{session.LoadSessionId[^Math.Min(8, session.LoadSessionId.Length)..]}",
                LongTermMemoryMode = session.LongTermMemoryMode,
                ReadyForLocalCopy = findings.Count == 0,
                CopyPortable = true,
                AutoExportAllowed = false,
                RuntimeExecutionAllowed = false,
                Findings = findings
            });
        }

        return plans;
    }

    /// <summary>
    /// Imports a validated package from intake: its files become the profile folder, the package
    /// moves to the imported packages folder, and the registry lists the profile.
    /// </summary>
    public async Task<SolveliaMemoryPackageOperationResult> ImportPackageAsync(
        string packageFileName,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        EnsureUtc(generatedUtc, nameof(generatedUtc));
        const SolveliaMemoryPackageAction action = SolveliaMemoryPackageAction.Import;
        var intakeDirectory = GetIntakeDirectory();
        // Resolved the same way as in PreviewPackageAsync; readiness is decided by the inspection
        // below.
        var packagePath = Path.GetFullPath(Path.Combine(intakeDirectory, packageFileName ?? string.Empty));
        var candidate = await InspectPackageCandidateAsync(packagePath, intakeDirectory, cancellationToken).ConfigureAwait(false);
        var registry = await LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        if (!candidate.ReadyForValidation || candidate.Sha256.Length == 0)
        {
            return await RecordAsync(Blocked(action, generatedUtc, registry, "Import blocked: the package is not a ready .solvelia file in intake.", candidate.Findings) with { Candidate = candidate }, cancellationToken).ConfigureAwait(false);
        }

        var validation = await ValidatePackageAsync(packagePath, cancellationToken).ConfigureAwait(false);
        if (!validation.IsAccepted)
        {
            return await RecordAsync(Blocked(action, generatedUtc, registry, "Import blocked by SOLVELIA package validation.", validation.Findings) with { Candidate = candidate }, cancellationToken).ConfigureAwait(false);
        }

        string profileId;
        string displayName;
        // Runs only after validation accepted the package. GetEntry returns null for an absent
        // entry, so this step depends on the manifest being present in the archive.
        await using (var stream = fileSystem.OpenRead(packagePath))
        using (var archive = new System.IO.Compression.ZipArchive(stream))
        await using (var manifestStream = archive.GetEntry(ManifestPath)!.Open())
        using (var manifest = await JsonDocument.ParseAsync(manifestStream, cancellationToken: cancellationToken).ConfigureAwait(false))
        {
            profileId = ReadString(manifest.RootElement, "profileId");
            displayName = ReadString(manifest.RootElement, "displayName").Trim();
        }

        var profileDirectory = GetProfileDirectory(profileId);
        // Extraction reads the package at its intake path, so it must run before the move. The
        // registry is written last; a failure between these steps leaves the extracted folder and
        // the moved package without the registry listing this import.
        await ExtractValidatedEntriesAsync(packagePath, validation.Entries, profileDirectory, cancellationToken).ConfigureAwait(false);
        var importedPath = Path.Combine(GetImportedPackagesDirectory(), candidate.Name);
        await fileSystem.AtomicReplaceAsync(packagePath, importedPath, cancellationToken).ConfigureAwait(false);
        // An empty display name, or one with control characters, falls back to the profile id.
        var profile = new SolveliaMemoryProfileEntry
        {
            ProfileId = profileId,
            DisplayName = displayName.Length == 0 || displayName.Any(char.IsControl) ? profileId : displayName,
            PackageName = candidate.Name,
            PackageSha256 = candidate.Sha256,
            PackageRelativePath = ToStorageRelativePath(importedPath),
            ProfileRelativePath = ToStorageRelativePath(profileDirectory),
            UaiRelativePath = ToStorageRelativePath(Path.Combine(profileDirectory, ".uai")),
            DefaultLongTermWikiRelativePath = $"Profiles/{profileId}",
            Status = SolveliaMemoryProfileStatus.Imported,
            FileCount = validation.Entries.Count,
            UncompressedBytes = validation.UncompressedBytes,
            SwitchAllowed = true,
            RuntimeExecutionAllowed = false,
            ImportedUtc = generatedUtc,
            Findings = ["Imported through SOLVELIA package validation; memory grants no runtime, tool, network or export authority."]
        };
        // Any entry with the same id, in any letter case, is dropped and the new one appended, so
        // a re-import replaces the old entry. The new entry sets no ActivatedUtc.
        registry = registry with
        {
            UpdatedUtc = generatedUtc,
            Profiles = [.. registry.Profiles.Where(item => !string.Equals(item.ProfileId, profileId, StringComparison.OrdinalIgnoreCase)), profile]
        };
        await registryStore.WriteAsync(GetRegistryPath(), registry, cancellationToken).ConfigureAwait(false);
        return await RecordAsync(Succeeded(action, generatedUtc, registry, profile, $"Imported SOLVELIA profile {profile.DisplayName}. Load it before chat uses its memory.", validation.Findings)
            with { Candidate = candidate }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Records a load session for the app instance and makes it the instance's current one. An
    /// isolated load uses the profile's own wiki root; a shared load names a shared root.
    /// </summary>
    public async Task<SolveliaMemoryPackageOperationResult> LoadProfileAsync(
        string profileId,
        DateTimeOffset generatedUtc,
        string longTermMemoryRootId = "",
        bool useSharedLongTermMemory = false,
        string appInstanceId = "",
        CancellationToken cancellationToken = default)
    {
        EnsureUtc(generatedUtc, nameof(generatedUtc));
        const SolveliaMemoryPackageAction action = SolveliaMemoryPackageAction.LoadProfile;
        var resolvedAppInstanceId = ResolveAppInstanceId(appInstanceId);
        var registry = await LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        var profile = FindImportedProfile(registry, profileId);
        if (profile is null)
        {
            return await RecordAsync(Blocked(action, generatedUtc, registry, "Load blocked: the profile is not an imported SOLVELIA profile."), cancellationToken).ConfigureAwait(false);
        }

        var safety = await CheckProfileManifestLoadSafetyAsync(profile.ProfileId, cancellationToken).ConfigureAwait(false);
        // An isolated load always gets the id "isolated-{profileId}". A shared load uses the
        // caller's trimmed id, with null treated as empty, and that id must still pass
        // IsPortableIdentifier below.
        var rootId = useSharedLongTermMemory ? (longTermMemoryRootId ?? string.Empty).Trim() : $"isolated-{profile.ProfileId}";
        // An existing root with the same id, in any letter case, wins over the one built here. Its
        // stored RootRelativePath and Mode then apply, even when useSharedLongTermMemory says
        // otherwise.
        var memoryRoot = registry.LongTermMemoryRoots.FirstOrDefault(root => string.Equals(root.MemoryRootId, rootId, StringComparison.OrdinalIgnoreCase))
            ?? new SolveliaLongTermMemoryRoot
            {
                MemoryRootId = rootId,
                DisplayName = useSharedLongTermMemory ? rootId : $"{profile.DisplayName} wiki",
                RootRelativePath = useSharedLongTermMemory ? $"Shared/{rootId}" : $"Profiles/{profile.ProfileId}",
                PortableFolderName = rootId,
                Mode = useSharedLongTermMemory ? SolveliaLongTermMemoryMode.Shared : SolveliaLongTermMemoryMode.Isolated,
                CreatedUtc = generatedUtc,
                AutoExportAllowed = false,
                CopyPortable = Boundary.PortableLongTermWikiFolders
            };
        var resolver = SolveliaLongTermWikiPathResolver.Create(GetLongTermWikiDirectory());
        if (!safety.IsAccepted || !IsPortableIdentifier(rootId) || !resolver.TryResolveRoot(memoryRoot.RootRelativePath, out var wikiRoot))
        {
            // The root id finding is added only when the id fails. When only the resolver fails
            // and safety has no findings, Blocked falls back to the message as the finding.
            return await RecordAsync(Blocked(action, generatedUtc, registry, "Load blocked: the profile or its long-term memory root did not pass SOLVELIA load gates.",
                [.. safety.Findings, .. IsPortableIdentifier(rootId) ? Array.Empty<string>() : ["Long-term memory root id must be a portable identifier."]]) with { Profile = profile }, cancellationToken).ConfigureAwait(false);
        }

        // A new wiki root starts with the files an LLM wiki folder is expected to hold.
        foreach (var requiredPath in Boundary.LongTermWikiRequiredPaths)
        {
            // Only missing files are created; existing wiki files are never overwritten. They are
            // written before the session, so a later failure still leaves them in place.
            var wikiFile = Path.Combine(wikiRoot.RootPath, ToPlatformPath(requiredPath));
            if (!fileSystem.FileExists(wikiFile))
            {
                await WriteTextAsync(wikiFile, $"# {memoryRoot.DisplayName}: {requiredPath}\n", cancellationToken).ConfigureAwait(false);
            }
        }

        var loadSessionId = NewId("load", generatedUtc);
        var sessionPath = Path.Combine(GetLoadSessionsDirectory(), loadSessionId + ".json");
        var session = new SolveliaMemoryLoadSession
        {
            LoadSessionId = loadSessionId,
            AppInstanceId = resolvedAppInstanceId,
            IsCurrentForAppInstance = true,
            ProfileId = profile.ProfileId,
            DisplayName = profile.DisplayName,
            UaiRelativePath = profile.UaiRelativePath,
            SessionRelativePath = ToStorageRelativePath(sessionPath),
            LongTermMemoryRootId = memoryRoot.MemoryRootId,
            LongTermMemoryRootRelativePath = memoryRoot.RootRelativePath,
            LongTermMemoryMode = memoryRoot.Mode,
            LoadedUtc = generatedUtc,
            RuntimeExecutionAllowed = false
        };
        // The session document is written before the registry. A failure in the registry write
        // leaves a session file that the registry does not list.
        await new AtomicJsonFileStore<SolveliaMemoryLoadSessionDocument>(fileSystem, GaldeVoJsonContext.Default.SolveliaMemoryLoadSessionDocument, () => new())
            .WriteAsync(sessionPath, new SolveliaMemoryLoadSessionDocument { GeneratedUtc = generatedUtc, Session = session, Findings = ["Memory grants no runtime, tool, network, provider API or export authority."] }, cancellationToken)
            .ConfigureAwait(false);

        // Every session marked current for the same resolved app instance is cleared. After the
        // write, the new session is the only current one for this instance.
        var repair = RetireCurrentLoadSessions(registry.LoadSessions, resolvedAppInstanceId);
        registry = registry with
        {
            UpdatedUtc = generatedUtc,
            LastLoadedProfileId = profile.ProfileId,
            Profiles = registry.Profiles.Select(item => item == profile ? item with { ActivatedUtc = generatedUtc } : item).ToList(),
            LongTermMemoryRoots = [.. registry.LongTermMemoryRoots.Where(root => root != memoryRoot), memoryRoot],
            LoadSessions = [.. repair.Sessions, session]
        };
        await registryStore.WriteAsync(GetRegistryPath(), registry, cancellationToken).ConfigureAwait(false);
        return await RecordAsync(Succeeded(action, generatedUtc, registry, profile with { ActivatedUtc = generatedUtc },
            $"Loaded SOLVELIA profile {profile.DisplayName} for app instance {resolvedAppInstanceId} with {memoryRoot.Mode} long-term memory. Runtime remains disabled.",
            repair.RetiredDuplicateCurrentSessionCount == 0
                ? safety.Findings
                : [.. safety.Findings, $"Retired {repair.RetiredDuplicateCurrentSessionCount} earlier current load session(s) for this app instance."])
            with { LoadSession = session }, cancellationToken).ConfigureAwait(false);
    }

    public Task<SolveliaMemoryPackageOperationResult> EnsureBuiltInLocalChatProfileLoadedAsync(
        DateTimeOffset generatedUtc,
        string appInstanceId = "",
        CancellationToken cancellationToken = default) =>
        SetupBuiltInLocalChatProfileAsync(generatedUtc, appInstanceId, cancellationToken);

    public async Task<SolveliaMemoryPackageOperationResult> ExportProfilePackageAsync(
        string profileId,
        DateTimeOffset generatedUtc,
        bool userApproved,
        CancellationToken cancellationToken = default)
    {
        EnsureUtc(generatedUtc, nameof(generatedUtc));
        const SolveliaMemoryPackageAction action = SolveliaMemoryPackageAction.ExportProfilePackage;
        var registry = await LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        var profile = FindImportedProfile(registry, profileId);
        var enumeration = profile is null ? null : EnumerateSafeMemoryFiles(GetProfileDirectory(profile.ProfileId), cancellationToken);
        // Without approval the approval message is shown, even when the profile is also unknown.
        if (!userApproved || profile is null || enumeration is not { Succeeded: true })
        {
            return await RecordAsync(Blocked(action, generatedUtc, registry, userApproved
                ? "Export blocked: the profile is not an imported SOLVELIA profile with safe local files."
                : "Export blocked: local export approval is required.", enumeration?.Findings), cancellationToken).ConfigureAwait(false);
        }

        var profileDirectory = GetProfileDirectory(profile.ProfileId);
        // The timestamp has one-second precision, so two exports of the same profile within one
        // second share a path.
        var exportPath = Path.Combine(GetExportsDirectory(), $"{profile.ProfileId}-{generatedUtc.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)}{Boundary.CanonicalPackageExtension}");
        // Keys are entry names relative to the profile folder with '/' separators, so archives
        // built on Windows use the same names. Values are the source file paths.
        await WriteZipAsync(exportPath, enumeration.Files.ToDictionary(file => Path.GetRelativePath(profileDirectory, file).Replace('\\', '/')), [], cancellationToken).ConfigureAwait(false);
        // The export is checked by the same gates an import applies, so it can be imported again.
        var packageValidation = await ValidatePackageAsync(exportPath, cancellationToken).ConfigureAwait(false);
        var exportValidation = packageValidation.IsAccepted
            ? SolveliaExportPackageValidationResult.Success(packageValidation.Findings)
            : SolveliaExportPackageValidationResult.Blocked(packageValidation.Findings);
        if (!exportValidation.Succeeded)
        {
            // The failed export is deleted and no export record is written. The exports folder and
            // the registry therefore hold only packages that passed validation.
            fileSystem.DeleteFile(exportPath);
            return await RecordAsync(Blocked(action, generatedUtc, registry, "Export blocked: the profile no longer passes SOLVELIA package validation.", exportValidation.Findings) with { Profile = profile }, cancellationToken).ConfigureAwait(false);
        }

        var export = await CreateExportRecordAsync(SolveliaMemoryExportKind.ProfilePackage, profile.ProfileId, string.Empty, profile.DisplayName, exportPath, generatedUtc, cancellationToken).ConfigureAwait(false);
        return await RecordExportAsync(action, registry, profile, export, $"Exported portable SOLVELIA package {export.FileName}.", cancellationToken).ConfigureAwait(false);
    }

    public async Task<SolveliaMemoryPackageOperationResult> ExportWikiDocsAsync(
        string memoryRootId,
        DateTimeOffset generatedUtc,
        bool userApproved,
        CancellationToken cancellationToken = default)
    {
        EnsureUtc(generatedUtc, nameof(generatedUtc));
        const SolveliaMemoryPackageAction action = SolveliaMemoryPackageAction.ExportWikiDocs;
        var registry = await LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        var memoryRoot = registry.LongTermMemoryRoots.FirstOrDefault(root => string.Equals(root.MemoryRootId, memoryRootId, StringComparison.OrdinalIgnoreCase));
        SolveliaResolvedLongTermWikiRoot? wikiRoot = null;
        if (!userApproved || memoryRoot is null ||
            !SolveliaLongTermWikiPathResolver.Create(GetLongTermWikiDirectory()).TryResolveRoot(memoryRoot.RootRelativePath, out wikiRoot))
        {
            return await RecordAsync(Blocked(action, generatedUtc, registry, userApproved
                ? "Wiki docs backup blocked: the long-term memory root is not registered inside the wiki folder."
                : "Wiki docs backup blocked: local export approval is required."), cancellationToken).ConfigureAwait(false);
        }

        SolveliaWikiDocsBackupManifest manifest;
        try
        {
            // Only InvalidOperationException turns into a blocked result. Other exceptions from
            // building the manifest reach the caller.
            manifest = await BuildWikiDocsBackupManifestAsync(memoryRoot, wikiRoot, generatedUtc, cancellationToken).ConfigureAwait(false);
        }
        catch (InvalidOperationException exception)
        {
            return await RecordAsync(Blocked(action, generatedUtc, registry, "Wiki docs backup blocked: the wiki folder holds unsafe files.", [exception.Message]), cancellationToken).ConfigureAwait(false);
        }

        var exportPath = Path.Combine(GetExportsDirectory(), $"{memoryRoot.MemoryRootId}-{generatedUtc.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)}{Boundary.CanonicalWikiDocsBackupSuffix}");
        // The backup manifest is written as one more entry, named WikiDocsBackupManifestEntry,
        // beside the wiki files it lists.
        await WriteZipAsync(
            exportPath,
            manifest.Files.ToDictionary(file => file.RelativePath, file => Path.Combine(wikiRoot.RootPath, ToPlatformPath(file.RelativePath))),
            [new(WikiDocsBackupManifestEntry, JsonSerializer.SerializeToUtf8Bytes(manifest, GaldeVoJsonContext.Default.SolveliaWikiDocsBackupManifest))],
            cancellationToken).ConfigureAwait(false);
        var export = await CreateExportRecordAsync(SolveliaMemoryExportKind.WikiDocsBackup, string.Empty, memoryRoot.MemoryRootId, memoryRoot.DisplayName, exportPath, generatedUtc, cancellationToken).ConfigureAwait(false);
        return await RecordExportAsync(action, registry, null, export, $"Exported wiki docs backup {export.FileName} with {manifest.Files.Count} file(s).", cancellationToken).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<SolveliaMemoryProfileFileEntry>> ListProfileFilesAsync(
        string profileId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        EnsureUtc(generatedUtc, nameof(generatedUtc));
        var profile = FindImportedProfile(await LoadRegistryAsync(cancellationToken).ConfigureAwait(false), profileId);
        if (profile is null)
        {
            // An unknown or non-imported profile gives an empty list, not a blocked result.
            return [];
        }

        var profileDirectory = GetProfileDirectory(profile.ProfileId);
        var index = await LoadRequiredStatusIndexAsync(profile.ProfileId, cancellationToken).ConfigureAwait(false);
        var entries = new List<SolveliaMemoryProfileFileEntry>();
        foreach (var file in EnumerateSafeMemoryFiles(profileDirectory, cancellationToken).Files)
        {
            // Files the resolver rejects are left out of the list silently.
            if (TryResolveProfileFile(profile.ProfileId, Path.GetRelativePath(profileDirectory, file).Replace('\\', '/'), out var resolvedFile))
            {
                entries.Add(await InspectProfileFileAsync(profile.ProfileId, resolvedFile, index, cancellationToken).ConfigureAwait(false));
            }
        }

        return entries;
    }

    public async Task<SolveliaMemoryProfileFileReadResult> ReadProfileFileAsync(
        string profileId,
        string relativePath,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        EnsureUtc(generatedUtc, nameof(generatedUtc));
        var profile = FindImportedProfile(await LoadRegistryAsync(cancellationToken).ConfigureAwait(false), profileId);
        var result = new SolveliaMemoryProfileFileReadResult { GeneratedUtc = generatedUtc, Profile = profile, Message = "Read blocked: the file is not a readable file of an imported profile." };
        if (profile is null || !TryResolveProfileFile(profile.ProfileId, relativePath, out var resolvedFile))
        {
            return result with { Findings = [result.Message] };
        }

        var file = await InspectProfileFileAsync(profile.ProfileId, resolvedFile, await LoadRequiredStatusIndexAsync(profile.ProfileId, cancellationToken).ConfigureAwait(false), cancellationToken).ConfigureAwait(false);
        // Only a plain, present file within the edit size limit is read back.
        if (file.Sha256.Length == 0 || !resolvedFile.ExtensionAllowed || file.SizeBytes > Boundary.MaximumEditableProfileFileBytes)
        {
            return result with { File = file, Findings = file.Findings };
        }

        return result with
        {
            Outcome = SolveliaMemoryPackageOutcome.Success,
            Message = $"Read {file.RelativePath} from profile {profile.DisplayName}.",
            File = file,
            Content = await fileSystem.ReadAllTextAsync(resolvedFile.FilePath, cancellationToken).ConfigureAwait(false),
            Findings = file.Findings
        };
    }

    public async Task<SolveliaMemoryPackageOperationResult> SaveProfileFileAsync(
        string profileId,
        string relativePath,
        string content,
        DateTimeOffset generatedUtc,
        bool userApproved,
        CancellationToken cancellationToken = default)
    {
        EnsureUtc(generatedUtc, nameof(generatedUtc));
        const SolveliaMemoryPackageAction action = SolveliaMemoryPackageAction.SaveProfileFile;
        var registry = await LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        var profile = FindImportedProfile(registry, profileId);
        if (!userApproved || profile is null || !TryResolveProfileFile(profile.ProfileId, relativePath, out var resolvedFile))
        {
            return await RecordAsync(Blocked(action, generatedUtc, registry, userApproved
                ? "Save blocked: the path is not a file of an imported profile."
                : "Save blocked: local memory approval is required."), cancellationToken).ConfigureAwait(false);
        }

        var index = await LoadRequiredStatusIndexAsync(profile.ProfileId, cancellationToken).ConfigureAwait(false);
        var file = await InspectProfileFileAsync(profile.ProfileId, resolvedFile, index, cancellationToken).ConfigureAwait(false);
        // Null content is saved as empty. The limit counts UTF-8 bytes, not characters: "é" is two
        // bytes.
        var contentBytes = Encoding.UTF8.GetByteCount(content ?? string.Empty);
        if (!file.EditAllowed || contentBytes > Boundary.MaximumEditableProfileFileBytes)
        {
            // When editing is allowed, the size limit must be the cause, so that finding replaces
            // the file's own findings.
            return await RecordAsync(Blocked(action, generatedUtc, registry, "Save blocked: this profile file cannot be changed through the desktop app.",
                file.EditAllowed ? ["File blocked: new content exceeds the local edit size limit."] : file.Findings) with { Profile = profile, File = file }, cancellationToken).ConfigureAwait(false);
        }

        await WriteTextAsync(resolvedFile.FilePath, content ?? string.Empty, cancellationToken).ConfigureAwait(false);
        await UpdateManifestFileEntryAsync(profile.ProfileId, resolvedFile, cancellationToken).ConfigureAwait(false);
        // Inspected again after the write and the manifest update, so the result describes the
        // saved file. It uses the status index loaded before the save.
        var saved = await InspectProfileFileAsync(profile.ProfileId, resolvedFile, index, cancellationToken).ConfigureAwait(false);
        return await RecordAsync(Succeeded(action, generatedUtc, registry, profile, $"Saved {saved.RelativePath} in profile {profile.DisplayName}.", saved.Findings)
            with { File = saved }, cancellationToken).ConfigureAwait(false);
    }

    public async Task<SolveliaMemoryPackageOperationResult> CreateProfileSnapshotAsync(
        string profileId,
        DateTimeOffset generatedUtc,
        bool userApproved,
        CancellationToken cancellationToken = default)
    {
        EnsureUtc(generatedUtc, nameof(generatedUtc));
        const SolveliaMemoryPackageAction action = SolveliaMemoryPackageAction.CreateProfileSnapshot;
        var registry = await LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        var profile = FindImportedProfile(registry, profileId);
        var enumeration = profile is null ? null : EnumerateSafeMemoryFiles(GetProfileDirectory(profile.ProfileId), cancellationToken);
        if (!userApproved || profile is null || enumeration is not { Succeeded: true })
        {
            return await RecordAsync(Blocked(action, generatedUtc, registry, userApproved
                ? "Snapshot blocked: the profile is not an imported SOLVELIA profile with safe local files."
                : "Snapshot blocked: local memory approval is required.", enumeration?.Findings), cancellationToken).ConfigureAwait(false);
        }

        var profileDirectory = GetProfileDirectory(profile.ProfileId);
        var snapshotId = NewId("snapshot", generatedUtc);
        var archivePath = Path.Combine(GetProfileSnapshotDirectory(profile.ProfileId), snapshotId + ".zip");
        await WriteZipAsync(archivePath, enumeration.Files.ToDictionary(file => Path.GetRelativePath(profileDirectory, file).Replace('\\', '/')), [], cancellationToken).ConfigureAwait(false);
        var snapshot = new SolveliaMemoryProfileSnapshotRecord
        {
            SnapshotId = snapshotId,
            ProfileId = profile.ProfileId,
            DisplayName = profile.DisplayName,
            RelativePath = ToStorageRelativePath(archivePath),
            FileCount = enumeration.Files.Count,
            Bytes = enumeration.Files.Sum(file => fileSystem.GetFileInfo(file).Length),
            Sha256 = await ComputeSha256Async(archivePath, cancellationToken).ConfigureAwait(false),
            CreatedUtc = generatedUtc,
            UserApproved = true,
            RuntimeExecutionAllowed = false,
            Findings = ["Snapshot holds the profile's local memory files for an approved rollback."]
        };
        // The record sits next to the archive with the same name and a .json extension.
        // ListProfileSnapshotsAsync reads every .json in the folder, and rollback finds the pair
        // by snapshot id.
        await snapshotStore.WriteAsync(Path.ChangeExtension(archivePath, ".json"), snapshot, cancellationToken).ConfigureAwait(false);
        return await RecordAsync(Succeeded(action, generatedUtc, registry, profile, $"Created snapshot {snapshotId} of profile {profile.DisplayName}.", snapshot.Findings)
            with { Snapshot = snapshot }, cancellationToken).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<SolveliaMemoryProfileSnapshotRecord>> ListProfileSnapshotsAsync(
        string profileId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        EnsureUtc(generatedUtc, nameof(generatedUtc));
        // The id is checked before it becomes part of a path.
        if (!IsPortableIdentifier(profileId))
        {
            return [];
        }

        var snapshots = new List<SolveliaMemoryProfileSnapshotRecord>();
        foreach (var recordPath in fileSystem.ListFiles(GetProfileSnapshotDirectory(profileId), "*.json"))
        {
            snapshots.Add(await snapshotStore.ReadAsync(recordPath, cancellationToken).ConfigureAwait(false));
        }

        // Newest first.
        return snapshots.OrderByDescending(snapshot => snapshot.CreatedUtc).ToList();
    }

    /// <summary>
    /// Restores a profile folder from its snapshot, only when the archive still has its recorded
    /// hash and passes the same package gates as an import.
    /// </summary>
    public async Task<SolveliaMemoryPackageOperationResult> RollbackProfileSnapshotAsync(
        string profileId,
        string snapshotId,
        DateTimeOffset generatedUtc,
        bool userApproved,
        CancellationToken cancellationToken = default)
    {
        EnsureUtc(generatedUtc, nameof(generatedUtc));
        const SolveliaMemoryPackageAction action = SolveliaMemoryPackageAction.RollbackProfileSnapshot;
        var registry = await LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        var profile = FindImportedProfile(registry, profileId);
        // An unknown profile or a snapshot id that is not a portable identifier gives an empty
        // path. The check below blocks on that before any file is opened.
        var archivePath = profile is null || !IsPortableIdentifier(snapshotId) ? string.Empty : Path.Combine(GetProfileSnapshotDirectory(profile.ProfileId), snapshotId + ".zip");
        var recordPath = Path.ChangeExtension(archivePath, ".json");
        if (!userApproved || profile is null || archivePath.Length == 0 || !fileSystem.FileExists(recordPath) || !fileSystem.FileExists(archivePath))
        {
            return await RecordAsync(Blocked(action, generatedUtc, registry, userApproved
                ? "Rollback blocked: the snapshot was not found for this imported profile."
                : "Rollback blocked: local memory approval is required."), cancellationToken).ConfigureAwait(false);
        }

        var snapshot = await snapshotStore.ReadAsync(recordPath, cancellationToken).ConfigureAwait(false);
        var validation = await ValidatePackageAsync(archivePath, cancellationToken).ConfigureAwait(false);
        // The archive must still hash to the value recorded at snapshot time, and validation must
        // accept it. The string comparison is ordinal, so the letter case of the hash must agree
        // too.
        if (snapshot.Sha256 != await ComputeSha256Async(archivePath, cancellationToken).ConfigureAwait(false) || !validation.IsAccepted)
        {
            return await RecordAsync(Blocked(action, generatedUtc, registry, "Rollback blocked: the snapshot archive no longer matches its record or the package gates.", validation.Findings) with { Profile = profile, Snapshot = snapshot }, cancellationToken).ConfigureAwait(false);
        }

        // The archive passed the same gates as an import, so the import extraction is reused onto
        // the profile folder.
        await ExtractValidatedEntriesAsync(archivePath, validation.Entries, GetProfileDirectory(profile.ProfileId), cancellationToken).ConfigureAwait(false);
        registry = registry with
        {
            UpdatedUtc = generatedUtc,
            Profiles = registry.Profiles.Select(item => item == profile ? item with { FileCount = validation.Entries.Count, UncompressedBytes = validation.UncompressedBytes } : item).ToList()
        };
        await registryStore.WriteAsync(GetRegistryPath(), registry, cancellationToken).ConfigureAwait(false);
        return await RecordAsync(Succeeded(action, generatedUtc, registry, profile, $"Restored profile {profile.DisplayName} from snapshot {snapshot.SnapshotId}.", validation.Findings)
            with { Snapshot = snapshot }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads the agent-file-handoff workspace found in the working folder or one of its parents:
    /// the files waiting in its Content and Improvement buckets against the counts their READMEs
    /// declare, and the workspace memory files that record how intake was handled.
    /// </summary>
    public SolveliaAgentFileHandoffDistributionStatus GetAgentFileHandoffDistributionStatus(DateTimeOffset generatedUtc)
    {
        EnsureUtc(generatedUtc, nameof(generatedUtc));
        var workspace = new DirectoryInfo(Environment.CurrentDirectory);
        // Walks up from the working folder toward the root. The first folder holding
        // agent-file-handoff wins, and null means none was found.
        while (workspace is not null && !fileSystem.DirectoryExists(Path.Combine(workspace.FullName, "agent-file-handoff")))
        {
            workspace = workspace.Parent;
        }

        if (workspace is null)
        {
            return new SolveliaAgentFileHandoffDistributionStatus
            {
                GeneratedUtc = generatedUtc,
                Status = "Agent File Handoff workspace was not found.",
                NextAction = "Open the app from a workspace that holds an agent-file-handoff folder.",
                EvidenceSummary = "No distribution evidence was found."
            };
        }

        var contentDirectory = Path.Combine(workspace.FullName, "agent-file-handoff", "Content");
        var improvementDirectory = Path.Combine(workspace.FullName, "agent-file-handoff", "Improvement");
        var activeFiles = new List<SolveliaAgentFileHandoffActiveFile>();
        foreach (var (bucket, directory) in new[] { ("Content", contentDirectory), ("Improvement", improvementDirectory) })
        {
            // Any file whose name starts with README, in any case, is left out. That covers
            // "readme.txt" and "README-old.md" as well as README.md.
            activeFiles.AddRange(fileSystem.ListFiles(directory, "*")
                .Where(file => !Path.GetFileName(file).StartsWith("README", StringComparison.OrdinalIgnoreCase))
                .Select(file => new SolveliaAgentFileHandoffActiveFile
                {
                    Bucket = bucket,
                    FileName = Path.GetFileName(file),
                    RelativePath = Path.GetRelativePath(workspace.FullName, file).Replace('\\', '/'),
                    SizeBytes = fileSystem.GetFileInfo(file).Length
                }));
        }

        var contentDeclared = ReadDeclaredActiveCount(Path.Combine(contentDirectory, "README.md"));
        var improvementDeclared = ReadDeclaredActiveCount(Path.Combine(improvementDirectory, "README.md"));
        var contentCount = activeFiles.Count(file => file.Bucket == "Content");
        // Every active file comes from one of the two buckets, so the rest are Improvement files.
        var improvementCount = activeFiles.Count - contentCount;
        var checks = new (string Key, string Label, string Path, string RequiredFor)[]
        {
            ("content-readme", "Content README", "agent-file-handoff/Content/README.md", "active Content count"),
            ("improvement-readme", "Improvement README", "agent-file-handoff/Improvement/README.md", "active Improvement count"),
            ("intake-outcome-ledger", "Intake outcome ledger", ".uai/intake-outcome-ledger.uai", "intake disposition"),
            ("short-term-memory", "Short-term memory", ".uai/short-term-memory.uai", "short-term memory reference"),
            ("long-term-memory", "Long-term memory", ".uai/long-term-memory.uai", "long-term memory link")
        }.Select(check =>
        {
            var found = fileSystem.FileExists(Path.Combine(workspace.FullName, ToPlatformPath(check.Path)));
            return new SolveliaAgentFileHandoffEvidenceCheck { Key = check.Key, Label = check.Label, Path = check.Path, Found = found, RequiredFor = check.RequiredFor, Status = found ? "Found" : "Missing" };
        }).ToList();
        // A bucket whose README is missing or names no count never counts as a mismatch.
        var mismatch = (contentDeclared is { } content && content != contentCount) || (improvementDeclared is { } improvement && improvement != improvementCount);
        var passed = checks.Count(check => check.Found);
        return new SolveliaAgentFileHandoffDistributionStatus
        {
            GeneratedUtc = generatedUtc,
            WorkspaceFound = true,
            WorkspaceRoot = workspace.FullName,
            ContentDirectory = contentDirectory,
            ImprovementDirectory = improvementDirectory,
            ContentActiveNonReadmeCount = contentCount,
            ImprovementActiveNonReadmeCount = improvementCount,
            ContentReadmeDeclaredActiveCount = contentDeclared,
            ImprovementReadmeDeclaredActiveCount = improvementDeclared,
            HasReadmeCountMismatch = mismatch,
            Status = mismatch ? "README active counts do not match the bucket files." : activeFiles.Count == 0 ? "Active buckets are clear." : $"{activeFiles.Count} handoff file(s) are waiting.",
            NextAction = mismatch ? "Update the bucket README counts." : activeFiles.Count == 0 ? "Nothing to distribute." : "Distribute the active files into memory, then clear the buckets.",
            EvidenceSummary = $"{passed} of {checks.Count} distribution evidence file(s) found.",
            EvidenceCheckCount = checks.Count,
            EvidenceCheckPassedCount = passed,
            RequiredEvidencePresent = passed == checks.Count,
            EvidenceChecks = checks,
            ActiveFiles = activeFiles
        };
    }

    private int? ReadDeclaredActiveCount(string readmePath)
    {
        if (!fileSystem.FileExists(readmePath))
        {
            return null;
        }

        using var reader = new StreamReader(fileSystem.OpenRead(readmePath));
        // Takes the first digit run after the first "active" on the same line, ignoring case.
        // "Active files: 3" gives 3, "active\n3" gives no match, and "inactive 2" gives 2 because
        // "active" sits inside it. A digit run too large for int makes int.Parse throw
        // OverflowException.
        var match = Regex.Match(reader.ReadToEnd(), @"active[^\d\r\n]*(\d+)", RegexOptions.IgnoreCase);
        return match.Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : null;
    }

    private static SolveliaMemoryProfileEntry? SelectBuiltInLocalChatProfile(SolveliaMemoryProfileRegistryDocument registry) =>
        FindImportedProfile(registry, BuiltInLocalChatProfileId);

    /// <summary>
    /// Writes the built-in local chat profile as a .solvelia package into intake, so it goes
    /// through the same import gates as any other package.
    /// </summary>
    private async Task<string> StageBuiltInLocalChatProfilePackageAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken)
    {
        // Each required file except the manifest gets placeholder text with its requirement's
        // ManagementNotes. A path with no matching requirement gets an empty note.
        var files = Boundary.RequiredForAllGaldeVoDesktopPackageFiles
            .Where(path => path != ManifestPath)
            .ToDictionary(path => path, path => Encoding.UTF8.GetBytes(
                $"# GaldeVo local chat: {Boundary.PackageFileRequirements.FirstOrDefault(requirement => requirement.Path == path)?.ManagementNotes}\n" +
                "Memory for the built-in local chat profile. It grants no runtime, tool, command, network, provider API or export authority.\n"));
        var packagePath = Path.Combine(GetIntakeDirectory(), BuiltInLocalChatProfileId + Boundary.CanonicalPackageExtension);
        // CreatePackageManifest is given the same files dictionary that is written beside it. The
        // manifest is the first entry.
        await WriteZipAsync(
            packagePath,
            [],
            [new(ManifestPath, CreatePackageManifest(BuiltInLocalChatProfileId, "GaldeVo Local Chat", generatedUtc, files)), .. files],
            cancellationToken).ConfigureAwait(false);
        return packagePath;
    }

    private async Task<SolveliaProfileManifestLoadSafetyResult> CheckProfileManifestLoadSafetyAsync(string profileId, CancellationToken cancellationToken)
    {
        var profileDirectory = GetProfileDirectory(profileId);
        var findings = Boundary.RequiredForAllGaldeVoDesktopPackageFiles
            .Where(path => !fileSystem.FileExists(Path.Combine(profileDirectory, ToPlatformPath(path))))
            .Select(path => $"Load blocked: required profile file {path} is missing.")
            .ToList();
        // The manifest is parsed only when every required file exists. A missing manifest is
        // therefore reported as a missing file, not as a read failure.
        if (findings.Count == 0)
        {
            try
            {
                using var manifest = JsonDocument.Parse(await fileSystem.ReadAllTextAsync(Path.Combine(profileDirectory, ToPlatformPath(ManifestPath)), cancellationToken).ConfigureAwait(false));
                // Only top-level properties of an object root are checked. A manifest whose root
                // is an array or a plain value adds no finding here.
                findings.AddRange(Boundary.ForbiddenManifestRootAuthorityClaimFields
                    .Where(field => manifest.RootElement.ValueKind == JsonValueKind.Object && manifest.RootElement.TryGetProperty(field, out _))
                    .Select(field => $"Load blocked: profile manifest claims authority field {field}."));
            }
            catch (JsonException)
            {
                findings.Add("Load blocked: profile manifest is not valid JSON.");
            }
        }

        return findings.Count == 0
            ? SolveliaProfileManifestLoadSafetyResult.Passed(findings)
            : SolveliaProfileManifestLoadSafetyResult.Blocked(findings);
    }

    private SolveliaLoadSessionCurrentSelectionRepair RetireCurrentLoadSessions(IReadOnlyList<SolveliaMemoryLoadSession> sessions, string appInstanceId)
    {
        var retired = 0;
        var updated = new List<SolveliaMemoryLoadSession>();
        foreach (var session in sessions)
        {
            // Both ids go through ResolveAppInstanceId and are compared ignoring case, so two ids
            // match whenever they resolve to the same instance.
            var retire = session.IsCurrentForAppInstance &&
                string.Equals(ResolveAppInstanceId(session.AppInstanceId), appInstanceId, StringComparison.OrdinalIgnoreCase);
            retired += retire ? 1 : 0;
            updated.Add(retire ? session with { IsCurrentForAppInstance = false } : session);
        }

        return new SolveliaLoadSessionCurrentSelectionRepair(updated, retired);
    }

    private async Task<SolveliaMemoryExportRecord> CreateExportRecordAsync(
        SolveliaMemoryExportKind kind,
        string profileId,
        string memoryRootId,
        string displayName,
        string exportPath,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken) => new()
    {
        ExportId = NewId("export", generatedUtc),
        Kind = kind,
        ProfileId = profileId,
        MemoryRootId = memoryRootId,
        DisplayName = displayName,
        FileName = Path.GetFileName(exportPath),
        RelativePath = ToStorageRelativePath(exportPath),
        Sha256 = await ComputeSha256Async(exportPath, cancellationToken).ConfigureAwait(false),
        Bytes = fileSystem.GetFileInfo(exportPath).Length,
        GeneratedUtc = generatedUtc,
        UserApproved = true,
        AutoExportAllowed = false,
        RuntimeExecutionAllowed = false,
        Findings = ["User-approved manual export; automatic export stays disabled."]
    };

    private async Task<SolveliaMemoryPackageOperationResult> RecordExportAsync(
        SolveliaMemoryPackageAction action,
        SolveliaMemoryProfileRegistryDocument registry,
        SolveliaMemoryProfileEntry? profile,
        SolveliaMemoryExportRecord export,
        string message,
        CancellationToken cancellationToken)
    {
        // The export is appended to the registry as the caller loaded it at the start of the
        // operation.
        registry = registry with { UpdatedUtc = export.GeneratedUtc, Exports = [.. registry.Exports, export] };
        await registryStore.WriteAsync(GetRegistryPath(), registry, cancellationToken).ConfigureAwait(false);
        return await RecordAsync(Succeeded(action, export.GeneratedUtc, registry, profile, message, export.Findings)
            with { Export = export }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Only entries with Imported status and a portable id can match, and the ids are compared
    /// ignoring case.
    /// </summary>
    private static SolveliaMemoryProfileEntry? FindImportedProfile(SolveliaMemoryProfileRegistryDocument registry, string? profileId) =>
        registry.Profiles.FirstOrDefault(profile =>
            profile.Status == SolveliaMemoryProfileStatus.Imported &&
            IsPortableIdentifier(profile.ProfileId) &&
            string.Equals(profile.ProfileId, profileId, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A completed operation on a profile; the caller adds what the operation produced.
    /// </summary>
    private static SolveliaMemoryPackageOperationResult Succeeded(
        SolveliaMemoryPackageAction action,
        DateTimeOffset generatedUtc,
        SolveliaMemoryProfileRegistryDocument registry,
        SolveliaMemoryProfileEntry? profile,
        string message,
        IReadOnlyList<string> findings) => new()
    {
        GeneratedUtc = generatedUtc,
        Action = action,
        Outcome = SolveliaMemoryPackageOutcome.Success,
        Message = message,
        Profile = profile,
        Registry = registry,
        Findings = findings
    };

    /// <summary>
    /// A null or empty findings list is replaced by the message, so a blocked result always carries
    /// at least one finding.
    /// </summary>
    private static SolveliaMemoryPackageOperationResult Blocked(
        SolveliaMemoryPackageAction action,
        DateTimeOffset generatedUtc,
        SolveliaMemoryProfileRegistryDocument registry,
        string message,
        IReadOnlyList<string>? findings = null) => new()
    {
        GeneratedUtc = generatedUtc,
        Action = action,
        Outcome = SolveliaMemoryPackageOutcome.Blocked,
        Message = message,
        Registry = registry,
        Findings = findings is { Count: > 0 } ? findings : [message]
    };

    private async Task<SolveliaMemoryPackageOperationResult> RecordAsync(SolveliaMemoryPackageOperationResult result, CancellationToken cancellationToken)
    {
        // Blocked and successful results alike are audited before they are returned.
        await RecordPackageOperationAuditAsync(result, cancellationToken).ConfigureAwait(false);
        return result;
    }
}
