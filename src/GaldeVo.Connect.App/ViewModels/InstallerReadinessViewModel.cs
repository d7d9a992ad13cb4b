/*
 * Shows installer-readiness results for binding. The refresh command asks the readiness service
 * for a snapshot, then copies its timestamp, its publish command, a summary picked by its ready
 * flag, and its items into the view model's properties. Until the first refresh, the text
 * properties keep their placeholder strings and the item list is empty. The setters are private,
 * so only RefreshAsync changes these values.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class InstallerReadinessViewModel : ViewModelBase
{
    private readonly IInstallerReadinessService installerReadinessService;
    /// <summary>
    /// These placeholders stay visible until RefreshAsync finishes.
    /// </summary>
    private string generatedUtc = "Not loaded";
    private string msixPublishCommand = "Not loaded";
    private string readinessSummary = "Run Refresh to evaluate installer readiness.";

    public InstallerReadinessViewModel(IInstallerReadinessService installerReadinessService)
    {
        this.installerReadinessService = installerReadinessService;
        // The command wraps RefreshAsync, so a button bound to it starts the same load.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
    }

    [Display(Name = "Readiness Items")]
    public ObservableCollection<InstallerReadinessItem> ReadinessItems { get; } = new();

    [Display(Name = "Refresh Command")]
    public IAsyncRelayCommand RefreshCommand { get; }

    [Display(Name = "Setup Choice Summary")]
    public string SetupChoiceSummary => "Interactive setup must show choices before action: Install, Update, Repair existing install, Fresh install, and Uninstall. The recommended checkbox opens GaldeVo Connect after install. If Windows does not show it, the completion message must point to Start search and explain that quiet or scripted command-line runs intentionally skip the options dialog; an installed-only message is not enough.";

    [Display(Name = "Generated Utc")]
    public string GeneratedUtc
    {
        get => generatedUtc;
        private set => SetProperty(ref generatedUtc, value);
    }

    [Display(Name = "Msix Publish Command")]
    public string MsixPublishCommand
    {
        get => msixPublishCommand;
        private set => SetProperty(ref msixPublishCommand, value);
    }

    [Display(Name = "Readiness Summary")]
    public string ReadinessSummary
    {
        get => readinessSummary;
        private set => SetProperty(ref readinessSummary, value);
    }

    public async Task RefreshAsync()
    {
        // CancellationToken.None means this request cannot be cancelled from here.
        var snapshot = await installerReadinessService.GetSnapshotAsync(CancellationToken.None);
        // The "O" round-trip format gives an ISO 8601 string with full precision, such as
        // 2024-01-02T03:04:05.0000000Z for a UTC value.
        GeneratedUtc = snapshot.GeneratedUtc.ToString("O");
        MsixPublishCommand = snapshot.MsixPublishCommand;
        ReadinessSummary = snapshot.IsReadyForLocalPackageAttempt
            ? "No failed required installer-readiness items were detected. Run the publish command on Windows to prove the package path."
            : "One or more required installer-readiness items failed. Resolve them before publish.";

        // Clearing first keeps items from piling up when Refresh runs again. The collection is
        // changed in place, so bound lists see each removal and addition.
        ReadinessItems.Clear();
        foreach (var item in snapshot.Items)
        {
            ReadinessItems.Add(item);
        }
    }
}
