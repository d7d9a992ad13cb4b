/*
 * Declares release evidence calls. One creates a snapshot and one writes local evidence and
 * returns a snapshot, both for a time given by the caller. A third returns a list of Windows
 * validation command plan items.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IReleaseEvidenceService
{
    Task<ReleaseEvidenceSnapshot> CreateSnapshotAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    Task<ReleaseEvidenceSnapshot> WriteLocalEvidenceAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<WindowsValidationCommandPlanItem>> GetCommandPlanAsync(
        CancellationToken cancellationToken = default);
}
