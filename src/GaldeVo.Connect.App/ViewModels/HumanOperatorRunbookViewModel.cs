/*
 * Loads an operator runbook guide once, in the constructor, and copies its four lists into
 * bindable collections. The service and clock are not stored and there is no reload method, so the
 * content stays fixed for the life of the object.
 */
using System.Collections.ObjectModel;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class HumanOperatorRunbookViewModel : ViewModelBase
{
    private HumanOperatorRunbookGuide guide = new();

    public ObservableCollection<HumanOperatorRunbookSection> RunbookSections { get; } = new();
    public ObservableCollection<HumanOperatorRunbookBinderItem> ManualApprovalBinderItems { get; } = new();
    public ObservableCollection<HumanOperatorRunbookPrerequisite> EvidencePrerequisites { get; } = new();
    public ObservableCollection<HumanOperatorRunbookRunnerEndpoint> RunnerEndpoints { get; } = new();

    public HumanOperatorRunbookViewModel(
        IHumanOperatorRunbookService operatorRunbookService,
        IUtcClock clock)
    {
        // Guide is set first because each loop below reads from it. The loops only add, which is
        // enough because the collections start empty and this runs once.
        Guide = operatorRunbookService.GetGuide(clock.UtcNow());
        foreach (var section in Guide.RunbookSections)
        {
            RunbookSections.Add(section);
        }

        foreach (var item in Guide.ManualApprovalBinderItems)
        {
            ManualApprovalBinderItems.Add(item);
        }

        foreach (var prerequisite in Guide.EvidencePrerequisites)
        {
            EvidencePrerequisites.Add(prerequisite);
        }

        foreach (var endpoint in Guide.RunnerEndpoints)
        {
            RunnerEndpoints.Add(endpoint);
        }
    }

    /// <summary>
    /// Private setter: only the constructor assigns it.
    /// </summary>
    public HumanOperatorRunbookGuide Guide
    {
        get => guide;
        private set => SetProperty(ref guide, value);
    }
}
