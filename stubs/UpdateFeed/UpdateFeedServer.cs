// Stand-in for the public desktop release feed on downloads.example, which this project cannot
// reach. It publishes the newest installer in its releases folder (Releases setting): files named
// GaldeVo.Connect_<version>_x64.msix, the highest version winning, with the installer's SHA-256.
// With no installer in the folder the feed answers 404.
using System.Security.Cryptography;

namespace GaldeVo.Connect.Stubs.UpdateFeed;

public static class UpdateFeedServer
{
    /// <summary>
    /// Starts the stand-in on the given URL (port 0 picks a free port; read it back from Urls).
    /// </summary>
    public static WebApplication Start(string url, string releasesDirectory)
    {
        var app = Create(["--urls", url, "--Releases=" + releasesDirectory]);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        app.MapGet("/galdevo-connect/desktop/latest.json", () =>
        {
            var folder = app.Configuration["Releases"] ?? string.Empty;
            var latest = Directory.Exists(folder)
                ? Directory.EnumerateFiles(folder, "GaldeVo.Connect_*_x64.msix")
                    .Select(path => (Path: path, Version: Version.TryParse(Path.GetFileName(path).Split('_')[1], out var version) ? version : null))
                    .Where(release => release.Version is not null)
                    .OrderByDescending(release => release.Version).FirstOrDefault()
                : default;
            if (latest.Version is null)
            {
                return Results.NotFound();
            }

            using var installer = File.OpenRead(latest.Path);
            return Results.Json(new
            {
                version = latest.Version.ToString(),
                phase = "preview",
                releaseName = $"GaldeVo Connect {latest.Version}",
                installerArtifactPath = "/galdevo-connect/desktop/" + Path.GetFileName(latest.Path),
                installerSha256 = Convert.ToHexString(SHA256.HashData(installer)).ToLowerInvariant()
            });
        });
        return app;
    }
}
