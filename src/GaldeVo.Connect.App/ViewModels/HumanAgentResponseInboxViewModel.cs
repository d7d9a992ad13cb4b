/*
 * Loads the response inbox guide once, at construction, for the current clock time and exposes it
 * with its lists split into bindable collections. The private Guide setter does the copying. It
 * stores the value, refills each of the five observable collections from the matching list on the
 * guide, and only then raises change notification for Guide. StatusMessage is fixed at
 * construction and never changes.
 */
using System.Collections.ObjectModel;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class HumanAgentResponseInboxViewModel : ViewModelBase
{
    private readonly IHumanAgentResponseInboxService responseInboxService;
    /// <summary>
    /// Starts as an empty guide; the constructor replaces it before any binding can read it.
    /// </summary>
    private HumanAgentResponseInboxGuide guide = new();

    public HumanAgentResponseInboxViewModel(
        IHumanAgentResponseInboxService responseInboxService,
        IUtcClock clock)
    {
        this.responseInboxService = responseInboxService;
        // Assigning through the property rather than the field is what fills the collections.
        Guide = responseInboxService.GetGuide(clock.UtcNow());
        StatusMessage = "Review-only response inbox loaded. Paste text or JSON into the desktop app; this page dispatches no commands.";
    }

    public HumanAgentResponseInboxGuide Guide
    {
        get => guide;
        private set
        {
            guide = value;
            ReviewSteps.Clear();
            foreach (var item in value.ReviewSteps)
            {
                ReviewSteps.Add(item);
            }

            RecommendationLabels.Clear();
            foreach (var item in value.RecommendationLabels)
            {
                RecommendationLabels.Add(item);
            }

            RedactionRules.Clear();
            foreach (var item in value.RedactionRules)
            {
                RedactionRules.Add(item);
            }

            RunnerEndpoints.Clear();
            foreach (var item in value.RunnerEndpoints)
            {
                RunnerEndpoints.Add(item);
            }

            NonClaims.Clear();
            foreach (var item in value.NonClaims)
            {
                NonClaims.Add(item);
            }

            // Raised after all collections are refilled, so a handler reading Guide finds the
            // lists already matching it.
            OnPropertyChanged();
        }
    }

    public ObservableCollection<HumanAgentResponseInboxReviewStep> ReviewSteps { get; } = [];

    public ObservableCollection<HumanAgentResponseInboxRecommendationLabel> RecommendationLabels { get; } = [];

    public ObservableCollection<HumanAgentResponseInboxRedactionRule> RedactionRules { get; } = [];

    public ObservableCollection<HumanAgentResponseInboxRunnerEndpoint> RunnerEndpoints { get; } = [];

    public ObservableCollection<string> NonClaims { get; } = [];

    public string StatusMessage { get; }
}
