using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Tests.Infrastructure.Models;

public sealed class LocalModelPolicyTests
{
    /// <summary>
    /// This baseline request passes every check of the default boundary; each refusal case changes
    /// one field.
    /// </summary>
    private static readonly LocalModelDownloadRequest Request = new()
    {
        CatalogEntryId = "hub:galdevo/tiny/tiny.gguf",
        SourceUri = "https://models.example/galdevo/tiny/resolve/abc/tiny.gguf",
        FileName = "tiny.gguf",
        Format = "gguf",
        ExpectedSha256 = new string('a', 64),
        SizeBytes = 1024,
        LicenseId = "MIT",
        Revision = "abc",
        UserApprovedDownload = true,
        LocalUseAllowed = true
    };

    [Fact]
    public void Hardware_fit_compares_requirements_with_the_local_profile()
    {
        using var services = new ModelServices();
        var directory = services.Sources.Path;

        var fits = services.HardwareFit.EvaluateFit(new LocalModelHardwareRequirements { RequiredCpuThreads = 1, RequiredMemoryBytes = 1024, ExpectedArtifactSizeBytes = 1024 }, directory);
        // Each unmet requirement gives its own blocked finding, one for CPU threads and one for
        // GPU memory, so two in all.
        var tooBig = services.HardwareFit.EvaluateFit(new LocalModelHardwareRequirements { RequiredCpuThreads = Environment.ProcessorCount + 1, RequiredGpuMemoryBytes = 1 }, directory);

        Assert.True(fits.IsAccepted);
        Assert.Equal("compatible", fits.HardwareFitStatus);
        Assert.Equal(Environment.ProcessorCount, fits.Profile.CpuThreads);
        Assert.True(fits.Profile.AvailableDiskBytes > 0);
        Assert.Equal("blocked", tooBig.HardwareFitStatus);
        Assert.Equal(2, tooBig.Findings.Count(finding => finding.StartsWith("Hardware fit blocked:", StringComparison.Ordinal)));
    }

    [Fact]
    public void A_complete_approved_https_download_is_allowed()
    {
        using var services = new ModelServices();
        Assert.True(services.Policy.EvaluateCatalogDownloadRequest(Request, new LocalModelCatalogBoundary()).IsAllowed);
    }

    [Theory]
    [InlineData("unapproved", "Download blocked: user approval is required before downloading model bytes.")]
    [InlineData("localhost", "Download blocked: localhost downloads are not allowed by the catalog boundary.")]
    [InlineData("private", "Download blocked: private network downloads are not allowed by the catalog boundary.")]
    [InlineData("scheme", "Download blocked: source URI scheme is not allowed by the catalog boundary.")]
    [InlineData("path", "Download blocked: file name must be one plain file name whose extension matches the format.")]
    [InlineData("hash", "Download blocked: catalog entry must declare a 64-character hex SHA-256.")]
    public void Catalog_downloads_the_boundary_does_not_allow_are_refused(string change, string finding)
    {
        using var services = new ModelServices();
        var request = change switch
        {
            "unapproved" => Request with { UserApprovedDownload = false },
            "localhost" => Request with { SourceUri = "https://127.0.0.1/tiny.gguf" },
            "private" => Request with { SourceUri = "https://192.168.1.5/tiny.gguf" },
            "scheme" => Request with { SourceUri = "ftp://models.example/tiny.gguf" },
            "path" => Request with { FileName = "../tiny.gguf" },
            _ => Request with { ExpectedSha256 = "abc" }
        };

        var decision = services.Policy.EvaluateCatalogDownloadRequest(request, new LocalModelCatalogBoundary());

        Assert.False(decision.IsAllowed);
        Assert.Contains(finding, decision.Findings);
    }

    [Fact]
    public async Task Activation_and_runtime_readiness_follow_the_registry_entry()
    {
        using var services = new ModelServices();
        var folder = await services.WritePackageAsync("alpha", "alpha");
        await services.StageAsync(folder, "alpha", "alpha.gguf");
        var stored = (await services.Intake.ProcessIntakeAsync(ModelServices.Now)).Registry.Entries.Single();
        // The active copy exists only in memory; the registry is not changed.
        var active = stored with { Status = LocalModelRegistryStatus.Active };

        Assert.True(services.Policy.EvaluateActivationSelection(stored).IsAllowed);
        Assert.False(services.Policy.EvaluateActivationSelection(stored with { Status = LocalModelRegistryStatus.VerificationBlocked }).IsAllowed);
        // An entry that already claims runtime execution is refused for activation.
        Assert.False(services.Policy.EvaluateActivationSelection(stored with { RuntimeExecutionAllowed = true }).IsAllowed);
        Assert.True(services.Policy.EvaluateRuntimeReadinessEntry(active, LocalModelRuntimeKind.GgufChatInstruct, "galdevo.runtime.gguf.chat-instruct.v1", new LocalModelRuntimeBoundary()).IsAllowed);
        // A stored entry is not ready for the runtime until it is active.
        Assert.False(services.Policy.EvaluateRuntimeReadinessEntry(stored, LocalModelRuntimeKind.GgufChatInstruct, "galdevo.runtime.gguf.chat-instruct.v1", new LocalModelRuntimeBoundary()).IsAllowed);
        // The runtime kind must match the runtime id asked for.
        Assert.False(services.Policy.EvaluateRuntimeReadinessEntry(active, LocalModelRuntimeKind.OnnxPortableInference, "galdevo.runtime.gguf.chat-instruct.v1", new LocalModelRuntimeBoundary()).IsAllowed);
    }
}
