using System.IO.Compression;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Services;

namespace GaldeVo.Connect.Tests.Infrastructure.Memory;

/// <summary>
/// Each test builds its own fixture, so intake, profiles, exports and the registry start empty
/// every time.
/// </summary>
public sealed class SolveliaMemoryPackageServiceTests
{
    private const SolveliaMemoryPackageOutcome Success = SolveliaMemoryPackageOutcome.Success;
    private const SolveliaMemoryPackageOutcome Blocked = SolveliaMemoryPackageOutcome.Blocked;

    [Fact]
    public async Task PackageInIntakeIsPreviewedImportedAndItsProfileLoadedForTheAppInstance()
    {
        using var fixture = new MemoryPackageFixture();
        var service = fixture.Service;
        // The package is written into the intake directory, where scan, preview and intake
        // processing look for it by file name.
        fixture.WritePackage("p1.solvelia", "p1");

        Assert.True(Assert.Single((await service.ScanPackagesAsync(fixture.Now)).Candidates).ReadyForValidation);
        var preview = await service.PreviewPackageAsync("p1.solvelia", fixture.Now);
        Assert.True(preview.ReadyForImportApproval, string.Join(" ", preview.Findings));
        var intake = await service.ProcessIntakeAsync(fixture.Now);
        Assert.Equal((1, 0), (intake.ImportedCount, intake.BlockedCount));
        Assert.True(File.Exists(Path.Combine(service.GetProfilesDirectory(), "p1", ".uai", "persona.uai")));
        // A successful import takes the package out of intake, so the second scan has no
        // candidates left.
        Assert.Empty((await service.ScanPackagesAsync(fixture.Now)).Candidates);

        var load = await service.LoadProfileAsync("p1", fixture.Now, appInstanceId: "desk-a");

        Assert.Equal(Success, load.Outcome);
        var session = load.LoadSession!;
        Assert.Equal(("desk-a", true, "p1"), (session.AppInstanceId, session.IsCurrentForAppInstance, load.Registry.LastLoadedProfileId));
        // Session paths are relative: the .uai folder and session file sit under Memories, while
        // the long-term memory root is given relative to the profile.
        Assert.Equal(("Memories/Profiles/p1/.uai", $"Memories/Sessions/{session.LoadSessionId}.json", "Profiles/p1"),
            (session.UaiRelativePath, session.SessionRelativePath, session.LongTermMemoryRootRelativePath));
        Assert.True(Assert.Single(await service.ListLoadSessionPortableCopyPlansAsync()).ReadyForLocalCopy);
        // Loading the same profile again for the same app instance must leave exactly one session
        // marked current, and that session is the newest one.
        var reload = await service.LoadProfileAsync("p1", fixture.Now, appInstanceId: "desk-a");
        Assert.Single((await service.LoadRegistryAsync()).LoadSessions, item => item.IsCurrentForAppInstance);
        Assert.Equal(reload.LoadSession!.LoadSessionId, Assert.Single(reload.Registry.LoadSessions, item => item.IsCurrentForAppInstance).LoadSessionId);
    }

    [Fact]
    public async Task EditedProfileFileIsSnapshottedAndRolledBack()
    {
        using var fixture = new MemoryPackageFixture();
        var service = fixture.Service;
        await fixture.ImportAsync("p1");
        Assert.Equal(Success, (await service.SaveProfileFileAsync("p1", ".uai/persona.uai", "first edit", fixture.Now, userApproved: true)).Outcome);
        // The snapshot is taken after the first edit, so rolling back restores "first edit" and
        // not the imported content.
        var snapshot = (await service.CreateProfileSnapshotAsync("p1", fixture.Now, userApproved: true)).Snapshot!;
        await service.SaveProfileFileAsync("p1", ".uai/persona.uai", "second edit", fixture.Now, userApproved: true);
        Assert.Equal("second edit", (await service.ReadProfileFileAsync("p1", ".uai/persona.uai", fixture.Now)).Content);

        // Saving files creates no snapshots, so the single listed snapshot is the explicit one.
        var rollback = await service.RollbackProfileSnapshotAsync("p1", Assert.Single(await service.ListProfileSnapshotsAsync("p1", fixture.Now)).SnapshotId, fixture.Now, userApproved: true);

        Assert.Equal((Success, snapshot.SnapshotId), (rollback.Outcome, rollback.Snapshot!.SnapshotId));
        Assert.Equal("first edit", (await service.ReadProfileFileAsync("p1", ".uai/persona.uai", fixture.Now)).Content);
    }

    [Fact]
    public async Task EditedProfileExportsAsAPackageThatImportsAgainAndItsWikiDocsAsABackup()
    {
        using var fixture = new MemoryPackageFixture();
        var service = fixture.Service;
        await fixture.ImportAsync("p1");
        // The wiki export is keyed by the long-term memory root id of the load session, not by the
        // profile id.
        var root = (await service.LoadProfileAsync("p1", fixture.Now)).LoadSession!.LongTermMemoryRootId;
        await service.SaveProfileFileAsync("p1", ".uai/identity.uai", "edited identity", fixture.Now, userApproved: true);

        var export = await service.ExportProfilePackageAsync("p1", fixture.Now, userApproved: true);
        var wiki = await service.ExportWikiDocsAsync(root, fixture.Now, userApproved: true);

        Assert.Equal((Success, Success), (export.Outcome, wiki.Outcome));
        var exportPath = Path.Combine(service.GetExportsDirectory(), export.Export!.FileName);
        // The exported package is copied back into intake under a new name to show that it passes
        // the same validation as any incoming package.
        File.Copy(exportPath, Path.Combine(service.GetIntakeDirectory(), "again.solvelia"));
        Assert.True((await service.PreviewPackageAsync("again.solvelia", fixture.Now)).ReadyForImportApproval);
        using var backup = ZipFile.OpenRead(Path.Combine(service.GetExportsDirectory(), wiki.Export!.FileName));
        Assert.Contains(backup.Entries, entry => entry.FullName == "wiki/index.md");
        Assert.Contains(backup.Entries, entry => entry.FullName == "solvelia-wiki-docs-backup-manifest.json");
        // The registry keeps both exports, the profile package and the wiki backup, which gives a
        // count of 2.
        Assert.Equal(2, wiki.Registry.Exports.Count);
    }

    [Fact]
    public async Task BuiltInLocalChatProfileIsImportedAndLoadedOnFirstUseThenReused()
    {
        using var fixture = new MemoryPackageFixture();

        // An empty app instance id falls back to the default instance, as the assertion below
        // checks.
        var first = await fixture.Service.EnsureBuiltInLocalChatProfileLoadedAsync(fixture.Now, "");
        var second = await fixture.Service.EnsureBuiltInLocalChatProfileLoadedAsync(fixture.Now, "");

        Assert.Equal(Success, first.Outcome);
        Assert.Equal((DesktopAppInstanceContext.DefaultAppInstanceId, "galdevo-local-chat"), (first.LoadSession!.AppInstanceId, first.LoadSession.ProfileId));
        Assert.Equal(Success, second.Outcome);
        // The second call neither imports nor duplicates the profile; it reports it as already
        // imported.
        Assert.Contains("already imported", second.Findings[0]);
        Assert.Single(second.Registry.Profiles);
    }

    [Fact]
    public async Task PackageWhosePathsEscapeItsRootIsRefusedAndNothingIsWritten()
    {
        using var fixture = new MemoryPackageFixture();
        // Two extra entries: one climbs out of the root with "..", and the other stays inside but
        // lies outside the accepted roots. Each gives its own finding.
        fixture.WritePackage("escape.solvelia", "p1", "../escape.uai", "notes/outside.uai");

        var preview = await fixture.Service.PreviewPackageAsync("escape.solvelia", fixture.Now);
        var import = await fixture.Service.ImportPackageAsync("escape.solvelia", fixture.Now);

        Assert.False(preview.ReadyForImportApproval);
        Assert.Contains("Package validation blocked: entry path is unsafe.", preview.Findings);
        Assert.Contains("Package validation blocked: entry path is outside the accepted SOLVELIA package root set.", preview.Findings);
        Assert.Equal(Blocked, import.Outcome);
        Assert.Empty(import.Registry.Profiles);
        // The profiles directory is never created, so a blocked import leaves nothing on disk.
        Assert.False(Directory.Exists(fixture.Service.GetProfilesDirectory()));
        Assert.False(File.Exists(Path.Combine(fixture.Service.GetIntakeDirectory(), "..", "escape.uai")));
        // A traversal in the requested package name is refused as well, apart from the entries
        // inside the package.
        Assert.Equal(Blocked, (await fixture.Service.ImportPackageAsync("../../outside.solvelia", fixture.Now)).Outcome);
    }

    [Fact]
    public async Task PackageWithAnUnlistedOrAlteredFileIsRefused()
    {
        using var fixture = new MemoryPackageFixture();
        // This entry is in the archive but not in the manifest, which lists every file the package
        // may hold.
        fixture.WritePackage("extra.solvelia", "p1", ".uai/extra.uai");
        var path = fixture.WritePackage("altered.solvelia", "p2");
        // The persona entry is deleted and created again after the manifest was written. That
        // replaces its bytes whole, so the manifest hash no longer matches.
        using (var archive = ZipFile.Open(path, ZipArchiveMode.Update))
        {
            archive.GetEntry(".uai/persona.uai")!.Delete();
            using var stream = archive.CreateEntry(".uai/persona.uai").Open();
            stream.Write("tampered\n"u8);
        }

        var extra = await fixture.Service.PreviewPackageAsync("extra.solvelia", fixture.Now);
        var altered = await fixture.Service.PreviewPackageAsync("altered.solvelia", fixture.Now);

        Assert.Contains("Package validation blocked: .uai/extra.uai is missing from the closed manifest inventory.", extra.Findings);
        Assert.Contains("Package validation blocked: manifest sha256 of .uai/persona.uai does not match the package file.", altered.Findings);
    }

    [Fact]
    public async Task PackageListingTheMemoryGraphExportAsItsRequirementDeclaresIsReadyForImport()
    {
        using var fixture = new MemoryPackageFixture();
        // The requirement is read from the boundary, so the test follows whatever path and
        // attributes the boundary declares.
        var graph = fixture.Service.GetBoundary().PackageFileRequirements.Single(item => item.Path == ".uai/exports/memory-graph.jsonld");
        fixture.WritePackage("graph.solvelia", "p1", [graph]);

        var preview = await fixture.Service.PreviewPackageAsync("graph.solvelia", fixture.Now);

        Assert.True(preview.ReadyForImportApproval, string.Join(" ", preview.Findings));
    }

    [Fact]
    public async Task ProfileWritesNeedApprovalAndNeverReachProtectedAnchorsOrTheManifest()
    {
        using var fixture = new MemoryPackageFixture();
        var service = fixture.Service;
        await fixture.ImportAsync("p1");

        // Without user approval, saves, snapshots and exports are all blocked.
        Assert.Equal(Blocked, (await service.SaveProfileFileAsync("p1", ".uai/persona.uai", "x", fixture.Now, userApproved: false)).Outcome);
        Assert.Equal(Blocked, (await service.CreateProfileSnapshotAsync("p1", fixture.Now, userApproved: false)).Outcome);
        Assert.Equal(Blocked, (await service.ExportProfilePackageAsync("p1", fixture.Now, userApproved: false)).Outcome);
        // Protected anchors stay locked even when the user approves the write.
        var anchor = await service.SaveProfileFileAsync("p1", ".uai/talisman.uai", "x", fixture.Now, userApproved: true);
        Assert.Contains("File locked: protected governance anchors cannot be changed through the desktop app.", anchor.Findings);
        Assert.Equal(Blocked, (await service.SaveProfileFileAsync("p1", ".uai/manifest.solvelia.json", "{}", fixture.Now, userApproved: true)).Outcome);
        // A path that climbs out of .uai into another profile is refused.
        Assert.Equal(Blocked, (await service.SaveProfileFileAsync("p1", ".uai/../../p2/x.uai", "x", fixture.Now, userApproved: true)).Outcome);
        var files = await service.ListProfileFilesAsync("p1", fixture.Now);
        // Exactly three protected anchors are listed and none of them is editable. This matches
        // the three anchors in the talisman boundary snapshot.
        Assert.Equal(3, files.Count(file => file.ProtectedAnchor && !file.EditAllowed));
        Assert.Contains(files, file => file.RelativePath == ".uai/persona.uai" && file.EditAllowed);
    }
}
