namespace GaldeVo.Connect.Tests.Core;

/// <summary>
/// A fresh folder under the system temp directory, deleted on dispose.
/// </summary>
internal sealed class TempFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("galdevo-core-").FullName;

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose()
    {
        Directory.Delete(Path, recursive: true);
    }
}
