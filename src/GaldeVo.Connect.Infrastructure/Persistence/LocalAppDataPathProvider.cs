namespace GaldeVo.Connect.Infrastructure.Persistence;

/// <summary>
/// Places the app's data under the current user's local application data folder, in
/// GaldeVo\Connect (%LOCALAPPDATA% on Windows, XDG_DATA_HOME or ~/.local/share elsewhere). The
/// root is read once, when the provider is created.
/// </summary>
public sealed class LocalAppDataPathProvider : IAppDataPathProvider
{
    private readonly string rootDirectory = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        "GaldeVo",
        "Connect");

    public string GetRootDirectory() => rootDirectory;

    public string GetDocumentsDirectory() => Path.Combine(rootDirectory, "Documents");

    public string GetFilePath(string fileName) => Path.Combine(rootDirectory, fileName);
}
