using System.IO.Compression;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Audits a local SOLVELIA LM runtime handoff archive (.zip) without fetching or running anything:
/// its SHA-256 against the expected one, and its entries for unsafe, duplicate, symbolic-link and
/// executable paths and for the runtime's source projects. Only a matching, clean archive that
/// holds every required runtime project is accepted; no runtime, provider, network, command or
/// telemetry authority follows from it.
/// </summary>
public sealed class SolveliaLmRuntimeHandoffArchiveEvidenceService : ISolveliaLmRuntimeHandoffArchiveEvidenceService
{
    /// <summary>
    /// These are compared with Path.GetExtension, which keeps the leading dot, and
    /// case-insensitively, so "tool.DLL" is flagged. Only the last extension counts, so
    /// "run.sh.txt" is not flagged.
    /// </summary>
    private static readonly string[] ExecutableExtensions = [".exe", ".dll", ".so", ".dylib", ".cmd", ".bat", ".ps1", ".sh"];

    public SolveliaLmRuntimeHandoffBoundary GetBoundary() => new();

    public Task<SolveliaLmRuntimeHandoffArchiveEvidence> InspectArchiveAsync(
        SolveliaLmRuntimeHandoffArchiveRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        // A null path becomes empty. File.Exists is false for an empty path, so that case ends
        // with the missing-file finding.
        var path = request.ArchivePath ?? string.Empty;
        var evidence = new SolveliaLmRuntimeHandoffArchiveEvidence
        {
            GeneratedUtc = generatedUtc,
            ArchivePath = path,
            ArchiveFileName = Path.GetFileName(path),
            ExpectedSha256 = request.ExpectedSha256 ?? string.Empty
        };
        if (!File.Exists(path))
        {
            // A missing archive returns with no hash and no entry lists.
            return Task.FromResult(evidence with { Findings = ["SOLVELIA LM runtime handoff blocked: the archive file is missing."] });
        }

        // The hash is computed before the zip is opened, so an unreadable archive still reports
        // its SHA-256.
        var sha256 = LocalWorkerEnginePackageInstaller.HashFile(path);
        var findings = new List<string>();
        List<string> names;
        try
        {
            using var archive = ZipFile.OpenRead(path);
            names = archive.Entries.Select(entry => entry.FullName).ToList();
            evidence = evidence with
            {
                // Unix mode bits 0xA000 in the high word of the external attributes mark a symbolic link.
                SymlinkEntryPaths = archive.Entries.Where(entry => ((entry.ExternalAttributes >> 16) & 0xF000) == 0xA000).Select(entry => entry.FullName).ToList()
            };
        }
        catch (InvalidDataException)
        {
            return Task.FromResult(evidence with { ArchiveSha256 = sha256, Findings = ["SOLVELIA LM runtime handoff blocked: the archive is not a readable .zip archive."] });
        }

        // A project's name comes from the last path segment, after backslashes are turned into
        // slashes. For example, "src\Foo\Foo.csproj" gives "Foo". Names are de-duplicated
        // case-insensitively and sorted ordinally, so the list order is stable.
        var projects = names.Where(name => name.EndsWith(".csproj", StringComparison.OrdinalIgnoreCase))
            .Select(name => Path.GetFileNameWithoutExtension(name.Replace('\\', '/').Split('/')[^1]))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Order(StringComparer.Ordinal)
            .ToList();
        // Package ids containing ".Native." or ".LegacyK80." are not required as source projects.
        var required = LocalModelRuntimePackageCatalog.RequiredPackageIds.Where(id => !id.Contains(".Native.", StringComparison.Ordinal) && !id.Contains(".LegacyK80.", StringComparison.Ordinal));
        // If no id remains after the filter, All returns true and the requirement passes.
        var requiredPresent = required.All(id => projects.Contains(id, StringComparer.OrdinalIgnoreCase));
        // The expected hash is trimmed and compared case-insensitively, so upper- or lower-case
        // hex both match. An entry path is unsafe when rooted, when it holds any ':', or when it
        // has a ".." segment: "a/../b" is flagged, "a..b" is not. Duplicate paths compare
        // case-insensitively, so "A.txt" and "a.txt" are reported once.
        evidence = evidence with
        {
            ArchiveSha256 = sha256,
            ArchiveSha256MatchesExpected = string.Equals(sha256, request.ExpectedSha256?.Trim(), StringComparison.OrdinalIgnoreCase),
            EntryCount = names.Count,
            SourceProjectCount = projects.Count,
            RequiredLocalProjectsPresent = requiredPresent,
            ImportCandidateProjects = projects,
            UnsafeEntryPaths = names.Where(name => Path.IsPathRooted(name) || name.Contains(':') || name.Replace('\\', '/').Split('/').Contains("..")).ToList(),
            DuplicateEntryPaths = names.GroupBy(name => name, StringComparer.OrdinalIgnoreCase).Where(group => group.Count() > 1).Select(group => group.Key).ToList(),
            UnexpectedExecutableEntryPaths = names.Where(name => ExecutableExtensions.Contains(Path.GetExtension(name), StringComparer.OrdinalIgnoreCase)).ToList()
        };
        // Every check runs, and each failure adds its own finding. The archive is Accepted only
        // when none was added.
        Require(evidence.ArchiveSha256MatchesExpected, "the archive SHA-256 does not match the expected SHA-256.");
        Require(requiredPresent, "the archive does not hold every required SOLVELIA LM runtime project.");
        Require(evidence.UnsafeEntryPaths.Count == 0 && evidence.DuplicateEntryPaths.Count == 0 && evidence.SymlinkEntryPaths.Count == 0,
            "the archive holds unsafe, duplicate or symbolic-link entries.");
        Require(evidence.UnexpectedExecutableEntryPaths.Count == 0, "the archive holds executable entries.");
        return Task.FromResult(evidence with
        {
            State = findings.Count == 0 ? SolveliaLmRuntimeHandoffArchiveState.Accepted : SolveliaLmRuntimeHandoffArchiveState.Blocked,
            Findings = findings
        });

        void Require(bool condition, string finding)
        {
            if (!condition)
            {
                findings.Add("SOLVELIA LM runtime handoff blocked: " + finding);
            }
        }
    }
}
