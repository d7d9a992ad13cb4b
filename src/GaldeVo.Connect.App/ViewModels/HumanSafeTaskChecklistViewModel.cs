/*
 * Loads a safe-task checklist guide and mirrors its five lists into collections the view binds to.
 * The constructor keeps the service and clock and calls Refresh. Refresh fetches the guide for the
 * current UTC time, sets Guide, refills each collection in place and sets a fixed status message.
 * Guide has a private setter, while StatusMessage is publicly settable, so outside code can change
 * the message until the next Refresh overwrites it.
 */
using System.Collections.ObjectModel;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class HumanSafeTaskChecklistViewModel : ViewModelBase
{
    private readonly IHumanSafeTaskChecklistService checklistService;
    private readonly IUtcClock clock;
    private HumanSafeTaskChecklistGuide guide = new();
    private string statusMessage = string.Empty;

    public ObservableCollection<HumanSafeTaskChecklistItem> ChecklistTasks { get; } = new();
    public ObservableCollection<HumanSafeTaskStatusLabel> StatusLabels { get; } = new();
    public ObservableCollection<HumanSafeTaskRedactionRule> RedactionRules { get; } = new();
    public ObservableCollection<HumanSafeTaskRunnerEndpoint> RunnerEndpoints { get; } = new();
    public ObservableCollection<string> NonClaims { get; } = new();

    public HumanSafeTaskChecklistViewModel(
        IHumanSafeTaskChecklistService checklistService,
        IUtcClock clock)
    {
        this.checklistService = checklistService;
        this.clock = clock;
        // Placed after the field assignments that Refresh relies on.
        Refresh();
    }

    public HumanSafeTaskChecklistGuide Guide
    {
        get => guide;
        private set => SetProperty(ref guide, value);
    }

    public string StatusMessage
    {
        get => statusMessage;
        set => SetProperty(ref statusMessage, value);
    }

    public void Refresh()
    {
        // Guide must be set before the Replace calls, which read from it.
        Guide = checklistService.GetGuide(clock.UtcNow());
        Replace(ChecklistTasks, Guide.ChecklistTasks);
        Replace(StatusLabels, Guide.StatusLabels);
        Replace(RedactionRules, Guide.RedactionRules);
        Replace(RunnerEndpoints, Guide.RunnerEndpoints);
        Replace(NonClaims, Guide.NonClaims);
        StatusMessage = "Manual only: track repair tasks, owner notes, due-next guidance, and redacted completion receipts. This page does not execute commands.";
    }

    /// <summary>
    /// Clear, then one Add per item: the collection instance never changes, and an empty source
    /// list leaves it empty.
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
