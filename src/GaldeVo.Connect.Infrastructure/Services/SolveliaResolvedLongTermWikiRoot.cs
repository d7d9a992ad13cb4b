/*
 * Holds a resolved wiki directory and turns full file paths beneath SourceRoot into forward-slash
 * relative paths for a backup manifest. It throws InvalidOperationException if a file lies outside
 * SourceRoot or if the relative path contains empty, "." or ".." segments.
 */
namespace GaldeVo.Connect.Infrastructure.Services;

internal sealed record SolveliaResolvedLongTermWikiRoot(
    string DocumentsWikiRoot,
    string RootRelativePath,
    string RootPath,
    string SourceRoot)
{
    /// <summary>
    /// All-blank value that the resolver hands out when resolution fails.
    /// </summary>
    public static SolveliaResolvedLongTermWikiRoot Empty { get; } = new(
        string.Empty,
        string.Empty,
        string.Empty,
        string.Empty);

    public string CreateSafeManifestRelativePath(string fullFilePath)
    {
        if (!IsUnderRoot(SourceRoot, fullFilePath))
        {
            throw new InvalidOperationException("SOLVELIA wiki backup source file escaped the selected wiki directory.");
        }

        // For example, SourceRoot "/w/docs/" and file "/w/docs/a/b.md" yield "a/b.md".
        var relativePath = Path.GetRelativePath(SourceRoot, fullFilePath).Replace('\\', '/');
        if (relativePath.Split('/').Any(segment => string.IsNullOrWhiteSpace(segment) || segment == "." || segment == ".."))
        {
            throw new InvalidOperationException("SOLVELIA wiki backup source file produced an unsafe manifest path.");
        }

        return relativePath;
    }

    private static string EnsureTrailingSeparator(string path)
    {
        return path.EndsWith(Path.DirectorySeparatorChar) ? path : path + Path.DirectorySeparatorChar;
    }

    private static bool IsUnderRoot(string root, string candidatePath)
    {
        var fullRoot = EnsureTrailingSeparator(Path.GetFullPath(root));
        return Path.GetFullPath(candidatePath).StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase);
    }
}
