/*
 * Asynchronous contract for choosing either a folder or a zip package path. Each call takes a
 * title and the current path and returns a nullable string.
 */
namespace GaldeVo.Connect.App.Services;

public interface IDesktopPathSelectionService
{
    Task<string?> PickFolderAsync(
        string title,
        string? currentPath,
        CancellationToken cancellationToken = default);

    Task<string?> PickZipPackagePathAsync(
        string title,
        string? currentPath,
        CancellationToken cancellationToken = default);
}
