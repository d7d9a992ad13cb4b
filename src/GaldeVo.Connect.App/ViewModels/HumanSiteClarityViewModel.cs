/*
 * Presents a site clarity guide that is fetched once, in the constructor, for the current UTC
 * time. The private Guide setter does the copying. It stores the guide, clears each of the six
 * collections, refills it from the guide's matching list and then raises a change notification.
 * The service and clock are not kept, so there is no way to reload after construction, and
 * StatusMessage stays at its constructor value.
 */
using System.Collections.ObjectModel;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class HumanSiteClarityViewModel : ViewModelBase
{
    private HumanSiteClarityGuide guide = new();

    public ObservableCollection<HumanSiteClarityExplorationStep> ExplorationSteps { get; } = new();
    public ObservableCollection<HumanSiteClarityCapabilityBoundary> CapabilityBoundaries { get; } = new();
    public ObservableCollection<HumanSiteClarityRoute> RepairedRoutes { get; } = new();
    public ObservableCollection<HumanSiteClarityGlossaryTerm> GlossaryTerms { get; } = new();
    public ObservableCollection<HumanSiteClarityReviewRepair> ReviewRepairs { get; } = new();
    public ObservableCollection<string> BoundaryRules { get; } = new();

    public HumanSiteClarityViewModel(
        IHumanSiteClarityGuideService humanSiteClarityGuideService,
        IUtcClock clock)
    {
        Guide = humanSiteClarityGuideService.GetGuide(clock.UtcNow());
        // Get-only auto-property, so this is the only assignment and the text never changes.
        StatusMessage = "Human Site Clarity guide loaded. This is review-only and dispatches no desktop commands.";
    }

    public HumanSiteClarityGuide Guide
    {
        get => guide;
        private set
        {
            // Stored before the refills. Any value passed in must be non-null, as its lists are
            // enumerated directly.
            guide = value;
            ExplorationSteps.Clear();
            foreach (var step in value.ExplorationSteps)
            {
                ExplorationSteps.Add(step);
            }

            CapabilityBoundaries.Clear();
            foreach (var boundary in value.CapabilityBoundaries)
            {
                CapabilityBoundaries.Add(boundary);
            }

            RepairedRoutes.Clear();
            foreach (var route in value.RepairedRoutes)
            {
                RepairedRoutes.Add(route);
            }

            GlossaryTerms.Clear();
            foreach (var term in value.GlossaryTerms)
            {
                GlossaryTerms.Add(term);
            }

            ReviewRepairs.Clear();
            foreach (var repair in value.ReviewRepairs)
            {
                ReviewRepairs.Add(repair);
            }

            BoundaryRules.Clear();
            foreach (var rule in value.BoundaryRules)
            {
                BoundaryRules.Add(rule);
            }

            // Comes after every collection has been refilled, so a listener reacting to it sees
            // the new items.
            OnPropertyChanged();
        }
    }

    public string StatusMessage { get; }
}
