using System.Security.Cryptography;
using System.Text.Json.Nodes;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Services;

namespace GaldeVo.Connect.Tests.Infrastructure.Dogfood;

/// <summary>
/// The UI dogfood prompt bundle service composed as the infrastructure registration composes it:
/// the shell catalog, the system clock, the app-data path provider and the physical file system.
/// </summary>
public sealed class PromptBundleTests : IDisposable
{
    private readonly TempAppData appData = new();
    private readonly LocalUiDogfoodPromptBundleService service;

    public PromptBundleTests()
    {
        service = new LocalUiDogfoodPromptBundleService(new UiShellCatalogService(), appData.Clock, appData.PathProvider, appData.FileSystem);
    }

    public void Dispose() => appData.Dispose();

    [Fact]
    public async Task FullBundleIsReadyAndExportedToAppData()
    {
        var bundle = service.BuildFullPromptBundle();

        Assert.All(bundle.PromptReadinessChecks, check => Assert.True(check.Passed, check.CheckKey + ": " + check.Detail));
        Assert.True(bundle.IsReadyForFullSuiteRun);
        var export = await service.ExportPromptBundleAsync(bundle);
        Assert.StartsWith(appData.PathProvider.GetRootDirectory(), export.BundlePath, StringComparison.Ordinal);
        var bytes = await File.ReadAllBytesAsync(export.BundlePath);
        Assert.Equal(export.BundleSha256, Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant());
    }

    [Fact]
    public async Task ReturnedReportBecomesResultsFixQueueAndHandoff()
    {
        var bundle = service.BuildFullPromptBundle(3);
        var lines = bundle.PromptQueue.Select(prompt => JsonNode.Parse(prompt.StructuredResponseTemplateJson)!).ToList();
        lines[1]["clarityPass"] = false;
        lines[1]["clarityIssues"] = "The page title does not say what the page is for.";
        var reportPath = await WriteReportAsync(bundle, lines.Select(line => line.ToJsonString()));

        var run = await service.ImportPromptReportAsync(bundle, reportPath);

        Assert.Equal("report-import", run.RunKind);
        Assert.Equal(3, run.PromptCount);
        Assert.Equal(2, run.ClarityPassedCount);
        var fix = Assert.Single(run.FixQueue);
        Assert.Equal((bundle.PromptQueue[1].PromptId, "clarity"), (fix.PromptId, fix.ResultLane));
        Assert.Contains(run.ResultIntakeChecks, check => check.CheckKey == "result-binding" && check.Passed);
        Assert.True(File.Exists(run.FixHandoffPath) && File.Exists(run.ResultJsonPath) && File.Exists(run.CodexIntakePacketPath));
    }

    [Fact]
    public async Task PreviewRunReportImportsAsTheSameResults()
    {
        var bundle = service.BuildFullPromptBundle(4);
        var preview = await service.RunPromptBundleAsync(bundle);

        var imported = await service.ImportPromptReportAsync(bundle, preview.ReportPath);

        Assert.Equal(preview.PromptResults.Select(result => result.CompactResult), imported.PromptResults.Select(result => result.CompactResult));
        Assert.All(imported.PromptResults, result => Assert.Equal("preview-report", result.RunKind));
        Assert.Equal(preview.FixItemCount, imported.FixItemCount);
    }

    [Theory]
    [InlineData("not json")]
    [InlineData("missing-lane")]
    [InlineData("failed-lane-says-none")]
    [InlineData("signal-both-observed-and-missing")]
    public async Task MalformedReportIsRefused(string fault)
    {
        var bundle = service.BuildFullPromptBundle(1);
        var prompt = bundle.PromptQueue[0];
        var line = JsonNode.Parse(prompt.StructuredResponseTemplateJson)!.AsObject();
        switch (fault)
        {
            case "missing-lane":
                line.Remove("easyToDoIssues");
                break;
            case "failed-lane-says-none":
                line["easyToFindPass"] = false;
                line["easyToFindIssues"] = "N/A.";
                break;
            case "signal-both-observed-and-missing":
                line["missingUiSignals"] = new JsonArray(prompt.ExpectedUiSignals[0]);
                break;
        }

        var reportPath = await WriteReportAsync(bundle, [fault == "not json" ? "promptId: " + prompt.PromptId : line.ToJsonString()]);

        await Assert.ThrowsAsync<FormatException>(() => service.ImportPromptReportAsync(bundle, reportPath));
    }

    [Fact]
    public async Task ReportOutsideAppDataIsRefused()
    {
        var bundle = service.BuildFullPromptBundle(1);
        var outside = Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N") + ".txt");
        await File.WriteAllTextAsync(outside, bundle.PromptQueue[0].StructuredResponseTemplateJson);
        try
        {
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => service.ImportPromptReportAsync(bundle, outside));
        }
        finally
        {
            File.Delete(outside);
        }
    }

    private async Task<string> WriteReportAsync(LocalUiDogfoodPromptBundleSnapshot bundle, IEnumerable<string> lines)
    {
        var directory = Path.Combine(appData.PathProvider.GetRootDirectory(), "UxDogfood", "PromptReports");
        Directory.CreateDirectory(directory);
        var path = Path.Combine(directory, bundle.ResultReportFileName);
        await File.WriteAllLinesAsync(path, lines);
        return path;
    }
}
