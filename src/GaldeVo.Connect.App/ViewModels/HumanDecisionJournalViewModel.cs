/*
 * Loads the decision journal guide once, at construction, for the current clock time and exposes
 * its four lists as bindable collections. The service is used only in the constructor and is not
 * stored, so this view model cannot reload the guide later. The private Guide setter stores the
 * value, refills each collection from the matching list, and then raises change notification for
 * Guide.
 */
using System.Collections.ObjectModel;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class HumanDecisionJournalViewModel : ViewModelBase
{
    private HumanDecisionJournalGuide guide = new();

    public HumanDecisionJournalViewModel(
        IHumanDecisionJournalService decisionJournalService,
        IUtcClock clock)
    {
        // Going through the setter rather than the field is what populates the collections.
        Guide = decisionJournalService.GetGuide(clock.UtcNow());
        StatusMessage = "Decision journal loaded. It records manual choices and approval-readiness evidence only; it dispatches no commands.";
    }

    public HumanDecisionJournalGuide Guide
    {
        get => guide;
        private set
        {
            guide = value;
            DecisionChoices.Clear();
            foreach (var item in value.DecisionChoices)
            {
                DecisionChoices.Add(item);
            }

            MissingEvidenceLabels.Clear();
            foreach (var item in value.MissingEvidenceLabels)
            {
                MissingEvidenceLabels.Add(item);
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

            // Raised only after every list is copied, so handlers see collections that already
            // match the new guide.
            OnPropertyChanged();
        }
    }

    public ObservableCollection<HumanDecisionJournalChoice> DecisionChoices { get; } = [];

    public ObservableCollection<HumanDecisionJournalMissingEvidenceLabel> MissingEvidenceLabels { get; } = [];

    public ObservableCollection<HumanDecisionJournalRunnerEndpoint> RunnerEndpoints { get; } = [];

    public ObservableCollection<string> NonClaims { get; } = [];

    public string StatusMessage { get; }
}
