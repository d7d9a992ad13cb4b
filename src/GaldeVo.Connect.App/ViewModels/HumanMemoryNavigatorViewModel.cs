/*
 * Holds a memory-navigator guide from its service and keeps six bindable collections in step with
 * it. Construction stores the service and clock, then calls Refresh. Refresh fetches the guide for
 * the current UTC time, assigns Guide, refills each collection from the guide's matching list and
 * sets a fixed status message. Refresh is public, so it can be called again to reload everything
 * with a new timestamp.
 */
using System.Collections.ObjectModel;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class HumanMemoryNavigatorViewModel : ViewModelBase
{
    private readonly IHumanMemoryNavigatorService memoryNavigatorService;
    private readonly IUtcClock clock;
    private HumanMemoryNavigatorGuide guide = new();
    private string statusMessage = string.Empty;

    public ObservableCollection<HumanMemoryNavigatorSourceFamily> SourceFamilies { get; } = new();
    public ObservableCollection<HumanMemoryNavigatorWorkflowStep> WorkflowSteps { get; } = new();
    public ObservableCollection<HumanMemoryNavigatorRedactionRule> RedactionRules { get; } = new();
    public ObservableCollection<HumanMemoryNavigatorBoundaryItem> BoundaryItems { get; } = new();
    public ObservableCollection<HumanMemoryNavigatorRunnerEndpoint> RunnerEndpoints { get; } = new();
    public ObservableCollection<string> NonClaims { get; } = new();

    public HumanMemoryNavigatorViewModel(
        IHumanMemoryNavigatorService memoryNavigatorService,
        IUtcClock clock)
    {
        this.memoryNavigatorService = memoryNavigatorService;
        this.clock = clock;
        // Must follow the two field assignments, since Refresh reads both.
        Refresh();
    }

    public HumanMemoryNavigatorGuide Guide
    {
        get => guide;
        set => SetProperty(ref guide, value);
    }

    public string StatusMessage
    {
        get => statusMessage;
        set => SetProperty(ref statusMessage, value);
    }

    public void Refresh()
    {
        // Assigned before the Replace calls because they read their sources through Guide. A null
        // list on the guide would throw inside Replace.
        Guide = memoryNavigatorService.GetGuide(clock.UtcNow());
        Replace(SourceFamilies, Guide.SourceFamilies);
        Replace(WorkflowSteps, Guide.WorkflowSteps);
        Replace(RedactionRules, Guide.RedactionRules);
        Replace(BoundaryItems, Guide.BoundaryItems);
        Replace(RunnerEndpoints, Guide.RunnerEndpoints);
        Replace(NonClaims, Guide.NonClaims);
        StatusMessage = "Review-only memory search. Searches approved .uai, reports, docs, and file-handoff paths; does not execute commands or read arbitrary files.";
    }

    /// <summary>
    /// Reuses the same collection instance with Clear and then one Add per item, so a view bound to
    /// the property needs no rebinding. Old items are dropped even when the new list is empty.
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
