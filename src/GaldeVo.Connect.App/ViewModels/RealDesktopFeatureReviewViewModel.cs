/*
 * Loads a desktop feature-review snapshot and a screenshot-evidence import summary from two
 * services and exposes them through bindable properties, list collections and a status message,
 * driven by three async commands. Loading fetches both objects using one clock reading. Writing
 * the capture plan replaces only the snapshot, and importing replaces only the summary. After each
 * step the matching observable collections are cleared and refilled from the current object, so
 * the view shows the latest lists. Until a command runs, both properties hold default-constructed
 * objects and every collection is empty.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class RealDesktopFeatureReviewViewModel : ViewModelBase
{
    private readonly IRealDesktopFeatureReviewService featureReviewService;
    private readonly IRealScreenshotEvidenceImportService screenshotImportService;
    private readonly IUtcClock clock;
    /// <summary>
    /// Default instances give bindings an object to read before the first load.
    /// </summary>
    private RealDesktopFeatureReviewSnapshot snapshot = new();
    private RealScreenshotEvidenceImportSummary importSummary = new();
    private string statusMessage = "Run Refresh to load the Phase 2.17 capture plan and import status.";

    public RealDesktopFeatureReviewViewModel(
        IRealDesktopFeatureReviewService featureReviewService,
        IRealScreenshotEvidenceImportService screenshotImportService,
        IUtcClock clock)
    {
        this.featureReviewService = featureReviewService;
        this.screenshotImportService = screenshotImportService;
        this.clock = clock;
        // The commands wrap the public methods, so tests or other code can also call those methods
        // directly. With default options the toolkit's AsyncRelayCommand reports it cannot execute
        // while its own previous run is pending, but two different commands can still overlap.
        LoadCommand = new AsyncRelayCommand(LoadAsync);
        WriteCapturePlanCommand = new AsyncRelayCommand(WriteCapturePlanAsync);
        ImportScreenshotEvidenceCommand = new AsyncRelayCommand(ImportScreenshotEvidenceAsync);
    }

    [Display(Name = "Load Command")]
    public IAsyncRelayCommand LoadCommand { get; }

    [Display(Name = "Write Capture Plan Command")]
    public IAsyncRelayCommand WriteCapturePlanCommand { get; }

    [Display(Name = "Import Screenshot Evidence Command")]
    public IAsyncRelayCommand ImportScreenshotEvidenceCommand { get; }

    [Display(Name = "Snapshot")]
    public RealDesktopFeatureReviewSnapshot Snapshot
    {
        get => snapshot;
        private set => SetProperty(ref snapshot, value);
    }

    [Display(Name = "Import Summary")]
    public RealScreenshotEvidenceImportSummary ImportSummary
    {
        get => importSummary;
        private set => SetProperty(ref importSummary, value);
    }

    [Display(Name = "Status Message")]
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    [Display(Name = "Surfaces")]
    public ObservableCollection<RealDesktopFeatureReviewSurface> Surfaces { get; } = [];

    [Display(Name = "Commands")]
    public ObservableCollection<RealDesktopFeatureReviewCommandPlanItem> Commands { get; } = [];

    [Display(Name = "Boundaries")]
    public ObservableCollection<RealDesktopFeatureReviewBoundaryItem> Boundaries { get; } = [];

    [Display(Name = "Imported Screenshots")]
    public ObservableCollection<RealScreenshotEvidenceIndexEntry> ImportedScreenshots { get; } = [];

    [Display(Name = "Import Issues")]
    public ObservableCollection<RealScreenshotEvidenceImportIssue> ImportIssues { get; } = [];

    public async Task LoadAsync()
    {
        // One clock reading goes to both calls, so the snapshot and the import summary are
        // requested for the same instant.
        var now = clock.UtcNow();
        // ConfigureAwait(true) resumes on the captured context. This matters because the setters
        // raise PropertyChanged and the collections below are bound to the view.
        Snapshot = await featureReviewService.GetSnapshotAsync(now).ConfigureAwait(true);
        ImportSummary = await screenshotImportService.GetLastImportSummaryAsync(now).ConfigureAwait(true);
        // Both objects changed, so all five collections are refilled.
        ReplaceCollections();
        StatusMessage = "Capture plan loaded. Screenshot evidence remains pending until a Windows operator stages real screenshots in app-local import storage.";
    }

    public async Task WriteCapturePlanAsync()
    {
        // The write returns a fresh snapshot. The import summary is left as is, although
        // ReplaceCollections also re-copies the import lists from it.
        Snapshot = await featureReviewService.WriteLocalCapturePlanAsync(clock.UtcNow()).ConfigureAwait(true);
        ReplaceCollections();
        StatusMessage = $"Wrote local capture plan: {Snapshot.LocalCapturePlanPath}";
    }

    public async Task ImportScreenshotEvidenceAsync()
    {
        // Only the summary changes here, so only the import lists are rebuilt. Surfaces, Commands
        // and Boundaries keep their current contents.
        ImportSummary = await screenshotImportService.ImportFromAppLocalStagingAsync(clock.UtcNow()).ConfigureAwait(true);
        ReplaceImportCollections();
        // On rejection the message reports the issue count, for example 2 issues gives "2
        // issue(s)", and names the staging directory the service reports.
        StatusMessage = ImportSummary.RealScreenshotImportAccepted
            ? "Real screenshot import accepted for screenshot-evidence purposes only; Windows validation and public download remain separately gated."
            : $"Screenshot import did not close: {ImportSummary.Issues.Count} issue(s). Stage evidence under {screenshotImportService.GetAppLocalImportDirectory()}";
    }

    /// <summary>
    /// Clears and re-adds items instead of swapping instances, because the collection properties
    /// are get-only and the view binds to these exact objects. Each Clear and Add raises
    /// CollectionChanged.
    /// </summary>
    private void ReplaceCollections()
    {
        Surfaces.Clear();
        foreach (var surface in Snapshot.RequiredSurfaces)
        {
            Surfaces.Add(surface);
        }

        Commands.Clear();
        foreach (var command in Snapshot.CommandPlan)
        {
            Commands.Add(command);
        }

        Boundaries.Clear();
        foreach (var boundary in Snapshot.BoundaryItems)
        {
            Boundaries.Add(boundary);
        }

        // Finishing with the import lists lets one call refresh all five collections.
        ReplaceImportCollections();
    }

    private void ReplaceImportCollections()
    {
        ImportedScreenshots.Clear();
        foreach (var screenshot in ImportSummary.Screenshots)
        {
            ImportedScreenshots.Add(screenshot);
        }

        ImportIssues.Clear();
        foreach (var issue in ImportSummary.Issues)
        {
            ImportIssues.Add(issue);
        }
    }
}
