/*
 * Asynchronous contract for producing a DesktopObservationPreview for a caller-supplied generation
 * time, with optional cancellation.
 */
namespace GaldeVo.Connect.App.Services;

public interface IDesktopObservationPreviewService
{
    Task<DesktopObservationPreview> CapturePreviewAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}
