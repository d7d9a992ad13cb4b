/*
 * Shows the human experience guide, fetched for the current clock time, with its lists mirrored
 * into bindable collections. The constructor calls Load, which assigns Guide, copies five of the
 * guide's lists into observable collections via Replace, and replaces the initial status text with
 * a reading prompt. Load is public and rebuilds every collection in place, so calling it again
 * refreshes the page without replacing any collection instance.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class HumanExperienceGuideViewModel : ViewModelBase
{
    private readonly IHumanExperienceGuideService guideService;
    private readonly IUtcClock clock;
    private HumanExperienceGuide guide = new();
    /// <summary>
    /// Load runs during construction and overwrites this text, so bindings attached after
    /// construction see only the later message.
    /// </summary>
    private string statusMessage = "Human guide is local-only. It does not start the runner, dispatch desktop commands, or call the public website.";

    public HumanExperienceGuideViewModel(IHumanExperienceGuideService guideService, IUtcClock clock)
    {
        this.guideService = guideService;
        this.clock = clock;
        Load();
    }

    [Display(Name = "Guide")]
    public HumanExperienceGuide Guide
    {
        get => guide;
        private set => SetProperty(ref guide, value);
    }

    [Display(Name = "Human Jobs")]
    public ObservableCollection<HumanExperienceJob> HumanJobs { get; } = [];

    [Display(Name = "Journey Steps")]
    public ObservableCollection<HumanExperienceJourneyStep> JourneySteps { get; } = [];

    [Display(Name = "Trust Zones")]
    public ObservableCollection<HumanExperienceTrustZone> TrustZones { get; } = [];

    [Display(Name = "Public Site Non Capabilities")]
    public ObservableCollection<string> PublicSiteNonCapabilities { get; } = [];

    [Display(Name = "Local Runner Rules")]
    public ObservableCollection<string> LocalRunnerRules { get; } = [];

    [Display(Name = "Status Message")]
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    public void Load()
    {
        // Guide is set first because the Replace calls that follow read their lists back from it.
        Guide = guideService.GetGuide(clock.UtcNow());
        Replace(HumanJobs, Guide.HumanJobs);
        Replace(JourneySteps, Guide.JourneySteps);
        Replace(TrustZones, Guide.TrustZones);
        Replace(PublicSiteNonCapabilities, Guide.PublicSiteNonCapabilities);
        Replace(LocalRunnerRules, Guide.LocalRunnerRules);
        StatusMessage = "Read this page before allowing an AI to visit GaldeVo or draft a local action plan.";
    }

    /// <summary>
    /// Clears before adding, so repeated Load calls do not accumulate duplicate entries.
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
