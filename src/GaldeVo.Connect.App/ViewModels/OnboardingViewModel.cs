using System.ComponentModel.DataAnnotations;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

/// <summary>
/// Shows the local onboarding checklist and its progress.
/// </summary>
public sealed class OnboardingViewModel : ViewModelBase
{
    private readonly IOnboardingChecklistService checklistService;
    /// <summary>
    /// Starts as an empty snapshot so bindings have a value before the first RefreshAsync.
    /// </summary>
    private OnboardingChecklistSnapshot snapshot = new();

    public OnboardingViewModel(IOnboardingChecklistService checklistService)
    {
        this.checklistService = checklistService;
    }

    [Display(Name = "Snapshot")]
    public OnboardingChecklistSnapshot Snapshot
    {
        get => snapshot;
        private set => SetProperty(ref snapshot, value);
    }

    public async Task RefreshAsync()
    {
        // The whole snapshot is replaced, so no item from an earlier refresh remains.
        Snapshot = await checklistService.GetSnapshotAsync();
    }
}
