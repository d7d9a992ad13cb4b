/*
 * Maps caller-supplied relative paths onto one fixed wiki directory. Input is rejected if it is
 * empty, rooted, or holds any "." or ".." segment, and the combined full path must still lie under
 * that directory. TryResolveRoot returns a directory along with its trailing-separator form, which
 * later containment checks use. TryResolveFile returns a file path and a forward-slash display
 * path prefixed with the display root. On rejection, both methods return false with the Empty
 * result.
 */
namespace GaldeVo.Connect.Infrastructure.Services;

internal sealed class SolveliaLongTermWikiPathResolver
{
    private const string DisplayRoot = "LongTermWiki";

    private readonly string _documentsWikiRoot;

    private SolveliaLongTermWikiPathResolver(string longTermWikiDirectory)
    {
        // Stored fully qualified with a trailing separator, so prefix checks cannot match a
        // sibling such as "wiki2" against "wiki".
        _documentsWikiRoot = EnsureTrailingSeparator(Path.GetFullPath(longTermWikiDirectory));
    }

    public static SolveliaLongTermWikiPathResolver Create(string longTermWikiDirectory)
    {
        return new SolveliaLongTermWikiPathResolver(longTermWikiDirectory);
    }

    public bool TryResolveRoot(string rootRelativePath, out SolveliaResolvedLongTermWikiRoot resolvedRoot)
    {
        resolvedRoot = SolveliaResolvedLongTermWikiRoot.Empty;
        if (!TryNormalizeRelativePath(rootRelativePath, out var normalizedRelativePath))
        {
            return false;
        }

        var rootPath = Path.GetFullPath(Path.Combine(_documentsWikiRoot, normalizedRelativePath));
        // The candidate gets a trailing separator so it is compared in directory form; the
        // comparison ignores case.
        if (!IsUnderRoot(_documentsWikiRoot, EnsureTrailingSeparator(rootPath)))
        {
            return false;
        }

        resolvedRoot = new SolveliaResolvedLongTermWikiRoot(
            DocumentsWikiRoot: _documentsWikiRoot,
            RootRelativePath: normalizedRelativePath,
            RootPath: rootPath,
            SourceRoot: EnsureTrailingSeparator(rootPath));
        return true;
    }

    public bool TryResolveFile(string relativePath, out SolveliaResolvedLongTermWikiFile resolvedFile)
    {
        resolvedFile = SolveliaResolvedLongTermWikiFile.Empty;
        if (!TryNormalizeRelativePath(relativePath, out var normalizedRelativePath))
        {
            return false;
        }

        var filePath = Path.GetFullPath(Path.Combine(_documentsWikiRoot, normalizedRelativePath));
        if (!IsUnderRoot(_documentsWikiRoot, filePath))
        {
            return false;
        }

        resolvedFile = new SolveliaResolvedLongTermWikiFile(
            RelativePath: normalizedRelativePath,
            FullPath: filePath,
            DisplayRelativePath: NormalizeDisplayRelativePath(Path.Combine(DisplayRoot, normalizedRelativePath)));
        return true;
    }

    private static bool TryNormalizeRelativePath(string? relativePath, out string normalizedRelativePath)
    {
        normalizedRelativePath = string.Empty;
        // Rooted paths are refused outright, because Path.Combine would otherwise discard the wiki
        // root for them.
        if (string.IsNullOrWhiteSpace(relativePath) || Path.IsPathRooted(relativePath))
        {
            return false;
        }

        // Both slash styles become the platform separator, so either style of input splits the
        // same way.
        normalizedRelativePath = relativePath
            .Replace('/', Path.DirectorySeparatorChar)
            .Replace('\\', Path.DirectorySeparatorChar);
        var segments = normalizedRelativePath.Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
        // Empty segments from doubled or trailing slashes are dropped. Input made only of slashes,
        // or containing any dot segment, is rejected rather than resolved.
        if (segments.Length == 0 || segments.Any(segment =>
                string.Equals(segment, ".", StringComparison.Ordinal)
                || string.Equals(segment, "..", StringComparison.Ordinal)))
        {
            normalizedRelativePath = string.Empty;
            return false;
        }

        // Rejoining yields a canonical form, for example "a//b/" becomes "a" + separator + "b".
        normalizedRelativePath = Path.Combine(segments);
        return true;
    }

    private static string NormalizeDisplayRelativePath(string relativePath)
    {
        return relativePath.Replace('\\', '/');
    }

    private static string EnsureTrailingSeparator(string path)
    {
        return path.EndsWith(Path.DirectorySeparatorChar) ? path : path + Path.DirectorySeparatorChar;
    }

    private static bool IsUnderRoot(string root, string candidatePath)
    {
        var fullRoot = EnsureTrailingSeparator(Path.GetFullPath(root));
        // Both sides are fully resolved before the ordinal, case-insensitive prefix test.
        return Path.GetFullPath(candidatePath).StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase);
    }
}
