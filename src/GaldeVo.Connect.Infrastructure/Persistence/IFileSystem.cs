/*
 * Gathers the file and directory operations the infrastructure layer performs behind one
 * replaceable interface. These include existence checks, stream access, reading, appending,
 * replacing, deleting, listing and metadata.
 */
namespace GaldeVo.Connect.Infrastructure.Persistence;

public interface IFileSystem
{
    /// <summary>
    /// The worker process runner's launch-path inspector forwards its FileExists, DirectoryExists
    /// and GetAttributes calls to these members unchanged.
    /// </summary>
    bool FileExists(string path);
    bool DirectoryExists(string path);
    void CreateDirectory(string path);
    Stream OpenCreate(string path);
    Stream OpenRead(string path);
    Task<string> ReadAllTextAsync(string path, CancellationToken cancellationToken = default);
    Task AppendLineAsync(string path, string line, CancellationToken cancellationToken = default);
    Task AtomicReplaceAsync(string sourcePath, string destinationPath, CancellationToken cancellationToken = default);
    void DeleteFile(string path);
    void DeleteDirectory(string path, bool recursive);
    IReadOnlyList<string> ListFiles(string directoryPath, string searchPattern);
    IReadOnlyList<string> ListDirectories(string directoryPath);
    FileInfo GetFileInfo(string path);
    FileAttributes GetAttributes(string path);
}
