using System.Collections.ObjectModel;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Lists the talk-back requests that JsonTalkBackQueue wrote to the uai-review-queue folder as
/// human review items, newest first. Reading the queue changes nothing in it.
/// </summary>
public sealed class HumanReviewQueueService : IHumanReviewQueueService
{
    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;
    private readonly IUtcClock clock;
    private readonly AtomicJsonFileStore<TalkBackRequest> store;

    public HumanReviewQueueService(
        IAppDataPathProvider pathProvider,
        IFileSystem fileSystem,
        IUtcClock clock)
    {
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
        this.clock = clock;
        store = new AtomicJsonFileStore<TalkBackRequest>(
            fileSystem,
            GaldeVoJsonContext.Default.TalkBackRequest,
            () => new TalkBackRequest());
    }

    public async Task<IReadOnlyList<HumanReviewQueueItem>> ListAsync(CancellationToken cancellationToken = default)
    {
        // The same folder the talk-back queue writes to; before the first block it lists no files.
        var directory = Path.Combine(pathProvider.GetRootDirectory(), "uai-review-queue");
        var items = new List<HumanReviewQueueItem>();
        foreach (var path in fileSystem.ListFiles(directory, "*.json"))
        {
            items.Add(HumanReviewQueueItem.FromTalkBackRequest(await store.ReadAsync(path, cancellationToken).ConfigureAwait(false)));
        }

        items.Sort((left, right) => right.CreatedUtc.CompareTo(left.CreatedUtc));
        return new ReadOnlyCollection<HumanReviewQueueItem>(items);
    }

    public async Task<HumanReviewQueueSummary> GetSummaryAsync(CancellationToken cancellationToken = default)
    {
        var items = await ListAsync(cancellationToken).ConfigureAwait(false);
        return new HumanReviewQueueSummary
        {
            ObservedUtc = clock.UtcNow(),
            TotalCount = items.Count,
            // The list is sorted newest first, so the first item holds the newest time.
            NewestItemUtc = items.Count == 0 ? null : items[0].CreatedUtc
        };
    }
}
