using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Infrastructure.Settings;
using GaldeVo.Connect.Tests.Core;
using SOLVELIA.LmRuntime.Tests;

namespace GaldeVo.Connect.Tests.Infrastructure.Models;

/// <summary>
/// The model services composed with the concrete classes and constructor arguments that the
/// infrastructure registration uses, over a temp app-data root, plus a temp source folder outside
/// it for model packages.
/// </summary>
internal sealed class ModelServices : IDisposable
{
    public ModelServices()
    {
        Storage = new LocalModelStoragePathService(AppData.PathProvider, new JsonSettingsStore(AppData.PathProvider, AppData.FileSystem));
        Database = new LocalModelRegistryDatabaseService(AppData.FileSystem, AppData.PathProvider, Storage);
        Intake = new LocalModelIntakeService(AppData.FileSystem, AppData.PathProvider, Storage, new LocalModelVerifierService(AppData.FileSystem), Policy, Database);
    }

    public TempAppData AppData { get; } = new();

    public TempFolder Sources { get; } = new();

    public LocalModelStoragePathService Storage { get; }

    public LocalModelRegistryDatabaseService Database { get; }

    public LocalModelPolicyEngine Policy { get; } = new();

    public LocalModelHardwareFitService HardwareFit { get; } = new();

    public LocalModelIntakeService Intake { get; }

    public static DateTimeOffset Now => DateTimeOffset.UtcNow;

    /// <summary>
    /// A tiny Llama-architecture GGUF; the name makes each file's bytes (and hash) distinct.
    /// </summary>
    public static string WriteGguf(string path, string name)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        return new TestGgufWriter().Add("general.architecture", "llama").Add("general.name", name).Save(path);
    }

    /// <summary>
    /// A source package folder holding one GGUF with its owner-declared sidecars.
    /// </summary>
    public async Task<string> WritePackageAsync(string folderName, string name)
    {
        var folder = Path.Combine(Sources.Path, folderName);
        WriteGguf(Path.Combine(folder, name + ".gguf"), name);
        var written = await Intake.WriteFolderSidecarsAsync(
            new LocalModelFolderSidecarWriteRequest
            {
                SourceFolderPath = folder,
                ArtifactFileName = name + ".gguf",
                LicenseId = "MIT",
                Revision = "r1",
                HardwareFit = "compatible",
                LocalUseAllowed = true,
                UserApprovedWrite = true
            },
            Now);
        Assert.Equal(LocalModelFolderSidecarWriteOutcome.Written, written.Outcome);
        return folder;
    }

    public Task<LocalModelFolderIntakeStageResult> StageAsync(string folder, string packageName, string artifactFileName) =>
        Intake.StageFolderToIntakeAsync(
            new LocalModelFolderIntakeStageRequest
            {
                SourceFolderPath = folder,
                IntakePackageName = packageName,
                ArtifactFileName = artifactFileName,
                UserApprovedStage = true
            },
            Now);

    public void Dispose()
    {
        Sources.Dispose();
        AppData.Dispose();
    }
}
