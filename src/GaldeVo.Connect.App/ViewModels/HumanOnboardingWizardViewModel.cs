/*
 * Builds the onboarding wizard view state. The constructor stores the wizard service and clock and
 * calls Load. Load fetches a wizard for the current UTC time, assigns Wizard, copies its five
 * lists into the bindable collections and replaces the status message. Wizard and StatusMessage
 * have private setters, so outside code can change them only by calling Load. The Display
 * attributes attach readable names to each exposed property.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class HumanOnboardingWizardViewModel : ViewModelBase
{
    private readonly IHumanOnboardingWizardService wizardService;
    private readonly IUtcClock clock;
    private HumanOnboardingWizard wizard = new();
    /// <summary>
    /// Load, run from the constructor, replaces this text, so once construction finishes
    /// StatusMessage holds Load's message instead.
    /// </summary>
    private string statusMessage = "Start with a safe preview, local workspace setup, or Models. Advanced diagnostics are optional and do not change permissions.";

    [Display(Name = "Use Cases")]
    public ObservableCollection<HumanOnboardingUseCase> UseCases { get; } = new();

    [Display(Name = "First Run Checklist")]
    public ObservableCollection<HumanOnboardingChecklistItem> FirstRunChecklist { get; } = new();

    [Display(Name = "Risk Labels")]
    public ObservableCollection<HumanOnboardingRiskLabel> RiskLabels { get; } = new();

    [Display(Name = "UI States")]
    public ObservableCollection<HumanOnboardingUiState> UiStates { get; } = new();

    [Display(Name = "Non Claims")]
    public ObservableCollection<string> NonClaims { get; } = new();

    public HumanOnboardingWizardViewModel(
        IHumanOnboardingWizardService wizardService,
        IUtcClock clock)
    {
        this.wizardService = wizardService;
        this.clock = clock;
        // Called after both fields are set because Load uses them.
        Load();
    }

    [Display(Name = "Wizard")]
    public HumanOnboardingWizard Wizard
    {
        get => wizard;
        private set => SetProperty(ref wizard, value);
    }

    [Display(Name = "Status Message")]
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    public void Load()
    {
        // Each Replace below reads from Wizard, so it is assigned first. Calling Load again
        // reloads everything with a fresh timestamp.
        Wizard = wizardService.GetWizard(clock.UtcNow());
        Replace(UseCases, Wizard.UseCases);
        Replace(FirstRunChecklist, Wizard.FirstRunChecklist);
        Replace(RiskLabels, Wizard.RiskLabels);
        Replace(UiStates, Wizard.UiStates);
        Replace(NonClaims, Wizard.NonClaims);
        StatusMessage = "Choose a safe first step before any AI request can become a local desktop action.";
    }

    /// <summary>
    /// Empties the collection and adds the items one at a time, keeping the same instance that
    /// views are bound to.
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
