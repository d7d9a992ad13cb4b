/*
 * Loads a learning-path guide from a service for the current UTC time and mirrors its lists into
 * collections the view binds to. The constructor stores the service and clock, then calls Refresh.
 * Refresh sets Guide, copies each of the guide's seven lists into the matching collection and sets
 * a fixed status message. The collection properties are get-only, so views keep binding to the
 * same instances while Refresh swaps their contents.
 */
using System.Collections.ObjectModel;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class HumanLearningPathViewModel : ViewModelBase
{
    private readonly IHumanLearningPathService learningPathService;
    private readonly IUtcClock clock;
    private HumanLearningPathGuide guide = new();
    private string statusMessage = string.Empty;

    public ObservableCollection<HumanLearningPathSourceFamily> SourceFamilies { get; } = new();
    public ObservableCollection<HumanLearningPathGlossaryTerm> GlossaryTerms { get; } = new();
    public ObservableCollection<HumanLearningPathStep> LearningSteps { get; } = new();
    public ObservableCollection<HumanLearningPathRedactionRule> RedactionRules { get; } = new();
    public ObservableCollection<HumanLearningPathBoundaryItem> BoundaryItems { get; } = new();
    public ObservableCollection<HumanLearningPathRunnerEndpoint> RunnerEndpoints { get; } = new();
    public ObservableCollection<string> NonClaims { get; } = new();

    public HumanLearningPathViewModel(
        IHumanLearningPathService learningPathService,
        IUtcClock clock)
    {
        this.learningPathService = learningPathService;
        this.clock = clock;
        // Runs last so that Refresh finds the service and clock fields already assigned.
        Refresh();
    }

    public HumanLearningPathGuide Guide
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
        // The guide is fetched again with the current time on every call. Each line below reads
        // from Guide, so this assignment must come first, and every list on the returned guide
        // must be non-null for the foreach in Replace.
        Guide = learningPathService.GetGuide(clock.UtcNow());
        Replace(SourceFamilies, Guide.SourceFamilies);
        Replace(GlossaryTerms, Guide.GlossaryTerms);
        Replace(LearningSteps, Guide.LearningSteps);
        Replace(RedactionRules, Guide.RedactionRules);
        Replace(BoundaryItems, Guide.BoundaryItems);
        Replace(RunnerEndpoints, Guide.RunnerEndpoints);
        Replace(NonClaims, Guide.NonClaims);
        StatusMessage = "Review-only learning path. Reads approved memory/evidence, cites package-relative paths, and does not execute commands or read arbitrary files.";
    }

    /// <summary>
    /// Clears and refills in place instead of assigning a new collection, so existing bindings stay
    /// attached. An empty source leaves the collection empty.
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
