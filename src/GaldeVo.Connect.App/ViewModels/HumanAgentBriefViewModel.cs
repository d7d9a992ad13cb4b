/*
 * Holds the agent brief guide for display and mirrors its lists into bindable collections. The
 * constructor calls Refresh, so the guide is fetched for the current clock time as soon as the
 * view model is built. Refresh assigns Guide, copies each of its six lists into the matching
 * observable collection through Replace, and then sets the status text.
 */
using System.Collections.ObjectModel;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class HumanAgentBriefViewModel : ViewModelBase
{
    private readonly IHumanAgentBriefService agentBriefService;
    private readonly IUtcClock clock;
    private HumanAgentBriefGuide guide = new();
    private string statusMessage = string.Empty;

    public HumanAgentBriefViewModel(IHumanAgentBriefService agentBriefService, IUtcClock clock)
    {
        this.agentBriefService = agentBriefService;
        this.clock = clock;
        Refresh();
    }

    public HumanAgentBriefGuide Guide
    {
        get => guide;
        // The setter is public, but assigning Guide directly does not update the collections; only
        // Refresh copies them.
        set => SetProperty(ref guide, value);
    }

    public ObservableCollection<HumanAgentBriefSection> BriefSections { get; } = [];

    public ObservableCollection<HumanAgentBriefSourceFamily> SourceFamilies { get; } = [];

    public ObservableCollection<HumanAgentBriefRedactionRule> RedactionRules { get; } = [];

    public ObservableCollection<HumanAgentBriefRunnerEndpoint> RunnerEndpoints { get; } = [];

    public ObservableCollection<HumanAgentBriefBoundaryItem> BoundaryItems { get; } = [];

    public ObservableCollection<string> NonClaims { get; } = [];

    public string StatusMessage
    {
        get => statusMessage;
        set => SetProperty(ref statusMessage, value);
    }

    public void Refresh()
    {
        Guide = agentBriefService.GetGuide(clock.UtcNow());
        Replace(BriefSections, Guide.BriefSections);
        Replace(SourceFamilies, Guide.SourceFamilies);
        Replace(RedactionRules, Guide.RedactionRules);
        Replace(RunnerEndpoints, Guide.RunnerEndpoints);
        Replace(BoundaryItems, Guide.BoundaryItems);
        Replace(NonClaims, Guide.NonClaims);
        StatusMessage = "Review-only brief composer. Builds redacted chatbox handoffs and does not execute desktop commands, fetch localhost, or expose secrets.";
    }

    /// <summary>
    /// Clears and refills the same instance rather than swapping it, so bindings keep their
    /// reference and receive a reset followed by one add notification per item.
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
