/*
 * Saves each talk-back request as its own JSON file in a "uai-review-queue" folder under the app
 * data root. Writes go through an atomic JSON file store built in the constructor.
 */
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Governance;

public sealed class JsonTalkBackQueue : ITalkBackQueue
{
    private readonly IAppDataPathProvider pathProvider;
    private readonly AtomicJsonFileStore<TalkBackRequest> store;

    public JsonTalkBackQueue(
        IAppDataPathProvider pathProvider,
        IFileSystem fileSystem)
    {
        this.pathProvider = pathProvider;
        store = new AtomicJsonFileStore<TalkBackRequest>(
            fileSystem,
            GaldeVoJsonContext.Default.TalkBackRequest,
            () => new TalkBackRequest());
    }

    public Task EnqueueAsync(
        TalkBackRequest request,
        CancellationToken cancellationToken = default)
    {
        // An empty id is replaced by "talkback-" plus 32 hex digits, but only in the file name;
        // the saved request keeps its empty id. A repeated id maps to the same path.
        var id = request.TalkBackRequestId.Length == 0
            ? $"talkback-{Guid.NewGuid():N}"
            : request.TalkBackRequestId;

        var path = Path.Combine(
            pathProvider.GetRootDirectory(),
            "uai-review-queue",
            id + ".json");

        return store.WriteAsync(path, request, cancellationToken);
    }

}
