/*
 * Fetches a first-local-session wizard from the wizard service, stamped with the clock's current
 * UTC time, and copies its prerequisites, steps, runner endpoints, ledger fields and non-claims
 * into observable collections for binding. The constructor calls Load once, so the collections are
 * filled before a view first reads them. Calling Load again fetches a fresh wizard, refills every
 * collection and resets the status message.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class FirstLocalSessionWizardViewModel : ViewModelBase
{
    private readonly IFirstLocalSessionWizardService wizardService;
    private readonly IUtcClock clock;
    private FirstLocalSessionWizard wizard = new();
    private string statusMessage = "First local session is rehearsal-first, loopback-only, and approval-gated.";

    public FirstLocalSessionWizardViewModel(
        IFirstLocalSessionWizardService wizardService,
        IUtcClock clock)
    {
        this.wizardService = wizardService;
        this.clock = clock;
        // Load uses both injected services, so it can only run after the two assignments above.
        Load();
    }

    [Display(Name = "Wizard")]
    public FirstLocalSessionWizard Wizard
    {
        get => wizard;
        private set => SetProperty(ref wizard, value);
    }

    [Display(Name = "Prerequisites")]
    public ObservableCollection<FirstLocalSessionPrerequisite> Prerequisites { get; } = [];

    [Display(Name = "Steps")]
    public ObservableCollection<FirstLocalSessionStep> Steps { get; } = [];

    [Display(Name = "Runner Endpoints")]
    public ObservableCollection<FirstLocalSessionRunnerEndpoint> RunnerEndpoints { get; } = [];

    [Display(Name = "Ledger Fields")]
    public ObservableCollection<FirstLocalSessionLedgerField> LedgerFields { get; } = [];

    [Display(Name = "Non Claims")]
    public ObservableCollection<string> NonClaims { get; } = [];

    [Display(Name = "Status Message")]
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    public void Load()
    {
        // Wizard is assigned before the Replace calls because each of them reads its items from
        // the new Wizard.
        Wizard = wizardService.GetWizard(clock.UtcNow());
        Replace(Prerequisites, Wizard.Prerequisites);
        Replace(Steps, Wizard.Steps);
        Replace(RunnerEndpoints, Wizard.RunnerEndpoints);
        Replace(LedgerFields, Wizard.LedgerFields);
        Replace(NonClaims, Wizard.NonClaims);
        StatusMessage = "Start with observe and dry-run receipts; approve only after the foreground guard matches.";
    }

    /// <summary>
    /// Refills the existing instance instead of assigning a new collection, because the collection
    /// properties are get-only and bound views hold the same object. Clear raises one reset
    /// notification, and each Add raises one add notification.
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
