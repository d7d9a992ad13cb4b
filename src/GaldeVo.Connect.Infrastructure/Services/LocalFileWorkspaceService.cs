using System.Security.Cryptography;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// The app-local Files workspace: text context files placed in the inbox are scanned and, once the
/// user approves one, copied into a content store named by their SHA-256 and listed in the context
/// registry. Only bare file names inside the inbox are read; nothing is uploaded or executed.
/// </summary>
public sealed class LocalFileWorkspaceService : ILocalFileWorkspaceService
{
    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;
    private readonly AtomicJsonFileStore<LocalFileContextRegistryDocument> registryStore;
    private readonly LocalFileWorkspaceBoundary boundary = new();

    public LocalFileWorkspaceService(IAppDataPathProvider pathProvider, IFileSystem fileSystem)
    {
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
        registryStore = new AtomicJsonFileStore<LocalFileContextRegistryDocument>(
            fileSystem,
            GaldeVoJsonContext.Default.LocalFileContextRegistryDocument,
            () => new LocalFileContextRegistryDocument());
    }

    public string GetInboxDirectory() => Resolve(boundary.InboxRelativePath);

    public string GetContextStoreDirectory() => Resolve(boundary.ContextStoreRelativePath);

    public string GetRegistryPath() => Resolve(boundary.RegistryRelativePath);

    public LocalFileWorkspaceBoundary GetBoundary() => boundary;

    /// <summary>
    /// Creates the inbox when it is missing, so the user has a folder to place files in.
    /// </summary>
    public async Task<LocalFileWorkspaceScanResult> ScanAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        var inbox = GetInboxDirectory();
        fileSystem.CreateDirectory(inbox);
        var candidates = new List<LocalFileWorkspaceCandidate>();
        // Only the bare name is passed on, and the review joins it to the inbox again. Every
        // listed file is hashed in full, including blocked or oversized ones.
        foreach (var path in fileSystem.ListFiles(inbox, "*"))
        {
            candidates.Add(await ReviewAsync(Path.GetFileName(path), cancellationToken).ConfigureAwait(false));
        }

        return new LocalFileWorkspaceScanResult
        {
            GeneratedUtc = generatedUtc,
            InboxDirectory = inbox,
            ContextStoreDirectory = GetContextStoreDirectory(),
            RegistryPath = GetRegistryPath(),
            Boundary = boundary,
            Candidates = candidates
        };
    }

    public Task<LocalFileContextRegistryDocument> LoadRegistryAsync(CancellationToken cancellationToken = default) =>
        registryStore.ReadAsync(GetRegistryPath(), cancellationToken);

    public async Task<LocalFileContextRegistrationResult> RegisterContextFileAsync(
        string fileName,
        DateTimeOffset generatedUtc,
        bool userApproved,
        CancellationToken cancellationToken = default)
    {
        // The registry is loaded first so that every result, blocked ones included, carries the
        // registry as it stood.
        var registry = await LoadRegistryAsync(cancellationToken).ConfigureAwait(false);
        // A null name becomes empty and fails the bare-name check below; trimming first means
        // surrounding spaces are not counted as part of the name.
        var name = fileName?.Trim() ?? string.Empty;
        if (!IsInboxFileName(name))
        {
            return Blocked(generatedUtc, registry, null, "Only a file name inside the app-local Files inbox can be registered; paths outside it are refused.");
        }

        // This existence check runs before the review, because the review reads the file's size
        // and opens it for hashing.
        if (!fileSystem.FileExists(Path.Combine(GetInboxDirectory(), name)))
        {
            return Blocked(generatedUtc, registry, null, $"'{name}' is not in the app-local Files inbox.");
        }

        // The file is reviewed again here rather than relying on an earlier scan, so the decision
        // and hash reflect the bytes in the inbox now.
        var candidate = await ReviewAsync(name, cancellationToken).ConfigureAwait(false);
        if (candidate.Decision != LocalFileWorkspaceDecision.ReadyForContext)
        {
            return Blocked(generatedUtc, registry, candidate, $"'{name}' is blocked from context registration.");
        }

        if (boundary.UserApprovalRequired && !userApproved)
        {
            return Blocked(generatedUtc, registry, candidate, "Registration needs the user's approval.");
        }

        // The stored name is the content hash plus the lowercased extension, so identical content
        // always maps to the same stored path, e.g. ContextStore\<64 hex>.md; Resolve turns the
        // backslash into this system's separator.
        var storedRelativePath = boundary.ContextStoreRelativePath + @"\" + candidate.Sha256 + candidate.Extension;
        await using (var source = fileSystem.OpenRead(Path.Combine(GetInboxDirectory(), name)))
        await using (var target = fileSystem.OpenCreate(Resolve(storedRelativePath)))
        {
            await source.CopyToAsync(target, cancellationToken).ConfigureAwait(false);
        }

        var entry = new LocalFileContextEntry
        {
            EntryId = "ctx-" + candidate.Sha256[..16],
            Name = name,
            SourceRelativePath = candidate.RelativePath,
            StoredRelativePath = storedRelativePath,
            Extension = candidate.Extension,
            SizeBytes = candidate.SizeBytes,
            Sha256 = candidate.Sha256,
            Status = LocalFileContextStatus.Registered,
            UserApproved = true,
            RegisteredUtc = generatedUtc,
            Findings = ["Registered as app-local context; not uploaded, not executed."]
        };
        // Registering the same content again replaces its earlier entry.
        registry = registry with
        {
            UpdatedUtc = generatedUtc,
            Entries = [.. registry.Entries.Where(existing => existing.Sha256 != entry.Sha256), entry]
        };
        // The registry is written only after the copy has finished; a failed copy throws before
        // any entry is recorded.
        await registryStore.WriteAsync(GetRegistryPath(), registry, cancellationToken).ConfigureAwait(false);
        return new LocalFileContextRegistrationResult
        {
            GeneratedUtc = generatedUtc,
            Outcome = LocalFileContextRegistrationOutcome.Succeeded,
            Message = $"'{name}' is registered as app-local context.",
            Candidate = candidate,
            Entry = entry,
            Registry = registry,
            Findings = entry.Findings
        };
    }

    /// <summary>
    /// A bare name only: no folder part, no parent step and no rooted path can leave the inbox.
    /// </summary>
    private static bool IsInboxFileName(string name) =>
        name.Length > 0
        && name is not "." and not ".."
        && name.IndexOfAny(['/', '\\', ':']) < 0
        && !Path.IsPathRooted(name);

    private async Task<LocalFileWorkspaceCandidate> ReviewAsync(string name, CancellationToken cancellationToken)
    {
        var path = Path.Combine(GetInboxDirectory(), name);
        var extension = Path.GetExtension(name).ToLowerInvariant();
        var size = fileSystem.GetFileInfo(path).Length;
        var findings = new List<string>();
        // The else-if gives a blocked extension one finding only, not a second "unsupported"
        // finding as well.
        if (boundary.BlockedFileExtensions.Contains(extension, StringComparer.Ordinal))
        {
            findings.Add($"Extension '{extension}' is blocked: executables, scripts, archives and model weights are never registered.");
        }
        else if (!boundary.SupportedContextExtensions.Contains(extension, StringComparer.Ordinal))
        {
            findings.Add($"Extension '{extension}' is not a supported text context type.");
        }

        // The size check is independent of the extension checks, so a file can collect both kinds
        // of finding.
        if (size > boundary.MaximumContextFileBytes)
        {
            findings.Add($"File is larger than {boundary.MaximumContextFileBytes} bytes.");
        }

        string sha256;
        await using (var stream = fileSystem.OpenRead(path))
        {
            sha256 = Convert.ToHexString(await SHA256.HashDataAsync(stream, cancellationToken).ConfigureAwait(false)).ToLowerInvariant();
        }

        // Readiness is decided before the approval note is added, since that note would otherwise
        // make the count nonzero.
        var ready = findings.Count == 0;
        if (ready)
        {
            findings.Add("Ready for context registration after user approval.");
        }

        return new LocalFileWorkspaceCandidate
        {
            Name = name,
            RelativePath = boundary.InboxRelativePath + @"\" + name,
            Extension = extension,
            SizeBytes = size,
            Sha256 = sha256,
            Decision = ready ? LocalFileWorkspaceDecision.ReadyForContext : LocalFileWorkspaceDecision.Blocked,
            RegistrationAllowed = ready,
            Findings = findings
        };
    }

    /// <summary>
    /// The boundary's relative paths are written with backslashes; each part is joined under the
    /// app data root with this system's separator.
    /// </summary>
    private string Resolve(string relativePath) =>
        Path.Combine([pathProvider.GetRootDirectory(), .. relativePath.Split('\\')]);

    /// <summary>
    /// The message comes first, followed by the candidate's findings; with no candidate the
    /// findings hold only the message.
    /// </summary>
    private static LocalFileContextRegistrationResult Blocked(
        DateTimeOffset generatedUtc,
        LocalFileContextRegistryDocument registry,
        LocalFileWorkspaceCandidate? candidate,
        string message) => new()
    {
        GeneratedUtc = generatedUtc,
        Outcome = LocalFileContextRegistrationOutcome.Blocked,
        Message = message,
        Candidate = candidate,
        Registry = registry,
        Findings = [message, .. candidate?.Findings ?? []]
    };
}
