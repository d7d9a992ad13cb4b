using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Services;

namespace GaldeVo.Connect.Tests.Infrastructure.Memory;

/// <summary>
/// The memory package service composed as the infrastructure registration composes it, over a temp
/// app-data folder, and a writer of .solvelia packages in the published package format.
/// </summary>
internal sealed class MemoryPackageFixture : IDisposable
{
    public MemoryPackageFixture()
    {
        Service = new SolveliaMemoryPackageService(AppData.PathProvider, AppData.FileSystem, new DesktopAppInstanceContext(), AppData.AuditLog);
        Directory.CreateDirectory(Service.GetIntakeDirectory());
    }

    public TempAppData AppData { get; } = new();

    public SolveliaMemoryPackageService Service { get; }

    public DateTimeOffset Now => AppData.Clock.UtcNow();

    /// <summary>
    /// Writes every file a desktop package requires, listed with its size and hash in a closed
    /// manifest; extra entries go into the ZIP without being listed.
    /// </summary>
    public string WritePackage(string fileName, string profileId, params string[] unlistedEntries) =>
        WritePackage(fileName, profileId, [], unlistedEntries);

    /// <summary>
    /// As above, with the files of the given requirements also listed, each with the status, scope
    /// and media type its requirement declares.
    /// </summary>
    public string WritePackage(string fileName, string profileId, IEnumerable<SolveliaMemoryPackageFileRequirement> listed, params string[] unlistedEntries)
    {
        var boundary = Service.GetBoundary();
        var files = boundary.RequiredForAllGaldeVoDesktopPackageFiles.Where(path => path != ".uai/manifest.solvelia.json")
            .Select(path => (Path: path, RequiredStatus: "Required For All GaldeVo Desktop Packages", Scope: "all-galdevo-desktop-packages", MediaType: "text/x-uai"))
            .Concat(listed.Select(item => (item.Path, item.RequiredStatus, item.Scope, item.MediaType)))
            .Select(file => (file.Path, file.RequiredStatus, file.Scope, file.MediaType, Content: Encoding.UTF8.GetBytes($"{file.Path} of {profileId}\n")))
            .ToList();
        var supportBoundary = new JsonObject();
        boundary.RequiredSupportBoundaryDisabledFields.ToList().ForEach(field => supportBoundary[field] = false);
        var manifest = new JsonObject
        {
            ["solveliaVersion"] = "1.0", ["packageFormat"] = "solvelia.package/1", ["packageId"] = profileId, ["profileId"] = profileId,
            ["displayName"] = "Test Profile", ["createdUtc"] = "2026-01-02T03:04:05Z", ["issuer"] = "tests", ["declaredScopes"] = new JsonArray("persona-profile"),
            ["entrypoints"] = new JsonArray(".uai/persona.uai"), ["integrity"] = new JsonObject { ["inventoryClosed"] = true }, ["supportBoundary"] = supportBoundary,
            ["files"] = new JsonArray(files.Select(file => (JsonNode)new JsonObject
            {
                ["path"] = file.Path, ["role"] = "memory", ["requiredStatus"] = file.RequiredStatus, ["scope"] = file.Scope,
                ["mediaType"] = file.MediaType, ["sizeBytes"] = file.Content.Length, ["sha256"] = Convert.ToHexStringLower(SHA256.HashData(file.Content)),
                ["reviewState"] = "reviewed", ["source"] = "tests"
            }).ToArray())
        };
        var path = Path.Combine(Service.GetIntakeDirectory(), fileName);
        using var archive = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (var (entryPath, content) in files.Select(file => (file.Path, file.Content)).Append((".uai/manifest.solvelia.json", Encoding.UTF8.GetBytes(manifest.ToJsonString())))
                     .Concat(unlistedEntries.Select(entry => (entry, new byte[] { 1 }))))
        {
            using var stream = archive.CreateEntry(entryPath).Open();
            stream.Write(content);
        }

        return path;
    }

    public async Task<SolveliaMemoryProfileEntry> ImportAsync(string profileId)
    {
        WritePackage(profileId + ".solvelia", profileId);
        var result = await Service.ImportPackageAsync(profileId + ".solvelia", Now);
        Assert.Equal(SolveliaMemoryPackageOutcome.Success, result.Outcome);
        return result.Profile!;
    }

    public void Dispose() => AppData.Dispose();
}
