/*
 * Records audit events for memory package operations and inspects files on disk for three
 * purposes: a hashed backup manifest of a resolved wiki root, a check of intake package
 * candidates, and an editability review of profile files. Auditing does nothing when no audit log
 * is configured, and its metadata carries flags, counts and a registry hash rather than file
 * contents. Each inspection pairs boolean gates with human-readable findings and computes SHA-256
 * hashes only after the entry checks pass. All methods share the fileSystem, Boundary and auditLog
 * members of the partial class.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed partial class SolveliaMemoryPackageService : ISolveliaMemoryPackageService
{
    public async Task RecordPackageOperationAuditAsync(
        SolveliaMemoryPackageOperationResult result,
        CancellationToken cancellationToken = default)
    {
        // With no audit log configured the method returns at once, and the caller gets no signal
        // that nothing was recorded.
        if (auditLog is null)
        {
            return;
        }

        // Any action not listed falls through to the snapshot-recorded event type.
        var eventType = result.Action switch
        {
            SolveliaMemoryPackageAction.LoadSessionSelected => AuditEventType.SolveliaMemoryLoadSessionSelected,
            SolveliaMemoryPackageAction.LoadSessionDeselected => AuditEventType.SolveliaMemoryLoadSessionDeselected,
            SolveliaMemoryPackageAction.ExportProfilePackage => AuditEventType.SolveliaMemoryProfileExported,
            SolveliaMemoryPackageAction.Import => AuditEventType.SolveliaMemoryPackageImported,
            SolveliaMemoryPackageAction.SaveProfileFile => AuditEventType.SolveliaMemoryProfileFileChanged,
            SolveliaMemoryPackageAction.ProfileDisabled => AuditEventType.SolveliaMemoryProfileDisabled,
            _ => AuditEventType.SolveliaMemoryPackageSnapshotRecorded
        };

        // Keys are case-insensitive. Flags are written as lowercase "true"/"false" and counts in
        // invariant culture. For userApproved, && binds tighter than ??, so the export's flag is
        // used if there is an export, otherwise the snapshot's flag. Only when both are null is
        // the value true, and then only for a successful Import. For profileId, the first non-null
        // of profile, file and snapshot wins, else it is empty.
        var metadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["action"] = result.Action.ToString(),
            ["outcome"] = result.Outcome.ToString(),
            ["loadSessionCreated"] = (result.LoadSession is not null).ToString().ToLowerInvariant(),
            ["appInstanceId"] = result.LoadSession?.AppInstanceId ?? string.Empty,
            ["currentForAppInstance"] = (result.LoadSession?.IsCurrentForAppInstance ?? false).ToString().ToLowerInvariant(),
            ["exportCreated"] = (result.Export is not null).ToString().ToLowerInvariant(),
            ["snapshotCreated"] = (result.Snapshot is not null).ToString().ToLowerInvariant(),
            ["userApproved"] = (result.Export?.UserApproved ?? result.Snapshot?.UserApproved ?? result.Action == SolveliaMemoryPackageAction.Import && result.Outcome == SolveliaMemoryPackageOutcome.Success)
                .ToString().ToLowerInvariant(),
            ["lastLoadedProfileSelected"] = (!string.IsNullOrWhiteSpace(result.Registry.LastLoadedProfileId)).ToString().ToLowerInvariant(),
            ["registrySha256"] = ComputeRegistrySha256(result.Registry),
            ["profileCount"] = result.Registry.Profiles.Count.ToString(CultureInfo.InvariantCulture),
            ["longTermMemoryRootCount"] = result.Registry.LongTermMemoryRoots.Count.ToString(CultureInfo.InvariantCulture),
            ["loadSessionCount"] = result.Registry.LoadSessions.Count.ToString(CultureInfo.InvariantCulture),
            ["exportCount"] = result.Registry.Exports.Count.ToString(CultureInfo.InvariantCulture),
            ["profileId"] = result.Profile?.ProfileId ?? result.File?.ProfileId ?? result.Snapshot?.ProfileId ?? string.Empty,
            ["profileFile"] = result.File?.RelativePath ?? string.Empty
        };
        // The snapshot may be null here; the provenance helper and DisabledAuthority add their own
        // keys to the same dictionary.
        SolveliaSnapshotProvenanceEvidence.FromSnapshot(result.Snapshot).AddAuditDetails(metadata);
        DisabledAuthority.AddAuditDetails(metadata);
        // These two entries use the indexer after the helpers have run, so they overwrite any
        // same-named key the helpers wrote.
        metadata["deviceDisplayName"] = "GaldeVo Connect";
        metadata["followUpGuidance"] = "No memory file contents, credentials, prompts, or absolute paths persisted in this audit event.";

        // The event is stamped with the operation's GeneratedUtc, not the time of appending.
        await auditLog.AppendAsync(
                AuditEvent.Create(
                    eventType,
                    "GaldeVo Connect",
                    utcTimestamp: result.GeneratedUtc,
                    scopeSummary: "Recorded local SOLVELIA memory package operation.",
                    details: metadata),
                cancellationToken)
            .ConfigureAwait(false);
    }

    private async Task<SolveliaWikiDocsBackupManifest> BuildWikiDocsBackupManifestAsync(
        SolveliaLongTermMemoryRoot memoryRoot,
        SolveliaResolvedLongTermWikiRoot resolvedRoot,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken)
    {
        var files = new List<SolveliaWikiDocsBackupManifestFile>();
        // Enumeration is limited to what EnumerateSafeMemoryFiles accepts under the resolved root.
        var enumeration = EnumerateSafeMemoryFiles(resolvedRoot.RootPath, cancellationToken);
        // A failed enumeration aborts the whole manifest, with every finding joined by spaces into
        // one exception message, so no partial manifest is returned.
        if (!enumeration.Succeeded)
        {
            throw new InvalidOperationException(string.Join(" ", enumeration.Findings));
        }

        foreach (var file in enumeration.Files)
        {
            // Cancellation is checked before each file as well as inside hashing, so a long root
            // can be stopped between files.
            cancellationToken.ThrowIfCancellationRequested();
            var fullPath = Path.GetFullPath(file);
            // Manifest paths are made relative to the resolved root, so the manifest holds no
            // absolute locations.
            var relativePath = resolvedRoot.CreateSafeManifestRelativePath(fullPath);
            // If the file no longer exists at this point, Bytes is recorded as 0.
            var fileInfo = fileSystem.GetFileInfo(fullPath);
            files.Add(new SolveliaWikiDocsBackupManifestFile
            {
                RelativePath = relativePath,
                Sha256 = await ComputeSha256Async(fullPath, cancellationToken).ConfigureAwait(false),
                Bytes = fileInfo.Exists ? fileInfo.Length : 0
            });
        }

        // The runtime, command, provider and auto-export flags are fixed to false whatever the
        // memory root says; only CopyPortable comes from the root.
        return new SolveliaWikiDocsBackupManifest
        {
            GeneratedUtc = generatedUtc,
            MemoryRootId = memoryRoot.MemoryRootId,
            DisplayName = memoryRoot.DisplayName,
            RootRelativePath = memoryRoot.RootRelativePath,
            LongTermWikiProfile = Boundary.LongTermWikiProfile,
            CopyPortable = memoryRoot.CopyPortable,
            RuntimeExecutionAllowed = false,
            CommandExecutionAllowed = false,
            ProviderApisAllowed = false,
            AutoExportAllowed = false,
            Files = files,
            Findings =
            [
                "Manifest records user-approved portable wiki backup evidence only.",
                "Runtime execution, command execution, provider APIs, and automatic export remain disabled."
            ]
        };
    }

    private async Task<SolveliaMemoryPackageCandidate> InspectPackageCandidateAsync(
        string packagePath,
        string intakeDirectory,
        CancellationToken cancellationToken)
    {
        var fullPath = Path.GetFullPath(packagePath);
        // The intake root is normalized to end in a separator, for example "/data/intake" becomes
        // "/data/intake/", before IsUnderRoot compares it with the candidate's full path.
        var intakeRoot = EnsureTrailingSeparator(Path.GetFullPath(intakeDirectory));
        if (!IsUnderRoot(intakeRoot, fullPath))
        {
            // A candidate outside intake is reported by file name only. It is never opened, so it
            // gets no size and no hash, and ReadyForValidation is not set.
            return new SolveliaMemoryPackageCandidate
            {
                Name = Path.GetFileName(packagePath),
                RelativePath = Path.GetFileName(packagePath),
                Extension = Path.GetExtension(packagePath).ToLowerInvariant(),
                Findings = ["Package candidate is outside app-local SOLVELIA intake."]
            };
        }

        var extension = Path.GetExtension(packagePath).ToLowerInvariant();
        var fileInfo = fileSystem.GetFileInfo(packagePath);
        var findings = new List<string>();
        // The extension is already lowercased, and the comparison ignores case as well.
        var extensionAllowed = string.Equals(extension, Boundary.CanonicalPackageExtension, StringComparison.OrdinalIgnoreCase);
        var pathIsPlainFile = !HasReparsePointAttribute(fullPath);
        // Both checks must pass. The extension check alone would let a link named *.solvelia through.
        var readyForValidation = extensionAllowed && pathIsPlainFile;
        // Only one status finding is recorded. A wrong extension takes precedence, so a link with
        // a wrong extension reports only the extension problem.
        if (!extensionAllowed)
        {
            findings.Add("Only .solvelia memory package files are accepted.");
        }
        else if (!pathIsPlainFile)
        {
            findings.Add("Package candidate blocked: intake package path is a file-system link or reparse point.");
        }
        else
        {
            findings.Add(".solvelia package is ready for local validation.");
        }

        // Size is reported for any existing plain file, even one with a rejected extension. The
        // hash is computed only when the candidate is ready for validation and exists.
        return new SolveliaMemoryPackageCandidate
        {
            Name = Path.GetFileName(packagePath),
            RelativePath = Path.GetRelativePath(intakeRoot, fullPath),
            Extension = extension,
            SizeBytes = pathIsPlainFile && fileInfo.Exists ? fileInfo.Length : 0,
            Sha256 = readyForValidation && fileInfo.Exists
                ? await ComputeSha256Async(packagePath, cancellationToken).ConfigureAwait(false)
                : string.Empty,
            ReadyForValidation = readyForValidation,
            Findings = findings
        };
    }

    private async Task<SolveliaMemoryProfileFileEntry> InspectProfileFileAsync(
        string profileId,
        SolveliaResolvedProfileFilePath resolvedFile,
        SolveliaProfileManifestRequiredStatusIndex requiredStatusIndex,
        CancellationToken cancellationToken)
    {
        var normalizedPath = resolvedFile.NormalizedPath;
        var findings = new List<string>();
        // The entry evidence decides whether the file is read through fileSystem at all. Its
        // findings come first in the list.
        var entryEvidence = InspectProfileFileSystemEntry(resolvedFile);
        var protectedAnchor = resolvedFile.ProtectedAnchor;
        var writeBlocked = resolvedFile.WriteBlocked;
        var extensionAllowed = resolvedFile.ExtensionAllowed;
        // A rejected entry gets a bare FileInfo that is never read for size or hash, because both
        // are gated on IsAccepted below.
        var fileInfo = entryEvidence.IsAccepted
            ? fileSystem.GetFileInfo(resolvedFile.FilePath)
            : new FileInfo(resolvedFile.FilePath);
        // The limit is inclusive, so a file exactly at MaximumEditableProfileFileBytes passes. A
        // missing file or a rejected entry also fails this test, which adds the size finding in
        // those cases.
        var sizeAllowed = entryEvidence.IsAccepted && fileInfo.Exists && fileInfo.Length <= Boundary.MaximumEditableProfileFileBytes;
        // protectedAnchor is not tested here; only writeBlocked, the extension, the size and the
        // entry evidence decide editAllowed.
        var editAllowed = entryEvidence.IsAccepted && extensionAllowed && sizeAllowed && !writeBlocked;

        findings.AddRange(entryEvidence.Findings);
        if (!extensionAllowed)
        {
            findings.Add("File blocked: extension is outside the profile memory edit surface.");
        }

        if (!sizeAllowed)
        {
            findings.Add("File blocked: profile file exceeds the local edit size limit.");
        }

        // The anchor lock and the manifest lock are mutually exclusive findings. The manifest path
        // is matched case-sensitively, and neither branch changes editAllowed.
        if (protectedAnchor)
        {
            findings.Add("File locked: protected governance anchors cannot be changed through the desktop app.");
        }
        else if (string.Equals(normalizedPath, ManifestPath, StringComparison.Ordinal))
        {
            findings.Add("File locked: the package manifest is managed by profile operations.");
        }

        if (editAllowed)
        {
            findings.Add("File ready: approved local memory edits are allowed for this profile file.");
        }

        // Required-status review findings for the normalized path are always appended last.
        findings.AddRange(requiredStatusIndex.CreateReviewFindings(normalizedPath));

        // The hash is computed for any accepted existing file, even one that is not editable.
        return new SolveliaMemoryProfileFileEntry
        {
            ProfileId = profileId,
            RelativePath = normalizedPath,
            FileName = Path.GetFileName(normalizedPath),
            Extension = resolvedFile.Extension,
            SizeBytes = entryEvidence.IsAccepted && fileInfo.Exists ? fileInfo.Length : 0,
            Sha256 = entryEvidence.IsAccepted && fileInfo.Exists
                ? await ComputeSha256Async(resolvedFile.FilePath, cancellationToken).ConfigureAwait(false)
                : string.Empty,
            RequiredStatus = requiredStatusIndex.Resolve(normalizedPath),
            ProtectedAnchor = protectedAnchor,
            EditAllowed = editAllowed,
            Findings = findings
        };
    }
}
