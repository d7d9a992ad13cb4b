using System.Globalization;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Browses the model hub's public metadata: a model search filtered to GGUF, then each model's
/// file list with LFS SHA-256 and byte counts. Every matching file becomes a candidate with its
/// managed-runtime compatibility, hardware fit and a catalog entry; only ready candidates enter
/// the returned catalog. No prompt, credential or inference call leaves the machine.
/// </summary>
public sealed class LocalModelHubCatalogService : ILocalModelHubCatalogService
{
    private const int SearchLimit = 20;
    private static readonly HttpClient SharedHttpClient = new();
    private readonly ILocalModelHardwareFitService hardwareFitService;
    private readonly ILocalModelStoragePathService storagePaths;
    private readonly HttpClient httpClient;
    private readonly LocalModelHubCatalogBoundary boundary;

    /// <param name="boundary">Hub boundary; its HubBaseUri names the hub (the public hub when none is given).</param>
    public LocalModelHubCatalogService(
        ILocalModelHardwareFitService hardwareFitService,
        ILocalModelStoragePathService storagePaths,
        HttpClient? httpClient = null,
        LocalModelHubCatalogBoundary? boundary = null)
    {
        this.hardwareFitService = hardwareFitService;
        this.storagePaths = storagePaths;
        this.httpClient = httpClient ?? SharedHttpClient;
        this.boundary = boundary ?? new LocalModelHubCatalogBoundary();
    }

    public LocalModelHubCatalogBoundary GetBoundary() => boundary;

    public async Task<LocalModelHubCatalogSearchResult> SearchAsync(
        LocalModelHubCatalogSearchRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var apiBase = boundary.HubBaseUri.TrimEnd('/') + boundary.ModelSearchApiPath;
        var searchUri = string.Create(
            CultureInfo.InvariantCulture,
            $"{apiBase}?search={Uri.EscapeDataString(request.Query.Trim())}&filter={Uri.EscapeDataString(boundary.HubModelFilter)}&sort=downloads&direction=-1&limit={SearchLimit}");
        var result = new LocalModelHubCatalogSearchResult { GeneratedUtc = generatedUtc, Boundary = boundary, SearchUri = searchUri, RuntimeExecutionAllowed = false };
        var candidates = new List<LocalModelHubCatalogCandidate>();
        try
        {
            using var models = await GetJsonAsync(searchUri, cancellationToken).ConfigureAwait(false);
            foreach (var model in models.RootElement.EnumerateArray())
            {
                var repositoryId = LocalModelSidecarEvidence.ReadStringProperty(model, "id", "modelId");
                if (repositoryId.Length == 0)
                {
                    continue;
                }

                using var detail = await GetJsonAsync($"{apiBase}/{EscapePath(repositoryId)}?blobs=true", cancellationToken).ConfigureAwait(false);
                candidates.AddRange(CreateCandidates(repositoryId, LocalModelSidecarEvidence.ReadInt64Property(model, "downloads"), detail.RootElement));
            }
        }
        catch (Exception exception) when (exception is HttpRequestException or JsonException or InvalidOperationException ||
            (exception is TaskCanceledException && !cancellationToken.IsCancellationRequested))
        {
            return result with { Findings = [boundary.RequiredForStatement, $"Hub browse blocked: the hub metadata could not be read ({exception.GetType().Name})."] };
        }

        var ready = candidates.Where(candidate => candidate.CatalogReady).ToList();
        return result with
        {
            Candidates = candidates,
            Catalog = new LocalModelCatalogDocument { UpdatedUtc = generatedUtc, Entries = ready.Select(candidate => candidate.CatalogEntry).ToList() },
            Findings =
            [
                boundary.RequiredForStatement,
                string.Create(CultureInfo.InvariantCulture, $"Hub browse found {candidates.Count} {boundary.AcceptedFileExtension} file(s); {ready.Count} ready for owner-approved download.")
            ]
        };
    }

    private IEnumerable<LocalModelHubCatalogCandidate> CreateCandidates(string repositoryId, long downloads, JsonElement detail)
    {
        var revision = LocalModelSidecarEvidence.ReadStringProperty(detail, "sha");
        var licenseId = LocalModelSidecarEvidence.TryGetProperty(detail, "cardData", out var cardData)
            ? LocalModelSidecarEvidence.ReadStringProperty(cardData, "license")
            : string.Empty;
        if (licenseId.Length == 0 && LocalModelSidecarEvidence.TryGetProperty(detail, "tags", out var tags) && tags.ValueKind == JsonValueKind.Array)
        {
            licenseId = tags.EnumerateArray()
                .Select(tag => tag.ValueKind == JsonValueKind.String ? tag.GetString() ?? string.Empty : string.Empty)
                .FirstOrDefault(tag => tag.StartsWith("license:", StringComparison.OrdinalIgnoreCase))?["license:".Length..] ?? string.Empty;
        }

        if (!LocalModelSidecarEvidence.TryGetProperty(detail, "siblings", out var siblings) || siblings.ValueKind != JsonValueKind.Array)
        {
            yield break;
        }

        foreach (var sibling in siblings.EnumerateArray())
        {
            var hubFilePath = LocalModelSidecarEvidence.ReadStringProperty(sibling, "rfilename");
            if (!hubFilePath.EndsWith(boundary.AcceptedFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var hasLfs = LocalModelSidecarEvidence.TryGetProperty(sibling, "lfs", out var lfs);
            var sha256 = hasLfs ? LocalModelSidecarEvidence.ReadStringProperty(lfs, "sha256", "oid").ToLowerInvariant() : string.Empty;
            var sizeBytes = hasLfs ? LocalModelSidecarEvidence.ReadInt64Property(lfs, "size") : 0;
            sizeBytes = sizeBytes > 0 ? sizeBytes : LocalModelSidecarEvidence.ReadInt64Property(sibling, "size");
            yield return CreateCandidate(repositoryId, revision, hubFilePath, sha256, sizeBytes, licenseId, downloads);
        }
    }

    private LocalModelHubCatalogCandidate CreateCandidate(string repositoryId, string revision, string hubFilePath, string sha256, long sizeBytes, string licenseId, long downloads)
    {
        var compatibility = LocalModelHubManagedRuntimeCompatibilityPolicy.Evaluate(repositoryId, hubFilePath, sizeBytes);
        var fit = hardwareFitService.EvaluateFit(
            new LocalModelHardwareRequirements { RequiredMemoryBytes = sizeBytes, RequiredDiskBytes = sizeBytes, ExpectedArtifactSizeBytes = sizeBytes },
            storagePaths.GetDownloadStageDirectory());
        var localUseAllowed = licenseId.Length > 0;
        var summary = LocalModelHubCatalogCandidateSelectionSummary.Create(licenseId, sha256, sizeBytes, fit.HardwareFitStatus, compatibility, localUseAllowed);
        var findings = new List<string>(compatibility.Findings);
        findings.AddRange(fit.Findings);
        if (revision.Length == 0)
        {
            findings.Add("Hub candidate blocked: the hub did not report a pinned revision.");
        }

        var catalogReady = summary.ReadyForLocalDownload && fit.IsAccepted && revision.Length > 0;
        var fileName = Path.GetFileName(hubFilePath);
        var sourceUri = $"{boundary.HubBaseUri.TrimEnd('/')}/{EscapePath(repositoryId)}/resolve/{Uri.EscapeDataString(revision)}/{EscapePath(hubFilePath)}";
        return new LocalModelHubCatalogCandidate
        {
            RepositoryId = repositoryId,
            Revision = revision,
            HubFilePath = hubFilePath,
            CatalogFileName = fileName,
            SourceUri = sourceUri,
            Sha256 = sha256,
            SizeBytes = sizeBytes,
            LicenseId = licenseId,
            RepositoryDownloads = downloads,
            HardwareFit = fit.HardwareFitStatus,
            ManagedRuntimeCompatibility = compatibility,
            SelectionSummary = summary,
            CatalogReady = catalogReady,
            CatalogEntry = new LocalModelCatalogEntry
            {
                EntryId = "hub:" + repositoryId + "/" + hubFilePath,
                DisplayName = repositoryId + " / " + fileName,
                SourceUri = sourceUri,
                FileName = fileName,
                Format = boundary.AcceptedFileExtension.TrimStart('.'),
                Sha256 = sha256,
                SizeBytes = sizeBytes,
                LicenseId = licenseId,
                Revision = revision,
                HardwareFit = fit.HardwareFitStatus,
                RequiredMemoryBytes = sizeBytes,
                RequiredDiskBytes = sizeBytes,
                LocalUseAllowed = localUseAllowed,
                SelectionSummary = summary,
                Notes = "Model hub metadata; owner approval is required before download."
            },
            Findings = findings
        };
    }

    private async Task<JsonDocument> GetJsonAsync(string uri, CancellationToken cancellationToken)
    {
        using var response = await httpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        return await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);
    }

    private static string EscapePath(string path) =>
        string.Join('/', path.Split('/').Select(Uri.EscapeDataString));
}
