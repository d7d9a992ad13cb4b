/*
 * Declares how callers obtain the root, documents directory and per-file paths.
 */
namespace GaldeVo.Connect.Infrastructure.Persistence;

public interface IAppDataPathProvider
{
    string GetRootDirectory();
    string GetDocumentsDirectory();
    string GetFilePath(string fileName);
}
