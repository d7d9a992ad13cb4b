/*
 * Shows the human review queue as a bindable list with a summary line and a timestamp.
 * RefreshAsync is the one path that fills all three, and SeedBlockedWriteAsync runs a fixed
 * scenario and then refreshes so its effect shows. The constructor wraps both methods as async
 * commands.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class ReviewCenterViewModel : ViewModelBase
{
    private readonly IHumanReviewQueueService reviewQueueService;
    private readonly IScaffoldScenarioService scenarioService;
    private string summary = "Not loaded";
    private string observedUtc = "Not loaded";

    [Display(Name = "Review Items")]
    public ObservableCollection<HumanReviewQueueItem> ReviewItems { get; } = new();

    public ReviewCenterViewModel(
        IHumanReviewQueueService reviewQueueService,
        IScaffoldScenarioService scenarioService)
    {
        this.reviewQueueService = reviewQueueService;
        this.scenarioService = scenarioService;
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        SeedBlockedWriteCommand = new AsyncRelayCommand(SeedBlockedWriteAsync);
    }

    [Display(Name = "Refresh Command")]
    public IAsyncRelayCommand RefreshCommand { get; }

    [Display(Name = "Seed Blocked Write Command")]
    public IAsyncRelayCommand SeedBlockedWriteCommand { get; }

    [Display(Name = "Summary")]
    public string Summary
    {
        get => summary;
        private set => SetProperty(ref summary, value);
    }

    [Display(Name = "Observed Utc")]
    public string ObservedUtc
    {
        get => observedUtc;
        private set => SetProperty(ref observedUtc, value);
    }

    public async Task RefreshAsync()
    {
        // Both service calls finish before the list is touched, so if either one throws, the
        // previous items and summary stay on screen.
        var items = await reviewQueueService.ListAsync();
        var summaryResult = await reviewQueueService.GetSummaryAsync();
        // The collection property is get-only, so the list is refilled in place: it is cleared,
        // then each listed entry is added.
        ReviewItems.Clear();
        foreach (var item in items)
        {
            ReviewItems.Add(item);
        }

        // For example, a TotalCount of 3 gives "3 item(s) · " followed by the status text.
        Summary = $"{summaryResult.TotalCount} item(s) · {summaryResult.Status}";
        // "O" is the round-trip ISO 8601 format.
        ObservedUtc = summaryResult.ObservedUtc.ToString("O");
    }

    public async Task SeedBlockedWriteAsync()
    {
        // The refresh runs only after the scenario completes, so if RunAsync throws, nothing is
        // reloaded.
        await scenarioService.RunAsync("governance-block-demo");
        await RefreshAsync();
    }
}
