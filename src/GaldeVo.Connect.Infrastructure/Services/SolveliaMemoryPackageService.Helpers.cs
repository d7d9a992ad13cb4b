using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed partial class SolveliaMemoryPackageService : ISolveliaMemoryPackageService
{
    /// <summary>
    /// This is a package-relative path with forward slashes, converted only when joined to disk. It
    /// is always counted as listed in the inventory, never flagged as unlisted on review, and
    /// always treated as protected.
    /// </summary>
    private const string ManifestPath = ".uai/manifest.solvelia.json";
    private const string BuiltInLocalChatProfileId = "galdevo-local-chat";
    private const string WikiDocsBackupManifestEntry = "solvelia-wiki-docs-backup-manifest.json";
    private static readonly SolveliaMemoryPackageBoundary Boundary = new();

    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;
    private readonly IDesktopAppInstanceContext appInstanceContext;
    private readonly IAuditLog? auditLog;
    private readonly AtomicJsonFileStore<SolveliaMemoryProfileRegistryDocument> registryStore;
    private readonly AtomicJsonFileStore<SolveliaMemoryProfileSnapshotRecord> snapshotStore;

    public SolveliaMemoryPackageService(
        IAppDataPathProvider pathProvider,
        IFileSystem fileSystem,
        IDesktopAppInstanceContext appInstanceContext,
        IAuditLog? auditLog = null)
    {
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
        this.appInstanceContext = appInstanceContext;
        this.auditLog = auditLog;
        registryStore = new(fileSystem, GaldeVoJsonContext.Default.SolveliaMemoryProfileRegistryDocument, () => new());
        snapshotStore = new(fileSystem, GaldeVoJsonContext.Default.SolveliaMemoryProfileSnapshotRecord, () => new());
    }

    public string GetMemoryRootDirectory() => Path.Combine(pathProvider.GetRootDirectory(), "Memories");

    public string GetIntakeDirectory() => ResolveStoragePath(Boundary.IntakeRelativePath);

    public string GetProfilesDirectory() => ResolveStoragePath(Boundary.ProfilesRelativePath);

    public string GetImportedPackagesDirectory() => ResolveStoragePath(Boundary.ImportedPackagesRelativePath);

    /// <summary>
    /// The long-term wiki lives under the documents directory, not the app data root, so it does
    /// not go through ResolveStoragePath.
    /// </summary>
    public string GetLongTermWikiDirectory() =>
        Path.Combine(pathProvider.GetDocumentsDirectory(), ToPlatformPath(Boundary.LongTermWikiRelativePath));

    public string GetExportsDirectory() => ResolveStoragePath(Boundary.ExportsRelativePath);

    public string GetProfileSnapshotsDirectory() => ResolveStoragePath(Boundary.SnapshotsRelativePath);

    public string GetLoadSessionsDirectory() => ResolveStoragePath(Boundary.LoadSessionsRelativePath);

    public string GetRegistryPath() => ResolveStoragePath(Boundary.RegistryRelativePath);

    public SolveliaMemoryPackageBoundary GetBoundary() => Boundary;

    /// <summary>
    /// The boundary and the registry write storage paths with Windows or package separators; this
    /// is the one place they become real paths under the app data root.
    /// </summary>
    private string ResolveStoragePath(string relativePath) =>
        Path.Combine(pathProvider.GetRootDirectory(), ToPlatformPath(relativePath));

    /// <summary>
    /// This is the inverse of ResolveStoragePath. With root C:\App and full path
    /// C:\App\Memories\x.zip it returns "Memories/x.zip".
    /// </summary>
    private string ToStorageRelativePath(string fullPath) =>
        Path.GetRelativePath(pathProvider.GetRootDirectory(), fullPath).Replace('\\', '/');

    /// <summary>
    /// Both separators are converted, so "a\b/c" becomes a, b and c joined with the platform
    /// separator; on Unix a backslash in a stored path becomes a folder break.
    /// </summary>
    private static string ToPlatformPath(string path) =>
        path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);

    private string GetProfileDirectory(string profileId) => Path.Combine(GetProfilesDirectory(), profileId);

    private string GetProfileSnapshotDirectory(string profileId) => Path.Combine(GetProfileSnapshotsDirectory(), profileId);

    /// <summary>
    /// A null app instance id is normalized the same way as an empty one.
    /// </summary>
    private string ResolveAppInstanceId(string? appInstanceId) =>
        appInstanceContext.NormalizeAppInstanceId(appInstanceId ?? string.Empty);

    private static void EnsureUtc(DateTimeOffset value, string parameterName)
    {
        // Only the offset is checked: the same instant written with a +02:00 offset is refused, so
        // callers must convert before passing it.
        if (value.Offset != TimeSpan.Zero)
        {
            throw new ArgumentException("SOLVELIA memory timestamps must use UTC offsets.", parameterName);
        }
    }

    /// <summary>
    /// The result is the prefix, the 14 digits yyyyMMddHHmmss and the first 8 hex digits of a new
    /// GUID, so the length is the prefix plus 24. Ids made in the same second differ only in those
    /// 8 characters.
    /// </summary>
    private static string NewId(string prefix, DateTimeOffset generatedUtc) =>
        $"{prefix}-{generatedUtc.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)}-{Guid.NewGuid().ToString("N")[..8]}";

    /// <summary>
    /// The same rule the runtime context applies to profile, session and memory root ids, so every
    /// id this service writes can travel into a worker request.
    /// </summary>
    private static bool IsPortableIdentifier(string? value) =>
        !string.IsNullOrEmpty(value) && value.Length <= 256 && value is not ("." or "..") &&
        value.All(character => char.IsAsciiLetterOrDigit(character) || character is '-' or '_' or '.');

    /// <summary>
    /// A missing property, a non-string value and a non-object element all read as an empty string,
    /// so callers cannot tell absent from empty; a numeric profileId therefore fails the identifier
    /// check.
    /// </summary>
    private static string ReadString(JsonElement element, string propertyName) =>
        element.ValueKind == JsonValueKind.Object &&
        element.TryGetProperty(propertyName, out var value) &&
        value.ValueKind == JsonValueKind.String
            ? value.GetString() ?? string.Empty
            : string.Empty;

    /// <summary>
    /// Both tests are ordinal and case-sensitive: a path is accepted when it starts with the
    /// required root or exactly matches one of the accepted root files.
    /// </summary>
    private static bool IsAcceptedPackagePath(string normalizedPath) =>
        normalizedPath.StartsWith(Boundary.RequiredRoot, StringComparison.Ordinal) ||
        Boundary.AcceptedRootFiles.Contains(normalizedPath, StringComparer.Ordinal);

    private static IReadOnlyList<string> GetRequiredPathsForScopes(IReadOnlyCollection<string> declaredScopes)
    {
        // Every package starts from the files required for all packages. Unknown scopes add
        // nothing, and a repeated scope adds its files twice.
        var paths = new List<string>(Boundary.RequiredForAllGaldeVoDesktopPackageFiles);
        foreach (var scope in declaredScopes)
        {
            paths.AddRange(scope switch
            {
                "project-handoff" => Boundary.ProjectHandoffRequiredFiles,
                "code-bearing" => Boundary.CodeBearingRequiredFiles,
                "long-term-memory" => Boundary.LongTermMemoryRequiredFiles,
                "development-agent" => Boundary.DevelopmentAgentRequiredFiles,
                "project-continuity-agent" => Boundary.ProjectContinuityAgentRequiredFiles,
                "release-evidence-agent" => Boundary.ReleaseEvidenceAgentRequiredFiles,
                "workspace-handoff-agent" => Boundary.WorkspaceHandoffAgentRequiredFiles,
                "ecosystem-alignment-agent" => Boundary.EcosystemAlignmentAgentRequiredFiles,
                _ => []
            });
        }

        return paths;
    }

    /// <summary>
    /// The trailing separator keeps root C:\p\abc from matching C:\p\abcd\x in a prefix test.
    /// </summary>
    private static string EnsureTrailingSeparator(string path) =>
        path.EndsWith(Path.DirectorySeparatorChar) ? path : path + Path.DirectorySeparatorChar;

    /// <summary>
    /// The comparison ignores case, and the root folder itself does not count as under the root
    /// because its full path has no trailing separator.
    /// </summary>
    private static bool IsUnderRoot(string root, string candidatePath) =>
        Path.GetFullPath(candidatePath).StartsWith(EnsureTrailingSeparator(Path.GetFullPath(root)), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A missing path has no attributes and is reported as no link.
    /// </summary>
    private bool HasReparsePointAttribute(string path) =>
        (fileSystem.FileExists(path) || fileSystem.DirectoryExists(path)) &&
        fileSystem.GetAttributes(path).HasFlag(FileAttributes.ReparsePoint);

    private async Task<string> ComputeSha256Async(string path, CancellationToken cancellationToken)
    {
        await using var stream = fileSystem.OpenRead(path);
        // The hex is lowercase, 64 characters, the same form the manifest inventory requires.
        return Convert.ToHexStringLower(await SHA256.HashDataAsync(stream, cancellationToken).ConfigureAwait(false));
    }

    /// <summary>
    /// The hash covers the serializer's output bytes, so any change to property order or formatting
    /// in the JSON context changes it.
    /// </summary>
    private static string ComputeRegistrySha256(SolveliaMemoryProfileRegistryDocument registry) =>
        Convert.ToHexStringLower(SHA256.HashData(
            JsonSerializer.SerializeToUtf8Bytes(registry, GaldeVoJsonContext.Default.SolveliaMemoryProfileRegistryDocument)));

    /// <summary>
    /// Walks the folder without following links: a linked file or folder is reported and the whole
    /// enumeration fails, so no caller copies or hashes a partial or redirected file set.
    /// </summary>
    private SolveliaMemoryFileEnumeration EnumerateSafeMemoryFiles(string rootPath, CancellationToken cancellationToken)
    {
        var files = new List<string>();
        var findings = new List<string>();
        // The walk is depth-first from the root, and the root is checked for a link like any other
        // folder.
        var pending = new Stack<string>([rootPath]);
        while (pending.Count > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var directory = pending.Pop();
            if (HasReparsePointAttribute(directory))
            {
                findings.Add("Memory folder blocked: a folder is a file-system link or reparse point.");
                // A linked folder is not descended into; the walk continues so that every link is
                // reported in one pass.
                continue;
            }

            foreach (var subdirectory in fileSystem.ListDirectories(directory))
            {
                pending.Push(subdirectory);
            }

            foreach (var file in fileSystem.ListFiles(directory, "*"))
            {
                if (HasReparsePointAttribute(file))
                {
                    findings.Add("Memory file blocked: a file is a file-system link or reparse point.");
                }
                else
                {
                    files.Add(file);
                }
            }
        }

        // Sorting with ordinal order gives the same file order regardless of traversal or listing
        // order, so hashes and archives built from the list are repeatable.
        files.Sort(StringComparer.Ordinal);
        // The walk succeeds only when there are no findings. Duplicate messages collapse, so many
        // links produce at most one message of each kind.
        return new SolveliaMemoryFileEnumeration(findings.Count == 0, files, findings.Distinct(StringComparer.Ordinal).ToList());
    }

    /// <summary>
    /// Only links are checked here; whether the file exists is left to the caller's file info.
    /// </summary>
    private SolveliaProfileFileSystemEntryEvidence InspectProfileFileSystemEntry(SolveliaResolvedProfileFilePath resolvedFile)
    {
        return HasReparsePointAttribute(resolvedFile.FilePath)
            ? new SolveliaProfileFileSystemEntryEvidence(false, ["File blocked: profile file is a file-system link or reparse point."])
            : new SolveliaProfileFileSystemEntryEvidence(true, []);
    }

    private bool TryResolveProfileFile(string profileId, string? relativePath, out SolveliaResolvedProfileFilePath resolvedFile)
    {
        // On false the output is null; callers must check the return value before using it.
        resolvedFile = null!;
        if (!SolveliaCanonicalPackagePath.TryCreate(relativePath, out var normalizedPath) || !IsAcceptedPackagePath(normalizedPath))
        {
            return false;
        }

        var profileDirectory = GetProfileDirectory(profileId);
        // The path is checked once more after GetFullPath, so a path that passed the syntax checks
        // still cannot resolve outside the profile folder.
        var filePath = Path.GetFullPath(Path.Combine(profileDirectory, ToPlatformPath(normalizedPath)));
        if (!IsUnderRoot(profileDirectory, filePath))
        {
            return false;
        }

        // The extension is lowercased, so "Notes.UAI" yields ".uai" for the editable-extension
        // check.
        var extension = Path.GetExtension(normalizedPath).ToLowerInvariant();
        var protectedAnchor = Boundary.ProtectedAnchorPaths.Contains(normalizedPath, StringComparer.Ordinal);
        resolvedFile = new SolveliaResolvedProfileFilePath(
            normalizedPath,
            filePath,
            extension,
            Boundary.EditableProfileFileExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase),
            protectedAnchor,
            protectedAnchor || string.Equals(normalizedPath, ManifestPath, StringComparison.Ordinal));
        return true;
    }

    private async Task<SolveliaProfileManifestRequiredStatusIndex> LoadRequiredStatusIndexAsync(string profileId, CancellationToken cancellationToken)
    {
        var manifestFile = Path.Combine(GetProfileDirectory(profileId), ToPlatformPath(ManifestPath));
        try
        {
            using var document = JsonDocument.Parse(await fileSystem.ReadAllTextAsync(manifestFile, cancellationToken).ConfigureAwait(false));
            return SolveliaProfileManifestRequiredStatusIndex.Create(document.RootElement);
        }
        catch (Exception exception) when (exception is JsonException or IOException)
        {
            return SolveliaProfileManifestRequiredStatusIndex.Unreadable();
        }
    }

    /// <summary>
    /// Opens the ZIP, checks every entry path and the manifest, then the archive's shape. A
    /// package is accepted only with no finding at all.
    /// </summary>
    private async Task<PackageValidationResult> ValidatePackageAsync(string packagePath, CancellationToken cancellationToken)
    {
        var validation = new SolveliaPackageArchiveValidation();
        try
        {
            await using var stream = fileSystem.OpenRead(packagePath);
            using var archive = new ZipArchive(stream, ZipArchiveMode.Read);
            foreach (var entry in archive.Entries)
            {
                // Folder entries carry no memory file.
                if (entry.FullName.EndsWith('/'))
                {
                    continue;
                }

                var entryValidation = SolveliaPackageArchiveEntryValidator.Validate(entry.FullName);
                if (entryValidation.IsAccepted)
                {
                    validation.AddEntry(entryValidation.NormalizedPath, entry);
                }
                else
                {
                    validation.AddFinding(entryValidation.Finding);
                }
            }

            // The manifest checks run only when the archive holds a manifest entry.
            if (validation.TryGetManifestEntry(out var manifestEntry) && manifestEntry is not null)
            {
                await ValidateManifestAsync(manifestEntry, validation, cancellationToken).ConfigureAwait(false);
            }

            validation.ValidateArchiveShape();
        }
        catch (InvalidDataException exception)
        {
            validation.AddInvalidZipPackage(exception);
        }

        // Any single finding blocks the package, and a blocked result carries no entries.
        return validation.HasFindings
            ? PackageValidationResult.Blocked(validation.CreateFindings())
            : new PackageValidationResult(true, validation.Entries, validation.UncompressedBytes, validation.CreateFindings());
    }

    private static async Task ValidateManifestAsync(
        ZipArchiveEntry manifestEntry,
        SolveliaPackageArchiveValidation archive,
        CancellationToken cancellationToken)
    {
        var validation = new SolveliaManifestValidationContext(archive.AddFinding);
        // The document is declared outside the try so that only parsing is guarded; the using
        // block below owns its disposal.
        JsonDocument document;
        try
        {
            await using var manifestStream = manifestEntry.Open();
            document = await JsonDocument.ParseAsync(manifestStream, cancellationToken: cancellationToken).ConfigureAwait(false);
        }
        catch (JsonException)
        {
            validation.AddFinding("manifest is not valid JSON.");
            return;
        }

        using (document)
        {
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
            {
                // A non-object manifest stops the remaining checks, since they all read object
                // properties.
                validation.AddFinding("manifest must be a JSON object.");
                return;
            }

            // Missing fields are reported one by one and checking continues, so one package can
            // collect many findings.
            foreach (var field in Boundary.RequiredManifestFields.Where(field => !root.TryGetProperty(field, out _)))
            {
                validation.AddFinding($"manifest field {field} is missing.");
            }

            if (ReadString(root, "solveliaVersion") != Boundary.RequiredSolveliaVersion ||
                ReadString(root, "packageFormat") != Boundary.RequiredPackageFormat)
            {
                validation.AddFinding($"manifest must declare SOLVELIA {Boundary.RequiredSolveliaVersion} and {Boundary.RequiredPackageFormat}.");
            }

            if (!IsPortableIdentifier(ReadString(root, "profileId")))
            {
                validation.AddFinding("manifest profileId must be a portable identifier.");
            }

            SolveliaManifestUtcTimestampRequirement.CreatedUtc().Validate(root, validation);
            // The presence of a forbidden field is enough for a finding, even when its value is
            // false.
            foreach (var field in Boundary.ForbiddenManifestRootAuthorityClaimFields.Where(field => root.TryGetProperty(field, out _)))
            {
                validation.AddFinding($"manifest root claims authority field {field}.");
            }

            // A scope that is not a string reads as an empty string and is then reported as
            // unsupported; when declaredScopes is missing or not an array, no scopes are declared.
            var declaredScopes = root.TryGetProperty("declaredScopes", out var scopes) && scopes.ValueKind == JsonValueKind.Array
                ? scopes.EnumerateArray().Select(scope => scope.ValueKind == JsonValueKind.String ? scope.GetString() ?? string.Empty : string.Empty).ToList()
                : [];
            foreach (var scope in declaredScopes.Where(scope => !Boundary.AllowedDeclaredScopes.Contains(scope, StringComparer.Ordinal)))
            {
                validation.AddFinding($"manifest declares unsupported scope {scope}.");
            }

            var integrity = SolveliaManifestObjectFieldValidator.ValidateRequired(root, "integrity", validation);
            if (integrity.IsAccepted)
            {
                SolveliaManifestBooleanEvidenceRequirement.IntegrityInventoryClosed().Validate(integrity.Value, validation);
            }

            var supportBoundary = SolveliaManifestObjectFieldValidator.ValidateRequired(root, "supportBoundary", validation);
            if (supportBoundary.IsAccepted)
            {
                foreach (var field in Boundary.RequiredSupportBoundaryDisabledFields)
                {
                    SolveliaManifestBooleanEvidenceRequirement.SupportBoundaryDisabled(field).Validate(supportBoundary.Value, validation);
                }

                foreach (var field in Boundary.ForbiddenSupportBoundaryAuthorityAliasFields.Where(field => supportBoundary.Value.TryGetProperty(field, out _)))
                {
                    validation.AddFinding($"manifest supportBoundary claims authority field {field}.");
                }
            }

            // When files is missing or is not an array, neither the inventory nor the
            // required-file checks run, and the inventory is never marked as inspected.
            if (root.TryGetProperty("files", out var files) && files.ValueKind == JsonValueKind.Array)
            {
                await ValidateManifestInventoryAsync(files, archive, validation, cancellationToken).ConfigureAwait(false);
                archive.MarkManifestInventoryInspected(true);
                SolveliaRequiredPackageFileSet.ForDeclaredScopes(declaredScopes)
                    .AddMissingFindings(archive.EntryLookup.ContainsKey, archive.AddMissingRequiredFile);
            }
        }
    }

    /// <summary>
    /// The inventory is closed: every listed file must be in the archive with the listed size and
    /// hash, and every archived file other than the manifest itself must be listed.
    /// </summary>
    private static async Task ValidateManifestInventoryAsync(
        JsonElement files,
        SolveliaPackageArchiveValidation archive,
        SolveliaManifestValidationContext validation,
        CancellationToken cancellationToken)
    {
        // The manifest is seeded as listed because it cannot list its own hash; without this it
        // would always be reported as unlisted.
        var listed = new HashSet<string>(StringComparer.Ordinal) { ManifestPath };
        foreach (var file in files.EnumerateArray())
        {
            // A non-object file entry reports every required field as missing.
            foreach (var field in Boundary.RequiredManifestFileEntryFields.Where(field => file.ValueKind != JsonValueKind.Object || !file.TryGetProperty(field, out _)))
            {
                validation.AddFinding($"manifest file entry is missing {field}.");
            }

            var pathValidation = SolveliaManifestPackagePathValidation.Create(ReadString(file, "path"));
            if (!pathValidation.IsAccepted)
            {
                // This finding already carries the prefix, so it goes straight to the archive to
                // avoid a second prefix.
                archive.AddFinding(pathValidation.ManifestFileEntryFinding(SolveliaManifestValidationContext.FindingPrefix));
                // A refused path skips the rest of this entry, so its archive file is reported
                // later as missing from the inventory.
                continue;
            }

            var path = pathValidation.NormalizedPath;
            // The path is marked listed before the archive lookup, so a listed but absent file
            // yields only the "does not contain" finding.
            listed.Add(path);
            if (!Boundary.AllowedManifestRequiredStatuses.Contains(ReadString(file, "requiredStatus"), StringComparer.Ordinal) ||
                !Boundary.AllowedManifestMediaTypes.Contains(ReadString(file, "mediaType"), StringComparer.Ordinal))
            {
                validation.AddFinding($"manifest file entry {path} has an unsupported required status or media type.");
            }

            if (!archive.EntryLookup.TryGetValue(path, out var entry))
            {
                validation.AddFinding($"manifest lists {path}, which the package does not contain.");
                continue;
            }

            // The size must be a JSON integer that fits a long and is at least 0; "12" as a
            // string, 1.5 and -1 are all refused.
            var size = file.TryGetProperty("sizeBytes", out var sizeValue) && sizeValue.ValueKind == JsonValueKind.Number && sizeValue.TryGetInt64(out var bytes) && bytes >= 0
                ? new ManifestFileSizeValidation(true, bytes)
                : new ManifestFileSizeValidation(false, 0);
            // The entry length is the uncompressed size, so the manifest must state uncompressed
            // bytes.
            if (!size.IsValid || size.Value != entry.Length)
            {
                validation.AddFinding($"manifest size of {path} does not match the package file.");
            }

            var hash = SolveliaManifestFileHashEvidence.Create(
                ReadString(file, "sha256"),
                () => $"{SolveliaManifestValidationContext.FindingPrefix}: manifest sha256 of {path} is not a lowercase SHA-256.");
            // The hash findings are prefixed by the lambda above, so they also go straight to the
            // archive.
            foreach (var finding in hash.Findings)
            {
                archive.AddFinding(finding);
            }

            if (hash.IsValid)
            {
                await using var entryStream = entry.Open();
                // This is an ordinal comparison against lowercase hex, so an uppercase manifest
                // hash could never match.
                if (hash.Value != Convert.ToHexStringLower(await SHA256.HashDataAsync(entryStream, cancellationToken).ConfigureAwait(false)))
                {
                    validation.AddFinding($"manifest sha256 of {path} does not match the package file.");
                }
            }
        }

        foreach (var entry in archive.Entries.Where(entry => !listed.Contains(entry.Path)))
        {
            validation.AddFinding($"{entry.Path} is missing from the closed manifest inventory.");
        }
    }

    /// <summary>
    /// Writes the validated entries of a package or snapshot into a fresh profile folder; the
    /// entries were checked against the folder's root set before this runs.
    /// </summary>
    private async Task ExtractValidatedEntriesAsync(
        string archivePath,
        IReadOnlyList<ValidatedPackageEntry> entries,
        string profileDirectory,
        CancellationToken cancellationToken)
    {
        // The profile folder is cleared first so that files from an earlier profile cannot survive
        // next to the extracted ones.
        fileSystem.DeleteDirectory(profileDirectory, recursive: true);
        await using var stream = fileSystem.OpenRead(archivePath);
        using var archive = new ZipArchive(stream, ZipArchiveMode.Read);
        foreach (var validated in entries)
        {
            var targetPath = Path.GetFullPath(Path.Combine(profileDirectory, ToPlatformPath(validated.Path)));
            // Validation already checked these paths, so a failure here throws instead of adding a
            // finding. The entry is looked up by its exact archived name.
            if (!IsUnderRoot(profileDirectory, targetPath) || archive.GetEntry(validated.Path) is not { } entry)
            {
                throw new InvalidOperationException("SOLVELIA package entry escaped its profile folder.");
            }

            await using var source = entry.Open();
            await using var target = fileSystem.OpenCreate(targetPath);
            await source.CopyToAsync(target, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task WriteZipAsync(
        string destinationPath,
        IEnumerable<KeyValuePair<string, string>> sourceFiles,
        IEnumerable<KeyValuePair<string, byte[]>> contents,
        CancellationToken cancellationToken)
    {
        // The temporary file sits beside the destination with a random suffix, so the atomic
        // replace never leaves a half-written ZIP at the destination.
        var temporaryPath = $"{destinationPath}.{Guid.NewGuid():N}.tmp";
        // The archive must be disposed, which writes its central directory, before the replace;
        // moving the replace inside the block would publish an unreadable ZIP.
        await using (var stream = fileSystem.OpenCreate(temporaryPath))
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            foreach (var (entryPath, sourcePath) in sourceFiles)
            {
                await using var entryStream = archive.CreateEntry(entryPath).Open();
                await using var source = fileSystem.OpenRead(sourcePath);
                await source.CopyToAsync(entryStream, cancellationToken).ConfigureAwait(false);
            }

            foreach (var (entryPath, content) in contents)
            {
                await using var entryStream = archive.CreateEntry(entryPath).Open();
                await entryStream.WriteAsync(content, cancellationToken).ConfigureAwait(false);
            }
        }

        await fileSystem.AtomicReplaceAsync(temporaryPath, destinationPath, cancellationToken).ConfigureAwait(false);
    }

    private async Task WriteTextAsync(string path, string content, CancellationToken cancellationToken)
    {
        // UTF8.GetBytes writes no byte-order mark, and the same temporary-then-replace step keeps
        // a half-written file from appearing at the path.
        var temporaryPath = $"{path}.{Guid.NewGuid():N}.tmp";
        await using (var stream = fileSystem.OpenCreate(temporaryPath))
        {
            await stream.WriteAsync(Encoding.UTF8.GetBytes(content), cancellationToken).ConfigureAwait(false);
        }

        await fileSystem.AtomicReplaceAsync(temporaryPath, path, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The manifest is managed by profile operations: after an approved edit its inventory entry
    /// takes the file's new size and hash, so the profile still exports as a valid package.
    /// </summary>
    private async Task UpdateManifestFileEntryAsync(string profileId, SolveliaResolvedProfileFilePath resolvedFile, CancellationToken cancellationToken)
    {
        var manifestFile = Path.Combine(GetProfileDirectory(profileId), ToPlatformPath(ManifestPath));
        var manifest = JsonNode.Parse(await fileSystem.ReadAllTextAsync(manifestFile, cancellationToken).ConfigureAwait(false));
        var entry = (manifest?["files"] as JsonArray)?.OfType<JsonObject>()
            .FirstOrDefault(file => file["path"]?.GetValue<string>() == resolvedFile.NormalizedPath);
        // A missing manifest or a file that is not listed leaves everything unchanged, so an
        // unlisted edited file stays unlisted.
        if (manifest is null || entry is null)
        {
            return;
        }

        // The size and hash are read from disk after the edit, so they describe the bytes actually
        // stored.
        entry["sizeBytes"] = fileSystem.GetFileInfo(resolvedFile.FilePath).Length;
        entry["sha256"] = await ComputeSha256Async(resolvedFile.FilePath, cancellationToken).ConfigureAwait(false);
        // The manifest is not in its own inventory, so rewriting it does not invalidate any listed
        // hash.
        await WriteTextAsync(manifestFile, manifest.ToJsonString(new JsonSerializerOptions { WriteIndented = true }), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The manifest that describes a set of package files: every file listed with its size and
    /// hash, a closed inventory and every authority switch off.
    /// </summary>
    private static byte[] CreatePackageManifest(
        string profileId,
        string displayName,
        DateTimeOffset createdUtc,
        IReadOnlyDictionary<string, byte[]> files)
    {
        var supportBoundary = new JsonObject();
        foreach (var field in Boundary.RequiredSupportBoundaryDisabledFields)
        {
            supportBoundary[field] = false;
        }

        var inventory = new JsonArray();
        foreach (var (path, content) in files)
        {
            // Paths the boundary does not describe get the imported-profile defaults for status,
            // scope and media type.
            var requirement = Boundary.PackageFileRequirements.FirstOrDefault(item => item.Path == path);
            inventory.Add(new JsonObject
            {
                ["path"] = path,
                ["role"] = "memory",
                ["requiredStatus"] = requirement?.RequiredStatus ?? "Required For Imported Profile File",
                ["scope"] = requirement?.Scope ?? "persona-profile",
                ["mediaType"] = requirement?.MediaType ?? "text/x-uai",
                ["sizeBytes"] = content.LongLength,
                ["sha256"] = Convert.ToHexStringLower(SHA256.HashData(content)),
                ["reviewState"] = "reviewed",
                ["source"] = "galdevo-connect"
            });
        }

        // The package id equals the profile id, only persona-profile is declared, and the manifest
        // itself is not listed in files.
        var manifest = new JsonObject
        {
            ["solveliaVersion"] = Boundary.RequiredSolveliaVersion,
            ["packageFormat"] = Boundary.RequiredPackageFormat,
            ["packageId"] = profileId,
            ["profileId"] = profileId,
            ["displayName"] = displayName,
            ["createdUtc"] = createdUtc.ToString("O", CultureInfo.InvariantCulture),
            ["issuer"] = "GaldeVo Connect",
            ["declaredScopes"] = new JsonArray("persona-profile"),
            ["entrypoints"] = new JsonArray(Boundary.RequiredPersonaFilePath),
            ["files"] = inventory,
            ["integrity"] = new JsonObject { ["inventoryClosed"] = true },
            ["supportBoundary"] = supportBoundary
        };
        return Encoding.UTF8.GetBytes(manifest.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }

    private sealed record SolveliaMemoryFileEnumeration(bool Succeeded, IReadOnlyList<string> Files, IReadOnlyList<string> Findings);

    private sealed record SolveliaProfileFileSystemEntryEvidence(bool IsAccepted, IReadOnlyList<string> Findings);

    private sealed partial record SolveliaManifestUtcTimestampRequirement(
        string FieldName,
        Action<SolveliaManifestValidationContext> AddFinding)
    {
        public static SolveliaManifestUtcTimestampRequirement CreatedUtc()
        {
            return new SolveliaManifestUtcTimestampRequirement(
                "createdUtc",
                validation => validation.AddFinding("manifest createdUtc must be a UTC timestamp."));
        }
    }

    private sealed partial record SolveliaManifestPackagePathValidation
    {
        private static SolveliaManifestPackagePathValidation Blocked(SolveliaManifestPackagePathFailure failure)
        {
            return new SolveliaManifestPackagePathValidation(false, string.Empty, failure);
        }
    }

    /// <summary>
    /// Collects manifest findings into the package validation, each under one blocking prefix.
    /// </summary>
    private sealed class SolveliaManifestValidationContext(Action<string> addFinding)
    {
        public const string FindingPrefix = "Package validation blocked";

        /// <summary>
        /// For example: "Package validation blocked: manifest is not valid JSON."
        /// </summary>
        public void AddFinding(string detail) => addFinding($"{FindingPrefix}: {detail}");

        public void AddManifestObjectField(string fieldName) => AddFinding($"manifest field {fieldName} must be an object.");

        public void AddIntegrityInventoryClosed() => AddFinding("manifest integrity.inventoryClosed must be true.");

        public void AddSupportBoundaryFalse(string fieldName) => AddFinding($"manifest supportBoundary.{fieldName} must be false.");
    }

    /// <summary>
    /// A canonical package path is already in its one accepted spelling: relative, forward
    /// slashes, no drive, colon, control character, or empty, "." or ".." segment. Nothing is
    /// rewritten, so a path that would need rewriting is refused.
    /// </summary>
    private static class SolveliaCanonicalPackagePath
    {
        public static bool TryCreate(string? path, out string normalizedPath)
        {
            normalizedPath = string.Empty;
            // "a/b.uai" is accepted. "/a", "a//b", "a/", "./a", "a/ b", "C:/a" and "a\b" are all
            // refused.
            if (string.IsNullOrWhiteSpace(path) ||
                path.StartsWith('/') ||
                path.Any(character => character is '\\' or ':' || char.IsControl(character)) ||
                path.Split('/').Any(segment => segment.Length == 0 || segment is "." or ".." || segment != segment.Trim()))
            {
                return false;
            }

            normalizedPath = path;
            return true;
        }
    }

    /// <summary>
    /// Required statuses as the profile's own manifest lists them, with the boundary's status for
    /// files it does not list; unsafe manifest paths are reported on every file's review.
    /// </summary>
    private sealed class SolveliaProfileManifestRequiredStatusIndex
    {
        private readonly Dictionary<string, string> statuses = new(StringComparer.Ordinal);
        private readonly List<string> guardFindings = [];

        public static SolveliaProfileManifestRequiredStatusIndex Create(JsonElement manifestRoot)
        {
            var index = new SolveliaProfileManifestRequiredStatusIndex();
            // Without a files array, no file has a status and no guard finding is recorded, so
            // every file other than the manifest is reported as unlisted.
            if (manifestRoot.ValueKind != JsonValueKind.Object || !manifestRoot.TryGetProperty("files", out var files) || files.ValueKind != JsonValueKind.Array)
            {
                return index;
            }

            foreach (var file in files.EnumerateArray())
            {
                var pathValidation = SolveliaManifestPackagePathValidation.Create(ReadString(file, "path"));
                if (pathValidation.IsAccepted)
                {
                    // A path listed twice keeps the status of its last entry.
                    index.statuses[pathValidation.NormalizedPath] = ReadString(file, "requiredStatus");
                }
                else if (!index.guardFindings.Contains(pathValidation.RequiredStatusInventoryFinding()))
                {
                    index.guardFindings.Add(pathValidation.RequiredStatusInventoryFinding());
                }
            }

            return index;
        }

        public static SolveliaProfileManifestRequiredStatusIndex Unreadable()
        {
            var index = new SolveliaProfileManifestRequiredStatusIndex();
            index.guardFindings.Add("File review guarded: the profile manifest could not be read.");
            return index;
        }

        /// <summary>
        /// The manifest's status wins, then the boundary's status; a file known to neither gets an
        /// empty string.
        /// </summary>
        public string Resolve(string normalizedPath) =>
            statuses.TryGetValue(normalizedPath, out var status)
                ? status
                : Boundary.PackageFileRequirements.FirstOrDefault(requirement => requirement.Path == normalizedPath)?.RequiredStatus ?? string.Empty;

        /// <summary>
        /// The manifest is never reported as unlisted, since it cannot list itself.
        /// </summary>
        public IReadOnlyList<string> CreateReviewFindings(string normalizedPath) =>
            statuses.ContainsKey(normalizedPath) || normalizedPath == ManifestPath
                ? guardFindings
                : [.. guardFindings, "File review: this file is not listed in the profile manifest inventory."];
    }

    private sealed record SolveliaSnapshotProvenanceEvidence(SolveliaMemoryProfileSnapshotRecord? Snapshot)
    {
        public static SolveliaSnapshotProvenanceEvidence FromSnapshot(SolveliaMemoryProfileSnapshotRecord? snapshot) => new(snapshot);

        public void AddAuditDetails(Dictionary<string, string> details)
        {
            if (Snapshot is null)
            {
                return;
            }

            details["snapshotId"] = Snapshot.SnapshotId;
            details["snapshotSha256"] = Snapshot.Sha256;
            details["snapshotFileCount"] = Snapshot.FileCount.ToString(CultureInfo.InvariantCulture);
            // The boolean is lowercased to "true" or "false", matching the other audit values such
            // as the disabled-authority flags.
            details["snapshotUserApproved"] = Snapshot.UserApproved.ToString().ToLowerInvariant();
        }
    }

    /// <summary>
    /// Memory packages never grant authority; every audit event says so in the same keys.
    /// </summary>
    private static class DisabledAuthority
    {
        public static void AddAuditDetails(Dictionary<string, string> details)
        {
            // These keys are overwritten whatever the caller set earlier, so every event records
            // all five as "false".
            foreach (var key in new[] { "runtimeExecutionAllowed", "commandExecutionAllowed", "networkAccessAllowed", "providerApisAllowed", "autoExportAllowed" })
            {
                details[key] = "false";
            }
        }
    }
}
