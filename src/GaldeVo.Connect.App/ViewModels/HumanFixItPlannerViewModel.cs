/*
 * Shows a planner guide in the UI. The constructor calls Refresh, which gets a guide for the
 * clock's current UTC time. Refresh then copies the guide's evidence inputs, regression labels,
 * steps, runner endpoints and non-claims into bindable collections. These collections are cleared
 * and refilled in place rather than replaced, so existing bindings stay attached.
 */
using System.Collections.ObjectModel;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class HumanFixItPlannerViewModel : ViewModelBase
{
    private readonly IHumanFixItPlannerService plannerService;
    private readonly IUtcClock clock;
    /// <summary>
    /// Starts as an empty guide so the field has a value before the constructor's Refresh call.
    /// </summary>
    private HumanFixItPlannerGuide guide = new();
    private string statusMessage = string.Empty;

    public HumanFixItPlannerViewModel(IHumanFixItPlannerService plannerService, IUtcClock clock)
    {
        this.plannerService = plannerService;
        this.clock = clock;
        Refresh();
    }

    public HumanFixItPlannerGuide Guide
    {
        get => guide;
        private set => SetProperty(ref guide, value);
    }

    /// <summary>
    /// The collection properties are get-only: Refresh changes their contents, never the instances.
    /// </summary>
    public ObservableCollection<HumanFixItEvidenceInput> EvidenceInputs { get; } = [];

    public ObservableCollection<HumanFixItRegressionLabel> RegressionLabels { get; } = [];

    public ObservableCollection<HumanFixItPlanStep> FixItSteps { get; } = [];

    public ObservableCollection<HumanFixItRunnerEndpoint> RunnerEndpoints { get; } = [];

    public ObservableCollection<string> NonClaims { get; } = [];

    public string StatusMessage
    {
        get => statusMessage;
        set => SetProperty(ref statusMessage, value);
    }

    public void Refresh()
    {
        // Guide is assigned first because the Replace calls below read its lists through this
        // property.
        Guide = plannerService.GetGuide(clock.UtcNow());
        Replace(EvidenceInputs, Guide.EvidenceInputs);
        Replace(RegressionLabels, Guide.RegressionLabels);
        Replace(FixItSteps, Guide.FixItSteps);
        Replace(RunnerEndpoints, Guide.RunnerEndpoints);
        Replace(NonClaims, Guide.NonClaims);
        StatusMessage = "Advisory only: compare redacted summaries and plan next steps. This page does not execute commands or approve desktop actions.";
    }

    /// <summary>
    /// Clears the collection, then adds items one at a time, raising a change notification for
    /// each; an empty sequence leaves the collection empty.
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
