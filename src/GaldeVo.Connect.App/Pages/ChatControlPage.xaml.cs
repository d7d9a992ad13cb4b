/*
 * Binds the page to a view model from the service container.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class ChatControlPage : Page
{
    public ChatControlPage()
    {
        InitializeComponent();
        // GetRequiredService throws during construction if the view model type isn't registered.
        DataContext = App.Services.GetRequiredService<ChatControlViewModel>();
    }
}
