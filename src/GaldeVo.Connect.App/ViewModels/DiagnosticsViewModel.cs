/*
 * Presents operational readiness and a diagnostics report on one page. Refresh pulls a readiness
 * snapshot and then a generated report from two separate services and copies both into bindable
 * properties and collections. The two export commands ask the report service for JSON or Markdown
 * text and show it in the single ReportPreview property, where the latest export replaces the
 * previous one.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class DiagnosticsViewModel : ViewModelBase
{
    private readonly IOperationalReadinessService readinessService;
    private readonly IDiagnosticReportService diagnosticReportService;
    private string overallStatus = "Not loaded";
    private string generatedUtc = "Not loaded";
    /// <summary>
    /// Stays as placeholder text until an export command runs. The export commands do not touch
    /// Sections or the readiness data.
    /// </summary>
    private string reportPreview = "Generate a redacted diagnostics report.";

    public DiagnosticsViewModel(
        IOperationalReadinessService readinessService,
        IDiagnosticReportService diagnosticReportService)
    {
        this.readinessService = readinessService;
        this.diagnosticReportService = diagnosticReportService;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        ExportJsonPreviewCommand = new AsyncRelayCommand(ExportJsonPreviewAsync);
        ExportMarkdownPreviewCommand = new AsyncRelayCommand(ExportMarkdownPreviewAsync);
    }

    #region Surface Models

    [Display(Name = "Readiness Items")]
    public ObservableCollection<OperationalReadinessItem> ReadinessItems { get; } = new();

    [Display(Name = "Diagnostic Sections")]
    public ObservableCollection<DiagnosticReportSection> Sections { get; } = new();

    #endregion

    #region Commands

    [Display(Name = "Refresh Command")]
    public IAsyncRelayCommand RefreshCommand { get; }

    [Display(Name = "Export Json Preview Command")]
    public IAsyncRelayCommand ExportJsonPreviewCommand { get; }

    [Display(Name = "Export Markdown Preview Command")]
    public IAsyncRelayCommand ExportMarkdownPreviewCommand { get; }

    #endregion

    #region Properties

    [Display(Name = "Overall Status")]
    public string OverallStatus
    {
        get => overallStatus;
        private set => SetProperty(ref overallStatus, value);
    }

    [Display(Name = "Generated Utc")]
    public string GeneratedUtc
    {
        get => generatedUtc;
        private set => SetProperty(ref generatedUtc, value);
    }

    [Display(Name = "Report Preview")]
    public string ReportPreview
    {
        get => reportPreview;
        private set => SetProperty(ref reportPreview, value);
    }

    #endregion

    #region Methods

    public async Task RefreshAsync()
    {
        // The readiness snapshot is applied before the report is requested. If report generation
        // fails, the readiness values are already updated while Sections keeps its previous
        // contents. If the snapshot call fails, nothing on the page changes.
        var snapshot = await readinessService.GetSnapshotAsync();
        OverallStatus = snapshot.OverallStatus.ToString();
        GeneratedUtc = snapshot.GeneratedUtc.ToString("O");

        // Collections are cleared and refilled in place so bindings keep the same instances; an
        // empty snapshot leaves the list empty.
        ReadinessItems.Clear();
        foreach (var item in snapshot.Items)
        {
            ReadinessItems.Add(item);
        }

        var report = await diagnosticReportService.GenerateAsync();
        Sections.Clear();
        foreach (var section in report.Sections)
        {
            Sections.Add(section);
        }
    }

    public async Task ExportJsonPreviewAsync()
    {
        // Export output is only shown in the preview text; this class does not write it anywhere.
        ReportPreview = await diagnosticReportService.ExportJsonAsync();
    }

    public async Task ExportMarkdownPreviewAsync()
    {
        ReportPreview = await diagnosticReportService.ExportMarkdownAsync();
    }

    #endregion
}
