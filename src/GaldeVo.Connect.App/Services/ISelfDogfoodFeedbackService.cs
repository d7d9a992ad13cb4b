/*
 * Contract around SelfDogfoodFeedback records. It has one synchronous check of the startup
 * arguments, a run that produces a record, and asynchronous calls that add parent display
 * feedback, export a report, or record child startup feedback from arguments and a window title.
 */
namespace GaldeVo.Connect.App.Services;

public interface ISelfDogfoodFeedbackService
{
    bool IsSelfDogfoodChildStartup(IReadOnlyList<string> args);
    Task<SelfDogfoodFeedback> RunAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
    Task<SelfDogfoodFeedback> RecordParentDisplayFeedbackAsync(
        SelfDogfoodFeedback feedback,
        string status,
        string summary,
        string nextAction,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a string. Besides status, summary and next action, it takes a desktop preview path
    /// and the operator's fix disposition, image review verdict and human review feedback.
    /// </summary>
    Task<string> ExportReportAsync(
        SelfDogfoodFeedback feedback,
        string status,
        string summary,
        string nextAction,
        string desktopPreviewPath,
        string operatorFixDisposition,
        string operatorImageReviewVerdict,
        string operatorHumanReviewFeedback,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
    Task RecordChildStartupFeedbackAsync(
        IReadOnlyList<string> args,
        string windowTitle,
        CancellationToken cancellationToken = default);
}
