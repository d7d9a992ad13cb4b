/*
 * Presents the evidence review guide with its lists mirrored into bindable collections. The
 * constructor calls Refresh, which fetches the guide for the current clock time, assigns Guide,
 * and copies its five lists into the observable collections through Replace. It then sets a status
 * reminder about what must not be published. Calling Refresh again rebuilds every collection in
 * place from a fresh guide.
 */
using System.Collections.ObjectModel;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class HumanEvidenceReviewViewModel : ViewModelBase
{
    private readonly IHumanEvidenceReviewService reviewService;
    private readonly IUtcClock clock;
    private HumanEvidenceReviewGuide guide = new();
    private string statusMessage = string.Empty;

    public HumanEvidenceReviewViewModel(IHumanEvidenceReviewService reviewService, IUtcClock clock)
    {
        this.reviewService = reviewService;
        this.clock = clock;
        Refresh();
    }

    public HumanEvidenceReviewGuide Guide
    {
        get => guide;
        // The setter is private, so Refresh is the only path that changes the guide and its
        // collections, while StatusMessage stays publicly settable.
        private set => SetProperty(ref guide, value);
    }

    public ObservableCollection<HumanEvidenceReviewArtifactDescriptor> EvidenceArtifacts { get; } = [];

    public ObservableCollection<HumanEvidenceReviewChecklistItem> ReviewChecklist { get; } = [];

    public ObservableCollection<HumanEvidenceReviewRedactionRule> RedactionRules { get; } = [];

    public ObservableCollection<HumanEvidenceReviewEndpointDescriptor> RunnerEndpoints { get; } = [];

    public ObservableCollection<string> NonClaims { get; } = [];

    public string StatusMessage
    {
        get => statusMessage;
        set => SetProperty(ref statusMessage, value);
    }

    public void Refresh()
    {
        Guide = reviewService.GetGuide(clock.UtcNow());
        Replace(EvidenceArtifacts, Guide.EvidenceArtifacts);
        Replace(ReviewChecklist, Guide.ReviewChecklist);
        Replace(RedactionRules, Guide.RedactionRules);
        Replace(RunnerEndpoints, Guide.RunnerEndpoints);
        Replace(NonClaims, Guide.NonClaims);
        StatusMessage = "Review redacted local evidence. Do not publish tokens, approval codes, passwords, private paths, raw screenshots, raw endpoint logs, connection strings, or telemetry.";
    }

    /// <summary>
    /// Empties and refills the existing instance so bound views keep the same collection; an empty
    /// list on the guide leaves the collection empty.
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
