/*
 * Builds a pre-flight review view state from a guide fetched once, in the constructor, for the
 * current UTC time. The private Guide setter itself clears and refills all five collections from
 * the new guide before raising a change notification. Assigning Guide is therefore the one step
 * that brings the collections in line.
 */
using System.Collections.ObjectModel;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class HumanPreFlightReviewViewModel : ViewModelBase
{
    private HumanPreFlightReviewGuide guide = new();

    public ObservableCollection<HumanPreFlightReviewCheck> PreFlightChecks { get; } = new();
    public ObservableCollection<HumanPreFlightDryRunReturnReason> DryRunReturnReasons { get; } = new();
    public ObservableCollection<HumanPreFlightReviewRunnerEndpoint> RunnerEndpoints { get; } = new();
    public ObservableCollection<string> RedactionRules { get; } = new();
    public ObservableCollection<string> NonClaims { get; } = new();

    public HumanPreFlightReviewViewModel(
        IHumanPreFlightReviewService preFlightReviewService,
        IUtcClock clock)
    {
        Guide = preFlightReviewService.GetGuide(clock.UtcNow());
        // StatusMessage has no setter, so this constructor assignment is its only value and no
        // change is ever announced for it.
        StatusMessage = "Pre-flight review loaded. It recommends manual return-to-dry-run checks and dispatches no commands.";
    }

    public HumanPreFlightReviewGuide Guide
    {
        get => guide;
        private set
        {
            // The setter does not compare old and new values, so every assignment refills the
            // collections. The value must be non-null because its lists are read directly.
            guide = value;
            PreFlightChecks.Clear();
            foreach (var check in value.PreFlightChecks)
            {
                PreFlightChecks.Add(check);
            }

            DryRunReturnReasons.Clear();
            foreach (var reason in value.DryRunReturnReasons)
            {
                DryRunReturnReasons.Add(reason);
            }

            RunnerEndpoints.Clear();
            foreach (var endpoint in value.RunnerEndpoints)
            {
                RunnerEndpoints.Add(endpoint);
            }

            RedactionRules.Clear();
            foreach (var rule in value.RedactionRules)
            {
                RedactionRules.Add(rule);
            }

            NonClaims.Clear();
            foreach (var nonClaim in value.NonClaims)
            {
                NonClaims.Add(nonClaim);
            }

            // Raised only after all five collections hold the new guide's items.
            OnPropertyChanged();
        }
    }

    public string StatusMessage { get; }
}
