/*
 * Exports a diagnostics bundle through the bundle service and shows the result in bindable
 * properties. ExportBundleAsync is the only method that changes them. It copies the path, id,
 * creation time and safety summary from the returned manifest, refills BundleFiles with the
 * manifest's file list, and then sets the status message. The constructor exposes it as
 * ExportBundleCommand.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class ReviewExportViewModel : ViewModelBase
{
    private readonly IDiagnosticsBundleService bundleService;
    /// <summary>
    /// Every setter is private, so these initial strings stay visible until an export succeeds.
    /// </summary>
    private string statusMessage = "Export a redacted diagnostics bundle to local app data for implementation and security review.";
    private string bundlePath = "No bundle exported.";
    private string bundleId = "Not exported";
    private string createdUtc = "Not exported";
    private string safetyBoundarySummary = "No runtime endpoint access is enabled.";

    [Display(Name = "Bundle Files")]
    public ObservableCollection<DiagnosticBundleFile> BundleFiles { get; } = new();

    public ReviewExportViewModel(IDiagnosticsBundleService bundleService)
    {
        this.bundleService = bundleService;
        ExportBundleCommand = new AsyncRelayCommand(ExportBundleAsync);
    }

    [Display(Name = "Export Bundle Command")]
    public IAsyncRelayCommand ExportBundleCommand { get; }

    [Display(Name = "Status Message")]
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    [Display(Name = "Bundle Path")]
    public string BundlePath
    {
        get => bundlePath;
        private set => SetProperty(ref bundlePath, value);
    }

    [Display(Name = "Bundle")]
    public string BundleId
    {
        get => bundleId;
        private set => SetProperty(ref bundleId, value);
    }

    [Display(Name = "Created Utc")]
    public string CreatedUtc
    {
        get => createdUtc;
        private set => SetProperty(ref createdUtc, value);
    }

    [Display(Name = "Safety Boundary Summary")]
    public string SafetyBoundarySummary
    {
        get => safetyBoundarySummary;
        private set => SetProperty(ref safetyBoundarySummary, value);
    }

    public async Task ExportBundleAsync()
    {
        // If bundle creation throws, nothing below runs, and all fields keep their earlier values.
        var result = await bundleService.CreateBundleAsync();
        BundlePath = result.BundlePath;
        BundleId = result.Manifest.BundleId;
        // The "u" pattern gives a sortable date-time ending in Z, with no fractional seconds.
        CreatedUtc = result.Manifest.CreatedUtc.ToString("u");
        SafetyBoundarySummary = result.Manifest.SafetyBoundarySummary;
        // The collection property is get-only, so it is refilled in place rather than replaced.
        BundleFiles.Clear();
        foreach (var file in result.Manifest.Files)
        {
            BundleFiles.Add(file);
        }

        // This is set last, so the success message appears only after every other field has been
        // updated.
        StatusMessage = "Redacted diagnostics bundle exported. The bundle contains no secrets and no arbitrary file contents.";
    }
}
