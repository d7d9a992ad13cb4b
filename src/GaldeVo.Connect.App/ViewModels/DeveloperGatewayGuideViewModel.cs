/*
 * Loads the developer gateway guide once, at construction, using the injected clock's current
 * time. Its capabilities, use path and boundary rules are exposed as bindable collections,
 * alongside a status message that never changes.
 */
using System.Collections.ObjectModel;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class DeveloperGatewayGuideViewModel : ViewModelBase
{
    public DeveloperGatewayGuideViewModel(
        IDeveloperGatewayGuideService developerGatewayGuideService,
        IUtcClock clock)
    {
        // Assigning through the Guide setter rather than the field is what fills the three
        // collections. They and the guide field already exist at this point because initializers
        // run before the constructor body.
        Guide = developerGatewayGuideService.GetGuide(clock.UtcNow());
        StatusMessage =
            "Developer gateway guide loaded. It explains product use paths and dispatches no desktop commands.";
    }

    #region Surface Models

    public ObservableCollection<DeveloperGatewayCapability> Capabilities { get; } = new();

    public ObservableCollection<DeveloperGatewayUsePath> UsePath { get; } = new();

    public ObservableCollection<string> BoundaryRules { get; } = new();

    #endregion

    #region Properties

    public DeveloperGatewayGuide Guide
    {
        get => guide;
        private set
        {
            // There is no equality check, so every assignment rebuilds all three collections and
            // raises a change for Guide.
            guide = value;
            Capabilities.Clear();
            foreach (DeveloperGatewayCapability capability in value.Capabilities)
            {
                Capabilities.Add(capability);
            }

            UsePath.Clear();
            foreach (DeveloperGatewayUsePath usePath in value.UsePath)
            {
                UsePath.Add(usePath);
            }

            BoundaryRules.Clear();
            foreach (string rule in value.BoundaryRules)
            {
                BoundaryRules.Add(rule);
            }

            OnPropertyChanged();
        }
    }

    public string StatusMessage { get; }

    private DeveloperGatewayGuide guide = new();

    #endregion
}
