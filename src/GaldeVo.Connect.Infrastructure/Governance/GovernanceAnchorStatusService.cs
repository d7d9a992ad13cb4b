/*
 * Reports, for each protected governance anchor definition, whether its file exists under a given
 * root and when it was last written. Each definition is copied with these results and one shared
 * observation time, and the work runs synchronously, returning an already completed task.
 */
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Governance;

public sealed class GovernanceAnchorStatusService : IGovernanceAnchorStatusService
{
    private readonly IFileSystem fileSystem;
    private readonly IUtcClock clock;

    public GovernanceAnchorStatusService(
        IFileSystem fileSystem,
        IUtcClock clock)
    {
        this.fileSystem = fileSystem;
        this.clock = clock;
    }

    public Task<IReadOnlyList<ProtectedGovernanceAnchor>>
        ListStatusesAsync(
        string rootDirectory,
        CancellationToken cancellationToken = default)
    {
        // Cancellation is checked only once, before any file is probed.
        cancellationToken.ThrowIfCancellationRequested();

        // Read once so every entry carries the same observed time.
        var observed = clock.UtcNow();

        IReadOnlyList<ProtectedGovernanceAnchor> result =
            ProtectedGovernanceAnchor.Definitions()
            .Select(definition =>
            {
                // Forward slashes become the platform separator, so "a/b" becomes "a\b" on
                // Windows.
                var full = Path.Combine(
                    rootDirectory,
                    definition.RelativePath
                        .Replace('/', Path.DirectorySeparatorChar));

                var info = fileSystem.GetFileInfo(full);

                // A missing file gets a null time rather than a default; an existing one gets its
                // UTC write time with a zero offset.
                return definition with
                {
                    Exists = info.Exists,
                    LastModifiedUtc = info.Exists
                        ? new DateTimeOffset(info.LastWriteTimeUtc, TimeSpan.Zero)
                        : null,
                    Status = info.Exists
                        ? "Present / Read-only metadata available"
                        : "Not found",
                    ObservedUtc = observed
                };
            })
            .ToList();

        return Task.FromResult(result);
    }
}
