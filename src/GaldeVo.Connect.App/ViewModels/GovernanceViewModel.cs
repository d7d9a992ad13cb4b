/*
 * Shows the protection status of governance anchors under the app data root and lets the user try
 * a write to one protected file to see how the guard responds. LoadAsync rebuilds the Anchors
 * collection from the status service, using the root directory from the path provider.
 * SimulateProtectedWriteAsync asks the guard to validate a write, turns the result into
 * GuardStatus text, and then calls LoadAsync so the list shows the state after the attempt. Both
 * methods are exposed as async relay commands for binding.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using CommunityToolkit.Mvvm.Input;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class GovernanceViewModel : ViewModelBase
{
    private readonly IGovernanceAnchorStatusService statusService;
    private readonly IGovernanceAnchorGuard guard;
    private readonly IAppDataPathProvider pathProvider;
    private string guardStatus = "Protected anchors are read-only. Full content display is not enabled.";

    public GovernanceViewModel(
        IGovernanceAnchorStatusService statusService,
        IGovernanceAnchorGuard guard,
        IAppDataPathProvider pathProvider)
    {
        this.statusService = statusService;
        this.guard = guard;
        this.pathProvider = pathProvider;
        LoadCommand = new AsyncRelayCommand(LoadAsync);
        SimulateProtectedWriteCommand = new AsyncRelayCommand(SimulateProtectedWriteAsync);
    }

    [Display(Name = "Anchors")]
    public ObservableCollection<ProtectedGovernanceAnchor> Anchors { get; } = new();

    [Display(Name = "Load Command")]
    public IAsyncRelayCommand LoadCommand { get; }

    [Display(Name = "Simulate Protected Write Command")]
    public IAsyncRelayCommand SimulateProtectedWriteCommand { get; }

    [Display(Name = "Guard Status")]
    public string GuardStatus
    {
        get => guardStatus;
        private set => SetProperty(ref guardStatus, value);
    }

    public async Task LoadAsync()
    {
        // The list is cleared before the await, so it stays empty if the status query throws.
        Anchors.Clear();
        var rows = await statusService.ListStatusesAsync(pathProvider.GetRootDirectory());
        foreach (var row in rows)
        {
            Anchors.Add(row);
        }
    }

    public async Task SimulateProtectedWriteAsync()
    {
        // For a root of C:\Data this yields C:\Data\.uai\taboo.uai.
        var path = Path.Combine(pathProvider.GetRootDirectory(), ".uai", "taboo.uai");
        var result = await guard.ValidateWriteAttemptAsync(path, "WinUI Governance page simulation", "write taboo.uai");
        // If a blocked result carries no TalkBackRequest, the interpolation inserts nothing and
        // the message reads "queued ." with no identifier.
        GuardStatus = result.IsAllowed
            ? "Write allowed."
            : $"Blocked protected write and queued {result.TalkBackRequest?.TalkBackRequestId}.";
        await LoadAsync();
    }
}
