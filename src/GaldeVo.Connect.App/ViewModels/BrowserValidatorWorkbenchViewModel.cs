/*
 * Loads a guide once at construction, stamped with the current clock time, and exposes its
 * features, example groups and boundary rules as bindable collections alongside a fixed status
 * message.
 */
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using System.Collections.ObjectModel;
namespace GaldeVo.Connect.App.ViewModels;
public sealed class BrowserValidatorWorkbenchViewModel:ViewModelBase
{
private BrowserValidatorWorkbenchGuide guide=new();
public ObservableCollection<BrowserValidatorWorkbenchFeature>Features{get;}=new();
public ObservableCollection<BrowserValidatorExampleGroup>ExampleGroups{get;}=new();
public ObservableCollection<string>BoundaryRules{get;}=new();
public BrowserValidatorWorkbenchViewModel(IBrowserValidatorWorkbenchGuideService browserValidatorWorkbenchGuideService,IUtcClock clock)
{
Guide=browserValidatorWorkbenchGuideService.GetGuide(clock.UtcNow());
StatusMessage="Browser Validator Workbench guide loaded. It explains browser-only validation and dispatches no desktop commands.";
}
public BrowserValidatorWorkbenchGuide Guide
{
get=>guide;
// Clears and refills the existing collections instead of replacing them, so bound views keep the
// same instances. The change event is raised by hand because the field is assigned directly.
private set
{
guide=value;
Features.Clear();
foreach(var feature in value.Features)Features.Add(feature);
ExampleGroups.Clear();
foreach(var group in value.ExampleGroups)ExampleGroups.Add(group);
BoundaryRules.Clear();
foreach(var rule in value.BoundaryRules)BoundaryRules.Add(rule);
OnPropertyChanged(nameof(Guide));
}
}
public string StatusMessage{get;}
}
