// Stand-in for the public model hub that LocalModelHubCatalogService browses and the catalog
// download fetches from: a model search, each model's file list with LFS SHA-256 and byte counts,
// and file downloads (with byte ranges), served from one local folder laid out as
// <owner>/<name>/<files>. A model's license is the "license:" line of its README.md; its revision
// is a SHA-1 over its file names and hashes, so it changes when a file does.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace GaldeVo.Connect.Stubs.ModelHub;

public static class ModelHubServer
{
    /// <summary>
    /// Starts the hub on the given URL (port 0 picks a free port; read it back from Urls).
    /// </summary>
    public static WebApplication Start(string url, string modelsDirectory)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        var root = Path.GetFullPath(modelsDirectory);
        var downloads = new ConcurrentDictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        app.MapGet("/api/models", (string? search, string? filter, int? limit) =>
            Results.Json(ListModels(root)
                .Where(model => string.IsNullOrEmpty(search) || model.Id.Contains(search, StringComparison.OrdinalIgnoreCase))
                .Where(model => string.IsNullOrEmpty(filter) || model.Tags.Contains(filter, StringComparer.OrdinalIgnoreCase))
                .OrderByDescending(model => downloads.GetValueOrDefault(model.Id))
                .Take(Math.Clamp(limit ?? 20, 1, 100))
                .Select(model => new { id = model.Id, modelId = model.Id, downloads = downloads.GetValueOrDefault(model.Id) })));

        app.MapGet("/api/models/{owner}/{name}", (string owner, string name) =>
        {
            var model = ListModels(root).FirstOrDefault(item => item.Id.Equals(owner + "/" + name, StringComparison.OrdinalIgnoreCase));
            if (model is null)
            {
                return Results.NotFound();
            }

            var files = model.Files.Select(file => new { rfilename = file.Path, size = file.Size, lfs = new { sha256 = file.Sha256, size = file.Size } }).ToList();
            return Results.Json(new
            {
                sha = Revision(model),
                tags = model.Tags,
                cardData = new { license = model.License },
                siblings = files
            });
        });

        app.MapGet("/{owner}/{name}/resolve/{revision}/{**path}", (string owner, string name, string revision, string path) =>
        {
            var model = ListModels(root).FirstOrDefault(item => item.Id.Equals(owner + "/" + name, StringComparison.OrdinalIgnoreCase));
            var file = model?.Files.FirstOrDefault(item => item.Path == path);
            if (model is null || file is null || (revision != "main" && revision != Revision(model)))
            {
                return Results.NotFound();
            }

            downloads.AddOrUpdate(model.Id, 1, (_, count) => count + 1);
            return Results.File(file.FullPath, "application/octet-stream", enableRangeProcessing: true);
        });

        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    private static List<HubModel> ListModels(string root) =>
        !Directory.Exists(root)
            ? []
            : Directory.GetDirectories(root)
                .SelectMany(Directory.GetDirectories)
                .Select(directory => ReadModel(root, directory))
                .ToList();

    private static HubModel ReadModel(string root, string directory)
    {
        var files = Directory.GetFiles(directory, "*", SearchOption.AllDirectories)
            .Order(StringComparer.Ordinal)
            .Select(path => new HubFile(
                Path.GetRelativePath(directory, path).Replace('\\', '/'),
                path,
                new FileInfo(path).Length,
                Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path))).ToLowerInvariant()))
            .ToList();
        var readme = Path.Combine(directory, "README.md");
        var license = File.Exists(readme)
            ? File.ReadLines(readme).Select(line => line.Trim()).FirstOrDefault(line => line.StartsWith("license:", StringComparison.OrdinalIgnoreCase))?["license:".Length..].Trim() ?? string.Empty
            : string.Empty;
        var tags = files.Select(file => Path.GetExtension(file.Path).TrimStart('.').ToLowerInvariant())
            .Where(extension => extension.Length > 0)
            .Concat(license.Length > 0 ? ["license:" + license] : [])
            .Distinct()
            .ToList();
        return new HubModel(Path.GetRelativePath(root, directory).Replace('\\', '/'), license, tags, files);
    }

    private static string Revision(HubModel model) =>
        Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(string.Join('\n', model.Files.Select(file => file.Path + " " + file.Sha256))))).ToLowerInvariant();

    private sealed record HubModel(string Id, string License, IReadOnlyList<string> Tags, IReadOnlyList<HubFile> Files);

    private sealed record HubFile(string Path, string FullPath, long Size, string Sha256);
}
