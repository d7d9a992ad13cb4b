using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Stubs.ModelHub;
using GaldeVo.Connect.Tests.Core;
using Microsoft.AspNetCore.Builder;

namespace GaldeVo.Connect.Tests.Infrastructure.Models;

/// <summary>
/// The hub client and catalog download against the model hub stand-in on 127.0.0.1; the catalog
/// boundary opts into http and localhost, which the default boundary refuses.
/// </summary>
public sealed class LocalModelHubTests : IAsyncLifetime
{
    private readonly TempFolder hubFolder = new();
    private readonly ModelServices services = new();
    private readonly HttpClient httpClient = new();
    private WebApplication hub = null!;

    public Task InitializeAsync()
    {
        var repository = Path.Combine(hubFolder.Path, "galdevo", "tiny-llama-gguf");
        ModelServices.WriteGguf(Path.Combine(repository, "tiny-llama.Q8_0.gguf"), "tiny-llama");
        // The license id comes from the README front matter.
        File.WriteAllText(Path.Combine(repository, "README.md"), "---\nlicense: apache-2.0\n---\n");
        // Port 0 lets the OS pick a free port; hub.Urls then reports the bound address that Search
        // uses.
        hub = ModelHubServer.Start("http://127.0.0.1:0", hubFolder.Path);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The hub is stopped before the folder it serves is deleted.
    /// </summary>
    public async Task DisposeAsync()
    {
        await hub.DisposeAsync();
        httpClient.Dispose();
        services.Dispose();
        hubFolder.Dispose();
    }

    [Fact]
    public async Task Hub_search_finds_the_gguf_and_its_download_is_checksum_verified_into_intake()
    {
        var candidate = Assert.Single((await Search("llama")).Candidates);
        var artifact = Directory.GetFiles(hubFolder.Path, "*.gguf", SearchOption.AllDirectories).Single();
        // The catalog SHA-256 is the lowercase hex hash of the file bytes served.
        Assert.Equal(Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(artifact))).ToLowerInvariant(), candidate.Sha256);
        Assert.Equal("apache-2.0", candidate.LicenseId);

        var download = await Download(LocalModelDownloadRequestFactory.FromCatalogEntry(candidate.CatalogEntry, userApprovedDownload: true));

        Assert.Equal(LocalModelDownloadOutcome.Completed, download.Outcome);
        Assert.Equal(candidate.Sha256, download.Sha256);
        // A completed download is also run through intake processing, which stores exactly one
        // artifact.
        Assert.Equal(1, download.IntakeProcessingEvidence.StoredCount);
        Assert.Contains(download.IntakeProcessingResult!.Registry.Entries, entry => entry.Sha256 == candidate.Sha256 && entry.Status == LocalModelRegistryStatus.VerifiedStored);
    }

    [Fact]
    public async Task A_download_whose_bytes_do_not_hash_to_the_catalog_sha256_is_removed_and_never_reaches_intake()
    {
        var candidate = Assert.Single((await Search("tiny")).Candidates);
        // The hash is well formed but wrong, so the request passes the policy and the mismatch
        // shows only after the bytes are staged.
        var request = LocalModelDownloadRequestFactory.FromCatalogEntry(candidate.CatalogEntry, userApprovedDownload: true) with { ExpectedSha256 = new string('0', 64) };

        var download = await Download(request);

        Assert.Equal(LocalModelDownloadOutcome.Blocked, download.Outcome);
        Assert.Contains("Download blocked: staged SHA-256 did not match the catalog SHA-256.", download.Findings);
        // The partial download is deleted when the hash fails, and intake stays empty.
        Assert.False(File.Exists(download.PartialPath));
        Assert.Empty((await services.Intake.ScanAsync(ModelServices.Now)).Candidates);
    }

    private Task<LocalModelHubCatalogSearchResult> Search(string query) =>
        new LocalModelHubCatalogService(services.HardwareFit, services.Storage, httpClient, new LocalModelHubCatalogBoundary { HubBaseUri = hub.Urls.Single() })
            .SearchAsync(new LocalModelHubCatalogSearchRequest { Query = query }, ModelServices.Now);

    private Task<LocalModelDownloadResult> Download(LocalModelDownloadRequest request) =>
        new LocalModelCatalogDownloadService(
                services.AppData.FileSystem,
                services.Storage,
                services.Intake,
                services.HardwareFit,
                services.Policy,
                httpClient,
                new LocalModelCatalogBoundary { AllowedSourceSchemes = ["https", "http"], LocalhostDownloadsAllowed = true })
            .DownloadToIntakeAsync(request, ModelServices.Now);
}
