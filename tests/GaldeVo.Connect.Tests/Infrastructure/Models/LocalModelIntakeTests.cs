using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Tests.Infrastructure.Models;

public sealed class LocalModelIntakeTests
{
    [Fact]
    public async Task Source_folders_are_discovered_staged_processed_into_the_registry_then_activated_rolled_back_and_uninstalled()
    {
        using var services = new ModelServices();
        var intake = services.Intake;
        var folderA = await services.WritePackageAsync("alpha", "alpha");
        var folderB = await services.WritePackageAsync("beta", "beta");

        var discovery = await intake.DiscoverSourceFoldersAsync(new LocalModelSourceFolderDiscoveryRequest { SourceRootPath = services.Sources.Path }, ModelServices.Now);
        Assert.Equal(2, discovery.ReadyForStageCount);
        Assert.Equal(LocalModelFolderIntakeStageOutcome.Staged, (await services.StageAsync(folderA, "alpha", "alpha.gguf")).Outcome);
        Assert.Equal(LocalModelFolderIntakeStageOutcome.Staged, (await services.StageAsync(folderB, "beta", "beta.gguf")).Outcome);
        Assert.Equal(2, (await intake.ScanAsync(ModelServices.Now)).ReadyForVerificationCount);

        var process = await intake.ProcessIntakeAsync(ModelServices.Now);
        Assert.Equal(2, process.StoredCount);
        // Six cleaned files are two packages of three files each: the model plus its license and
        // inventory sidecars.
        Assert.Equal(6, process.CleanedIntakeFileCount);
        Assert.True(process.GetCurrentRunReceiptEvidence().IntakeRunRecorded);
        var alpha = process.Registry.Entries.Single(entry => entry.Name == "alpha.gguf");
        var beta = process.Registry.Entries.Single(entry => entry.Name == "beta.gguf");
        Assert.True(File.Exists(Path.Combine(intake.GetContentStoreDirectory(), alpha.StoredArtifactRelativePath)));
        Assert.Equal(2, (await services.Database.LoadSnapshotAsync()).VerifiedStoredCount);

        Assert.Equal(LocalModelLifecycleOutcome.Succeeded, (await intake.ActivateAsync(alpha.EntryId, ModelServices.Now)).Outcome);
        Assert.Equal(LocalModelLifecycleOutcome.Succeeded, (await intake.ActivateAsync(beta.EntryId, ModelServices.Now)).Outcome);
        // Rollback returns to the entry that was active before the last activation, here alpha.
        var rollback = await intake.RollbackActivationAsync(ModelServices.Now);
        Assert.Equal(LocalModelLifecycleOutcome.Succeeded, rollback.Outcome);
        Assert.Equal(alpha.EntryId, rollback.Registry.ActiveEntryId);

        var uninstall = await intake.UninstallAsync(alpha.EntryId, ModelServices.Now);
        Assert.Equal(LocalModelRegistryStatus.Tombstoned, uninstall.Entry!.Status);
        // Uninstalling the active entry also clears the active entry id.
        Assert.Equal(string.Empty, (await intake.LoadRegistryAsync()).ActiveEntryId);
        var collected = await intake.GarbageCollectAsync(ModelServices.Now);
        // Content paths are named by SHA-256: the tombstoned alpha is collected, and beta, still
        // registered, is kept.
        Assert.Equal([alpha.Sha256], collected.GarbageCollectedContentPaths);
        Assert.Equal([beta.Sha256], collected.GarbageCollectionRetainedContentPaths);
    }
}
