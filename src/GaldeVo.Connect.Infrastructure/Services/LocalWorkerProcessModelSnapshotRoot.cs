namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// The folder that holds the verified model file, ending in a separator; the model's associated
/// artifacts must lie beneath it.
/// </summary>
internal sealed record LocalWorkerProcessModelSnapshotRoot(string RootDirectory)
{
    public static LocalWorkerProcessModelSnapshotRoot FromModelPath(string modelPath)
    {
        var directory = Path.GetDirectoryName(Path.GetFullPath(modelPath)) ?? string.Empty;
        return new LocalWorkerProcessModelSnapshotRoot(
            Path.EndsInDirectorySeparator(directory) ? directory : directory + Path.DirectorySeparatorChar);
    }

    /// <summary>Takes a path already normalised with GetFullPath; case is ignored as on Windows.</summary>
    public bool Contains(string fullPath) =>
        fullPath.StartsWith(RootDirectory, StringComparison.OrdinalIgnoreCase);
}
