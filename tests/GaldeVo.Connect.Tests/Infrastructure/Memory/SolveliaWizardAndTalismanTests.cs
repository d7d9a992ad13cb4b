using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Services;

namespace GaldeVo.Connect.Tests.Infrastructure.Memory;

public sealed class SolveliaWizardAndTalismanTests
{
    [Fact]
    public async Task WizardExportIsStagedIntoIntakeAndPreviewedWhenCaptured()
    {
        using var fixture = new MemoryPackageFixture();
        var capture = new SolveliaWizardExportCaptureService(fixture.Service, fixture.AppData.FileSystem);

        // Only the file name of the downloaded path is kept; the target always lies in the intake
        // directory.
        var prepared = capture.PrepareCapture(@"C:\Users\owner\Downloads\wizard.solvelia", fixture.Now);
        Assert.Equal(SolveliaMemoryPackageOutcome.Success, prepared.Outcome);
        Assert.Equal(Path.Combine(fixture.Service.GetIntakeDirectory(), "wizard.solvelia"), prepared.TargetPath);
        // This stands in for the wizard saving its export under the prepared name.
        fixture.WritePackage(prepared.FileName, "wizard-profile");
        var completed = await capture.CompleteCaptureAsync(prepared.TargetPath, fixture.Now);

        Assert.True(completed.ExportCaptured && completed.ReadyForImportApproval && completed.Preview!.ReadyForImportApproval);
        // The capture hash is SHA-256 in hex, which is 64 characters.
        Assert.Equal(64, completed.CapturedSha256.Length);
        // Once wizard.solvelia exists in intake, a new capture gets a "wizard-" name instead of
        // overwriting it.
        Assert.StartsWith("wizard-", capture.PrepareCapture("wizard.solvelia", fixture.Now).FileName);
    }

    [Fact]
    public async Task WizardCaptureRefusesNonPackageDownloadsAndFilesOutsideIntake()
    {
        using var fixture = new MemoryPackageFixture();
        var capture = new SolveliaWizardExportCaptureService(fixture.Service, fixture.AppData.FileSystem);
        var outside = Path.Combine(fixture.AppData.PathProvider.GetRootDirectory(), "outside.solvelia");
        File.WriteAllText(outside, "x");

        Assert.Equal(SolveliaMemoryPackageOutcome.Blocked, capture.PrepareCapture("export.zip", fixture.Now).Outcome);
        // An empty path yields no target path at all.
        Assert.Equal(string.Empty, capture.PrepareCapture("", fixture.Now).TargetPath);
        // A file outside intake is not captured, even when it has the package extension.
        Assert.False((await capture.CompleteCaptureAsync(outside, fixture.Now)).ExportCaptured);
    }

    [Fact]
    public async Task TalismanBoundarySnapshotIsWrittenOnlyToItsLocalFileAndClaimsNoAuthority()
    {
        using var appData = new TempAppData();
        var service = new SolveliaTalismanClientBoundaryService(appData.PathProvider, appData.FileSystem, appData.AuditLog);

        var snapshot = await service.WriteLocalSnapshotAsync(appData.Clock.UtcNow());

        Assert.Equal(appData.PathProvider.GetFilePath("solvelia-talisman-client-boundary.local.json"), snapshot.LocalEvidencePath);
        Assert.True(File.Exists(snapshot.LocalEvidencePath));
        // There are three anchors, and neither the desktop app nor the runtime may write any of
        // them.
        Assert.Equal(3, snapshot.ProtectedAnchors.Count(anchor => !anchor.DesktopDirectMutationAllowed && !anchor.RuntimeWriteAllowed));
        Assert.False(snapshot.DesktopRunsHubSync || snapshot.DesktopConnectsToMySql || snapshot.DesktopMutatesProtectedAnchors || snapshot.DesktopExecutesCommands);
    }
}
