/*
 * Common base for the app's view models, supplying property-change notification through
 * ObservableObject.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace GaldeVo.Connect.App.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
}
