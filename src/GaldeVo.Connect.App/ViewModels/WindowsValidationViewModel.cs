/*
 * Backs a Windows validation page by filling bindable collections and text from three services in
 * one refresh. RefreshAsync first reads the validation plan. It then requests a remediation
 * snapshot stamped with the plan's generation time and filters that snapshot's UI routes down to
 * the critical ones. Last, it loads a markdown acceptance report for preview. The collections are
 * created once and refilled in place, so bound controls keep the same instances.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class WindowsValidationViewModel : ViewModelBase
{
    private readonly IWindowsValidationPlanService validationPlanService;
    private readonly IPhase23AcceptanceReportService acceptanceReportService;
    private readonly IWindowsBuildRemediationService buildRemediationService;
    /// <summary>
    /// Placeholder until RefreshAsync runs, after which it holds the plan time in round-trip ("O")
    /// form, which RefreshAsync parses back.
    /// </summary>
    private string generatedUtc = "Not loaded";
    private string safetyBoundarySummary = "Not loaded";
    private string externalBlockerPolicy = "Not loaded";
    private string markdownPreview = "Run Refresh to generate a local acceptance report preview.";
    private WindowsBuildRemediationSnapshot remediationSnapshot = new();

    public WindowsValidationViewModel(
        IWindowsValidationPlanService validationPlanService,
        IPhase23AcceptanceReportService acceptanceReportService,
        IWindowsBuildRemediationService buildRemediationService)
    {
        this.validationPlanService = validationPlanService;
        this.acceptanceReportService = acceptanceReportService;
        this.buildRemediationService = buildRemediationService;
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
    }

    [Display(Name = "Refresh Command")]
    public IAsyncRelayCommand RefreshCommand { get; }

    [Display(Name = "Commands")]
    public ObservableCollection<WindowsValidationCommand> Commands { get; } = new();

    [Display(Name = "Scripts")]
    public ObservableCollection<WindowsValidationScript> Scripts { get; } = new();

    [Display(Name = "Windows Only Tests")]
    public ObservableCollection<WindowsOnlyTestDefinition> WindowsOnlyTests { get; } = new();

    [Display(Name = "Static Search Commands")]
    public ObservableCollection<string> StaticSearchCommands { get; } = new();

    [Display(Name = "Required UI Routes")]
    public ObservableCollection<UiNavigationValidationItem> RequiredUiRoutes { get; } = new();

    [Display(Name = "Command Results")]
    public ObservableCollection<WindowsBuildCommandAttemptRecord> CommandResults { get; } = new();

    [Display(Name = "Remediation Snapshot")]
    public WindowsBuildRemediationSnapshot RemediationSnapshot
    {
        get => remediationSnapshot;
        private set => SetProperty(ref remediationSnapshot, value);
    }

    [Display(Name = "Generated Utc")]
    public string GeneratedUtc
    {
        get => generatedUtc;
        private set => SetProperty(ref generatedUtc, value);
    }

    [Display(Name = "Safety Boundary Summary")]
    public string SafetyBoundarySummary
    {
        get => safetyBoundarySummary;
        private set => SetProperty(ref safetyBoundarySummary, value);
    }

    [Display(Name = "External Blocker Policy")]
    public string ExternalBlockerPolicy
    {
        get => externalBlockerPolicy;
        private set => SetProperty(ref externalBlockerPolicy, value);
    }

    [Display(Name = "Markdown Preview")]
    public string MarkdownPreview
    {
        get => markdownPreview;
        private set => SetProperty(ref markdownPreview, value);
    }

    public async Task RefreshAsync()
    {
        // Every service call here passes CancellationToken.None, so a refresh cannot be cancelled
        // once it has started.
        var plan = await validationPlanService.GetPlanAsync(CancellationToken.None);
        GeneratedUtc = plan.GeneratedUtc.ToString("O");
        SafetyBoundarySummary = plan.SafetyBoundarySummary;
        ExternalBlockerPolicy = plan.ExternalBlockerPolicy;
        // Each Replace clears and then adds items one at a time, so a bound list sees a reset
        // followed by one add notification per item.
        Replace(Commands, plan.Commands);
        Replace(Scripts, plan.Scripts);
        Replace(WindowsOnlyTests, plan.WindowsOnlyTests);
        Replace(StaticSearchCommands, plan.StaticSearchCommands);

        // Parses the "O" string back instead of reading a clock, so the snapshot shares the plan's
        // timestamp. AdjustToUniversal shifts any offset in the string to UTC, so a +02:00 time
        // moves back two hours to +00:00.
        var remediation = await buildRemediationService.CreateSnapshotAsync(
            DateTimeOffset.Parse(
                GeneratedUtc,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal));
        RemediationSnapshot = remediation;
        // Reads from the snapshot just assigned; an empty UiNavigationItems leaves this list empty
        // after clearing.
        Replace(RequiredUiRoutes, RemediationSnapshot.UiNavigationItems.Where(route => route.IsCriticalRoute));
        Replace(CommandResults, RemediationSnapshot.CommandAttempts);
        // Generated last: if this call throws, the plan and snapshot values already shown stay
        // updated, while MarkdownPreview keeps its previous text.
        var report = await acceptanceReportService.GenerateMarkdownAsync(CancellationToken.None);
        MarkdownPreview = report.Markdown;
    }

    /// <summary>
    /// Clears first, so an empty values sequence empties the collection. Values is enumerated once,
    /// here, so a lazy Where query is evaluated during the copy.
    /// </summary>
    private static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> values)
    {
        target.Clear();
        foreach (var value in values)
        {
            target.Add(value);
        }
    }
}
