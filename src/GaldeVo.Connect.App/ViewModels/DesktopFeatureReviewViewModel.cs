/*
 * Shows a desktop feature review evidence snapshot from an evidence service and lets the user
 * reload it or have the service write it locally. Both commands stamp the request with the
 * injected clock's current time, await the service, and pass the returned snapshot to one shared
 * Apply step. Because of that, the view ends up in the same shape whichever command ran. Apply
 * copies scalar values into bindable strings and rebuilds the three collections in place. The
 * placeholder texts in the fields stay visible until the first command completes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class DesktopFeatureReviewViewModel : ViewModelBase
{
    private readonly IDesktopFeatureReviewEvidenceService evidenceService;
    private readonly IUtcClock clock;
    /// <summary>
    /// Starts as an empty snapshot so bindings have an object to read before the first load.
    /// </summary>
    private DesktopFeatureReviewEvidenceSnapshot snapshot = new();
    private string generatedUtc = "Not loaded";
    private string statusSummary = "Refresh to load Phase 2.16 evidence status.";
    private string nextSafeAction = "Run the Windows evidence runner outside the app.";
    private string localEvidencePath = "Not written";

    public DesktopFeatureReviewViewModel(
        IDesktopFeatureReviewEvidenceService evidenceService,
        IUtcClock clock)
    {
        this.evidenceService = evidenceService;
        this.clock = clock;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        WriteLocalEvidenceCommand = new AsyncRelayCommand(WriteLocalEvidenceAsync);
    }

    #region Surface Models

    [Display(Name = "Command Evidence")]
    public ObservableCollection<DesktopFeatureReviewCommandEvidence> CommandEvidence { get; } = new();

    [Display(Name = "Screenshot Observations")]
    public ObservableCollection<DesktopFeatureReviewScreenshotObservation> ScreenshotObservations { get; } = new();

    [Display(Name = "Required Screenshot Pages")]
    public ObservableCollection<string> RequiredScreenshotPages { get; } = new();

    #endregion

    #region Commands

    [Display(Name = "Refresh Command")]
    public IAsyncRelayCommand RefreshCommand { get; }

    [Display(Name = "Write Local Evidence Command")]
    public IAsyncRelayCommand WriteLocalEvidenceCommand { get; }

    #endregion

    #region Properties

    [Display(Name = "Snapshot")]
    public DesktopFeatureReviewEvidenceSnapshot Snapshot
    {
        get => snapshot;
        private set => SetProperty(ref snapshot, value);
    }

    [Display(Name = "Generated UTC")]
    public string GeneratedUtc
    {
        get => generatedUtc;
        private set => SetProperty(ref generatedUtc, value);
    }

    [Display(Name = "Status Summary")]
    public string StatusSummary
    {
        get => statusSummary;
        private set => SetProperty(ref statusSummary, value);
    }

    [Display(Name = "Next Safe Action")]
    public string NextSafeAction
    {
        get => nextSafeAction;
        private set => SetProperty(ref nextSafeAction, value);
    }

    [Display(Name = "Local Evidence Path")]
    public string LocalEvidencePath
    {
        get => localEvidencePath;
        private set => SetProperty(ref localEvidencePath, value);
    }

    #endregion

    #region Methods

    public async Task RefreshAsync()
    {
        var current = await evidenceService
            .CreateSnapshotAsync(clock.UtcNow())
            .ConfigureAwait(true);

        Apply(current);
    }

    public async Task WriteLocalEvidenceAsync()
    {
        var current = await evidenceService
            .WriteLocalSnapshotAsync(clock.UtcNow())
            .ConfigureAwait(true);

        Apply(current);
    }

    private void Apply(DesktopFeatureReviewEvidenceSnapshot current)
    {
        Snapshot = current;
        // The "O" format produces round-trip ISO 8601 text, keeping full precision.
        GeneratedUtc = current.GeneratedUtc.ToString("O");
        StatusSummary = current.StatusSummary;
        NextSafeAction = current.NextSafeAction;
        LocalEvidencePath = string.IsNullOrWhiteSpace(current.LocalEvidencePath)
            ? "Not written"
            : current.LocalEvidencePath;

        // The collection properties are get-only, so their instances are refilled rather than
        // swapped and existing bindings keep pointing at them.
        Replace(CommandEvidence, current.CommandEvidence);
        Replace(ScreenshotObservations, current.ScreenshotObservations);
        Replace(RequiredScreenshotPages, current.RequiredScreenshotPages);
    }

    private static void Replace<T>(
        ObservableCollection<T> target,
        IEnumerable<T> values)
    {
        // Clearing and then re-adding raises one reset notification followed by one add per item.
        // An empty source leaves the collection empty, and a null source throws after the clear
        // has already run.
        target.Clear();
        foreach (var value in values)
        {
            target.Add(value);
        }
    }

    #endregion
}
