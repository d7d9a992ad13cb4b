/*
 * Turns a caller-supplied model path into an absolute path in which every symbolic link along the
 * way is replaced by its final target, then applies optional limits. Resolve rejects directories
 * and missing files, then resolves the file. When a root is given, it resolves the root the same
 * way, so both sides of the containment check are compared in link-free form. The length limit is
 * checked against the resolved file. ResolveExistingPath does the link walk one segment at a time,
 * starting from the filesystem root.
 */
namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// Resolves local model paths, following symbolic links, and optionally confines them to an
/// explicitly approved root and a maximum file length.
/// </summary>
public static class RealModelPathPolicy
{
    /// <summary>
    /// A maximumFileByteCount of zero means no length limit; a negative value throws before any
    /// filesystem access.
    /// </summary>
    public static string Resolve(string path, string? allowedRoot = null, long maximumFileByteCount = 0)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        if(maximumFileByteCount < 0){
            throw new ArgumentOutOfRangeException(nameof(maximumFileByteCount));
        }

        var requested = Path.GetFullPath(path);
        if(Directory.Exists(requested)){
            throw new ArgumentException("The real-model path must identify a file, not a directory.",
                nameof(path));
        }
        if(!File.Exists(requested)){
            throw new FileNotFoundException("The local GGUF model file was not found.", requested);
        }

        var resolved = ResolveExistingPath(requested);
        if(!string.IsNullOrWhiteSpace(allowedRoot)){
            var fullRoot = Path.GetFullPath(allowedRoot);
            if(!Directory.Exists(fullRoot)){
                throw new DirectoryNotFoundException(
                    $"The configured allowed root was not found: {fullRoot}");
            }
            var resolvedRoot = ResolveExistingPath(fullRoot);
            var rootWithSeparator = resolvedRoot.EndsWith(Path.DirectorySeparatorChar)
                ? resolvedRoot
                : resolvedRoot + Path.DirectorySeparatorChar;
            var comparison = OperatingSystem.IsWindows()
                ? StringComparison.OrdinalIgnoreCase
                : StringComparison.Ordinal;
            // Matching either the root itself or a prefix that ends in a separator keeps sibling
            // folders out: with root /data/models, /data/models/a.gguf passes but
            // /data/models2/a.gguf fails because it lacks the prefix /data/models/. Windows
            // compares without case, other systems exactly.
            if(!resolved.Equals(resolvedRoot, comparison)
                && !resolved.StartsWith(rootWithSeparator, comparison)){
                throw new UnauthorizedAccessException(
                    "The resolved model path escapes the configured allowed root.");
            }
        }

        var file = new FileInfo(resolved);
        if(maximumFileByteCount > 0 && file.Length > maximumFileByteCount){
            throw new InvalidDataException(
                $"The model file length {file.Length} exceeds the explicit limit "
                + $"{maximumFileByteCount}.");
        }
        return resolved;
    }

    private static string ResolveExistingPath(string path)
    {
        var fullPath = Path.GetFullPath(path);
        var root = Path.GetPathRoot(fullPath)
            ?? throw new InvalidOperationException("The local path does not have a filesystem root.");
        var relative = Path.GetRelativePath(root, fullPath);
        // A path that is only a root, such as / or C:\, has nothing to walk.
        if(relative == "."){
            return root;
        }

        var current = root;
        foreach(var segment in relative.Split(
            [Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar],
            StringSplitOptions.RemoveEmptyEntries)){
            current = Path.Combine(current, segment);
            FileSystemInfo entry = Directory.Exists(current)
                ? new DirectoryInfo(current)
                : new FileInfo(current);
            // Once a segment turns out to be a link, later segments are appended to its final
            // target, so links nested under other links are followed too.
            if(entry.LinkTarget is not null){
                current = Path.GetFullPath((entry.ResolveLinkTarget(returnFinalTarget: true)
                    ?? throw new IOException("The symbolic link could not be resolved: " + current)).FullName);
            }
        }
        return Path.GetFullPath(current);
    }
}
