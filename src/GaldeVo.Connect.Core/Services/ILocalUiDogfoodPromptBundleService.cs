/*
 * Declares the prompt bundle workflow. A bundle can be built in full, from owner feedback text, or
 * from a source snapshot plus an earlier run result, and can then be exported or run. Results can
 * also be made one prompt at a time and persisted under a runKind string. They can be checkpointed
 * and reloaded by that runKind, and a report file can be imported against a snapshot.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface ILocalUiDogfoodPromptBundleService
{
    LocalUiDogfoodPromptBundleSnapshot BuildFullPromptBundle(int requestedPromptCount = 1000);

    LocalUiDogfoodPromptBundleSnapshot BuildOwnerFeedbackPromptBundle(string ownerFeedback);

    LocalUiDogfoodPromptBundleSnapshot BuildFailedPromptRerunBundle(
        LocalUiDogfoodPromptBundleSnapshot sourceSnapshot,
        LocalUiDogfoodPromptBundleRunResult runResult);

    Task<LocalUiDogfoodPromptBundleExportResult> ExportPromptBundleAsync(
        LocalUiDogfoodPromptBundleSnapshot snapshot,
        CancellationToken cancellationToken = default);

    Task<LocalUiDogfoodPromptBundleRunResult> RunPromptBundleAsync(
        LocalUiDogfoodPromptBundleSnapshot snapshot,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// This and CreatePromptRunResultFromFailure return the same item type. Results built from JSON
    /// responses and from failures can therefore share the list passed to
    /// PersistPromptRunResultsAsync or PersistPromptRunCheckpointAsync.
    /// </summary>
    LocalUiDogfoodPromptRunItemResult CreatePromptRunResultFromStructuredResponse(
        LocalUiDogfoodPromptQueueItem prompt,
        string responseJson);

    LocalUiDogfoodPromptRunItemResult CreatePromptRunResultFromFailure(
        LocalUiDogfoodPromptQueueItem prompt,
        string functionalityIssue,
        string clarityIssue,
        IReadOnlyList<string> fixRecommendations);

    Task<LocalUiDogfoodPromptBundleRunResult> PersistPromptRunResultsAsync(
        LocalUiDogfoodPromptBundleSnapshot snapshot,
        IReadOnlyList<LocalUiDogfoodPromptRunItemResult> results,
        string runKind,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike PersistPromptRunResultsAsync, this also takes a runTargetCount.
    /// LoadPromptRunCheckpointAsync fetches a checkpoint by runKind alone, without a snapshot.
    /// </summary>
    Task<LocalUiDogfoodPromptRunCheckpoint> PersistPromptRunCheckpointAsync(
        LocalUiDogfoodPromptBundleSnapshot snapshot,
        IReadOnlyList<LocalUiDogfoodPromptRunItemResult> results,
        string runKind,
        int runTargetCount,
        CancellationToken cancellationToken = default);

    Task<LocalUiDogfoodPromptRunCheckpoint> LoadPromptRunCheckpointAsync(
        string runKind,
        CancellationToken cancellationToken = default);

    Task<LocalUiDogfoodPromptBundleRunResult> ImportPromptReportAsync(
        LocalUiDogfoodPromptBundleSnapshot snapshot,
        string reportPath,
        CancellationToken cancellationToken = default);
}
