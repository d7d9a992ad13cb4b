/*
 * Fetches a receipt-timeline review guide from a service and copies its five lists into bindable
 * collections. The constructor calls Refresh, so the view model is filled as soon as it is built.
 * Later calls replace the guide, every collection and the status message together.
 */
using System.Collections.ObjectModel;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class ReceiptTimelineReviewViewModel : ViewModelBase
{
    private readonly IReceiptTimelineReviewService timelineService;
    private readonly IUtcClock clock;
    private ReceiptTimelineReviewGuide guide = new();
    private string statusMessage = string.Empty;

    public ReceiptTimelineReviewViewModel(
        IReceiptTimelineReviewService timelineService,
        IUtcClock clock)
    {
        this.timelineService = timelineService;
        this.clock = clock;
        // Refresh runs synchronously here, after both fields are assigned. Any exception from the
        // service or clock surfaces from the constructor.
        Refresh();
    }

    public ReceiptTimelineReviewGuide Guide
    {
        get => guide;
        private set => SetProperty(ref guide, value);
    }

    public string StatusMessage
    {
        get => statusMessage;
        // Unlike Guide, the status message has a public setter, so the view can overwrite it until
        // the next Refresh.
        set => SetProperty(ref statusMessage, value);
    }

    public ObservableCollection<ReceiptTimelineEventDescriptor> TimelineEvents { get; } = [];

    public ObservableCollection<ReceiptTimelineRedactionRule> RedactionRules { get; } = [];

    public ObservableCollection<ReceiptTimelineEndpointDescriptor> RunnerEndpoints { get; } = [];

    public ObservableCollection<ReceiptTimelineHashChainStep> HashChainSteps { get; } = [];

    public ObservableCollection<string> NonClaims { get; } = [];

    public void Refresh()
    {
        Guide = timelineService.GetGuide(clock.UtcNow());
        Replace(TimelineEvents, Guide.TimelineEvents);
        Replace(RedactionRules, Guide.RedactionRules);
        Replace(RunnerEndpoints, Guide.RunnerEndpoints);
        Replace(HashChainSteps, Guide.HashChainSteps);
        Replace(NonClaims, Guide.NonClaims);
        StatusMessage =
            "Review the redacted timeline after a session; never publish tokens, approval codes, raw screenshots, raw logs, or private paths.";
    }

    /// <summary>
    /// Clears and re-adds so bound views keep the same collection instance. An empty source leaves
    /// the collection empty.
    /// </summary>
    private static void Replace<T>(ObservableCollection<T> collection, IEnumerable<T> items)
    {
        collection.Clear();
        foreach (var item in items)
        {
            collection.Add(item);
        }
    }
}
