/*
 * Holds one resolved wiki file's relative, full and display paths, with Empty as a shared value
 * whose three paths are empty strings.
 */
namespace GaldeVo.Connect.Infrastructure.Services;

internal sealed record SolveliaResolvedLongTermWikiFile(
    string RelativePath,
    string FullPath,
    string DisplayRelativePath)
{
    public static SolveliaResolvedLongTermWikiFile Empty { get; } = new(
        string.Empty,
        string.Empty,
        string.Empty);
}
