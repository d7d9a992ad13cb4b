using System.Text.Json.Nodes;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Tests.Infrastructure.Models;

public sealed class LocalModelIntakeRefusalTests
{
    [Fact]
    public void Source_roots_outside_ordinary_local_folders_are_refused()
    {
        using var services = new ModelServices();
        // Each path must produce exactly one finding; Single fails if a path trips several checks.
        string Validate(string path) =>
            services.Intake.ValidateSourceRoot(new LocalModelSourceRootValidationRequest { SourceRootPath = path }).Findings.Single();

        // The intake directory is created so the path exists. The refusal must then come from the
        // app-local check, not from a missing folder.
        Directory.CreateDirectory(services.Intake.GetIntakeDirectory());
        Assert.Equal("Source root blocked: the folder is inside GaldeVo app-local storage.", Validate(services.Intake.GetIntakeDirectory()));
        Assert.Equal("Source root blocked: web addresses and network shares are not local model sources.", Validate("https://models.example/library"));
        Assert.Equal("Source root blocked: the folder path must be fully qualified.", Validate("models"));
        Assert.Equal("Source root blocked: the folder does not exist.", Validate(Path.Combine(services.Sources.Path, "missing")));
    }

    [Fact]
    public async Task A_model_without_its_sidecars_is_not_staged_and_waits_in_intake_unprocessed()
    {
        using var services = new ModelServices();
        var folder = Path.Combine(services.Sources.Path, "bare");
        // Only the model file is written, without its .license.json and .inventory.json sidecars.
        ModelServices.WriteGguf(Path.Combine(folder, "bare.gguf"), "bare");
        // A file dropped straight into intake bypasses staging and still lacks sidecars.
        ModelServices.WriteGguf(Path.Combine(services.Intake.GetIntakeDirectory(), "dropped.gguf"), "dropped");

        var stage = await services.StageAsync(folder, "bare", "bare.gguf");
        var process = await services.Intake.ProcessIntakeAsync(ModelServices.Now);

        Assert.Equal(LocalModelFolderIntakeStageOutcome.Blocked, stage.Outcome);
        Assert.Contains("Folder stage blocked: the selected artifact needs its .license.json and .inventory.json sidecars.", stage.Findings);
        // Processing records the dropped file as needing sidecars and leaves it in place, neither
        // stored nor deleted.
        Assert.Equal(LocalModelIntakeDispositionKind.NeedsSidecar, process.GetCurrentRunLedgerRecord()!.Candidates.Single().Disposition);
        Assert.Empty(process.Registry.Entries);
        Assert.True(File.Exists(Path.Combine(services.Intake.GetIntakeDirectory(), "dropped.gguf")));
    }

    [Fact]
    public async Task A_gguf_of_an_architecture_the_managed_runtime_lacks_is_blocked_before_verification()
    {
        using var services = new ModelServices();
        Directory.CreateDirectory(services.Intake.GetIntakeDirectory());
        // Only the architecture key is written; an unsupported architecture is refused at scan
        // time, before any hash check.
        new SOLVELIA.LmRuntime.Tests.TestGgufWriter().Add("general.architecture", "qwen2").Save(Path.Combine(services.Intake.GetIntakeDirectory(), "other.gguf"));

        var candidate = (await services.Intake.ScanAsync(ModelServices.Now)).Candidates.Single();

        Assert.Equal(LocalModelIntakeDecision.Blocked, candidate.Decision);
        Assert.StartsWith("GGUF runtime compatibility blocked: architecture 'qwen2'", candidate.Findings.Single(), StringComparison.Ordinal);
    }

    [Fact]
    public async Task Sidecars_that_do_not_vouch_for_the_artifact_block_verification_and_activation()
    {
        using var services = new ModelServices();
        var folder = await services.WritePackageAsync("alpha", "alpha");
        var inventoryPath = Path.Combine(folder, "alpha.gguf.inventory.json");
        var inventory = JsonNode.Parse(File.ReadAllText(inventoryPath))!;
        // Two separate faults, a foreign hash and a network requirement, must each produce their
        // own verification finding.
        inventory["sha256"] = new string('b', 64);
        inventory["requiresNetwork"] = true;
        File.WriteAllText(inventoryPath, inventory.ToJsonString());
        // Staging refuses the edited sidecars, which is why the files are copied by hand below.
        Assert.Equal(LocalModelFolderIntakeStageOutcome.Blocked, (await services.StageAsync(folder, "alpha", "alpha.gguf")).Outcome);
        // The folder review refuses the sidecar contents, so the package is copied in by hand.
        Directory.CreateDirectory(Path.Combine(services.Intake.GetIntakeDirectory(), "alpha"));
        foreach (var file in Directory.GetFiles(folder))
        {
            File.Copy(file, Path.Combine(services.Intake.GetIntakeDirectory(), "alpha", Path.GetFileName(file)));
        }

        // Processing still registers the entry, but with a blocked status, so activation can be
        // tried and refused.
        var entry = (await services.Intake.ProcessIntakeAsync(ModelServices.Now)).Registry.Entries.Single();
        var activation = await services.Intake.ActivateAsync(entry.EntryId, ModelServices.Now);

        Assert.Equal(LocalModelRegistryStatus.VerificationBlocked, entry.Status);
        Assert.Contains("Verification blocked: artifact SHA-256 does not match the intake candidate and inventory sidecar.", entry.Findings);
        Assert.Contains("Verification blocked: inventory sidecar declares a runtime, network, provider API, telemetry, command, Python, or conversion requirement.", entry.Findings);
        Assert.Equal(LocalModelLifecycleOutcome.Blocked, activation.Outcome);
        // Files that fail verification stay in intake.
        Assert.True(File.Exists(Path.Combine(services.Intake.GetIntakeDirectory(), "alpha", "alpha.gguf")));
    }

    [Fact]
    public async Task A_stored_snapshot_changed_on_disk_cannot_be_activated_and_repair_marks_it()
    {
        using var services = new ModelServices();
        var folder = await services.WritePackageAsync("alpha", "alpha");
        await services.StageAsync(folder, "alpha", "alpha.gguf");
        var entry = (await services.Intake.ProcessIntakeAsync(ModelServices.Now)).Registry.Entries.Single();
        // Appending changes the stored bytes after verification, so the registry hash no longer
        // matches.
        File.AppendAllText(Path.Combine(services.Intake.GetContentStoreDirectory(), entry.StoredArtifactRelativePath), "tampered");

        var activation = await services.Intake.ActivateAsync(entry.EntryId, ModelServices.Now);
        // Activation only reports the mismatch; repair is what records RepairNeeded and withdraws
        // activation.
        var repair = await services.Intake.RepairRegistryAsync(ModelServices.Now);

        Assert.Equal(LocalModelLifecycleOutcome.Blocked, activation.Outcome);
        Assert.Contains("Repair needed: stored artifact SHA-256 does not match registry.", activation.Findings);
        Assert.Equal(LocalModelRegistryStatus.RepairNeeded, repair.Registry.Entries.Single().Status);
        Assert.False(repair.Registry.Entries.Single().ActivationAllowed);
    }
}
