/*
 * Hosts a MemoryViewModel next to an embedded WebView2 wizard and sends the wizard's file
 * downloads into the view model's export capture. On load, the view model refreshes first. The
 * WebView2 core is then created, the download hook attached and the wizard URL opened. Unloading
 * detaches the hook and clears the flag, so the next load repeats that setup. Each accepted
 * download gets its own state listener, which reports completion or interruption back through the
 * page's dispatcher queue.
 */
using System;
using System.Threading.Tasks;
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using Windows.Foundation;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class MemoryPage : Page
{
    /// <summary>
    /// Stops the DownloadStarting handler from being attached twice while the page stays loaded. It
    /// is cleared on unload.
    /// </summary>
    private bool wizardInitialized;

    public MemoryPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<MemoryViewModel>();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    /// <summary>
    /// Refresh runs first, so the wizard setup reads WizardUrl only after the view model has
    /// reloaded. Any setup exception, such as a UriFormatException from a malformed WizardUrl,
    /// reaches the view model only as its type name and does not escape this async void handler.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        var viewModel = (MemoryViewModel)DataContext;
        await viewModel.RefreshAsync();
        try
        {
            await InitializeSolveliaWizardAsync(viewModel);
        }
        catch (Exception ex)
        {
            viewModel.MarkWizardExportCaptureBlocked($"SOLVELIA wizard WebView2 initialization failed: {ex.GetType().Name}.");
        }
    }

    /// <summary>
    /// CoreWebView2 is null if setup never finished, in which case there is no handler to remove.
    /// Resetting the flag makes the next Loaded re-subscribe and reload the source.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (SolveliaMemoryWizardWebView.CoreWebView2 is not null)
        {
            SolveliaMemoryWizardWebView.CoreWebView2.DownloadStarting -= OnWizardDownloadStarting;
        }
        wizardInitialized = false;
    }

    private async Task InitializeSolveliaWizardAsync(MemoryViewModel viewModel)
    {
        if (wizardInitialized)
        {
            return;
        }
        // CoreWebView2 can only be used after this await completes.
        await SolveliaMemoryWizardWebView.EnsureCoreWebView2Async();
        SolveliaMemoryWizardWebView.CoreWebView2.DownloadStarting += OnWizardDownloadStarting;
        // Navigation starts after the hook is attached, so downloads from the newly loaded wizard
        // are captured.
        SolveliaMemoryWizardWebView.Source = new Uri(viewModel.WizardUrl);
        // The flag is set last, so if any earlier step throws, the next load retries the whole
        // setup.
        viewModel.MarkWizardInitialized();
        wizardInitialized = true;
    }

    private void OnWizardDownloadStarting(CoreWebView2 sender, CoreWebView2DownloadStartingEventArgs args)
    {
        var viewModel = (MemoryViewModel)DataContext;
        // The view model picks the destination from WebView2's suggested path. A null or
        // whitespace answer cancels the download.
        var targetPath = viewModel.PrepareWizardExportCapture(args.ResultFilePath);
        if (string.IsNullOrWhiteSpace(targetPath))
        {
            args.Cancel = true;
            args.Handled = true;
            return;
        }
        // The rewritten ResultFilePath saves the file at the view model's chosen path, and Handled
        // suppresses WebView2's default download UI.
        args.ResultFilePath = targetPath;
        args.Handled = true;
        var operation = args.DownloadOperation;
        // The handler is declared null first so the lambda can refer to itself and unsubscribe. It
        // detaches on Completed or Interrupted and ignores other states such as InProgress.
        TypedEventHandler<CoreWebView2DownloadOperation, object>? onStateChanged = null;
        onStateChanged = (stateSender, stateArgs) =>
        {
            if (operation.State == CoreWebView2DownloadState.Completed)
            {
                operation.StateChanged -= onStateChanged;
                // The completion work is queued on the page's DispatcherQueue with the same
                // targetPath the download was redirected to.
                DispatcherQueue.TryEnqueue(async () => await viewModel.CompleteWizardExportCaptureAsync(targetPath));
                return;
            }
            if (operation.State == CoreWebView2DownloadState.Interrupted)
            {
                operation.StateChanged -= onStateChanged;
                DispatcherQueue.TryEnqueue(() => viewModel.MarkWizardExportCaptureBlocked("Wizard export capture was interrupted before intake preview."));
            }
        };
        operation.StateChanged += onStateChanged;
    }
}
