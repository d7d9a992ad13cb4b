/*
 * Shows Windows folder and save-file dialogs owned by the main window and returns the chosen path,
 * or null when the dialog is dismissed.
 */
using Microsoft.UI.Xaml;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace GaldeVo.Connect.App.Services;

/// <summary>
/// Uses desktop pickers so folders and package paths can be chosen without manual path entry.
/// </summary>
public sealed class WinUiPathSelectionService : IDesktopPathSelectionService
{
    private readonly MainWindow mainWindow;

    public WinUiPathSelectionService(MainWindow mainWindow)
    {
        this.mainWindow = mainWindow;
    }

    public async Task<string?> PickFolderAsync(string title, string? currentPath, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var picker = new FolderPicker
        {
            SuggestedStartLocation = PickerLocationId.ComputerFolder,
            ViewMode = PickerViewMode.List
        };
        picker.FileTypeFilter.Add("*");
        // Separate settings identifiers let the folder and ZIP pickers each remember their own
        // last location.
        picker.SettingsIdentifier = "GaldeVoFolderPicker";
        picker.CommitButtonText = title;
        // A desktop app must bind a picker to a window handle before showing it; without this, the
        // pick call fails.
        InitializePicker(picker);

        var folder = await picker.PickSingleFolderAsync();
        // The token does not close the dialog; a cancellation during it throws here and discards
        // the choice.
        cancellationToken.ThrowIfCancellationRequested();
        return folder?.Path;
    }

    public async Task<string?> PickZipPackagePathAsync(string title, string? currentPath, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var picker = new FileSavePicker
        {
            SuggestedStartLocation = PickerLocationId.ComputerFolder,
            DefaultFileExtension = ".zip",
            SuggestedFileName = CreateSuggestedZipFileName(currentPath),
            SettingsIdentifier = "GaldeVoZipPackagePicker",
            CommitButtonText = title
        };
        picker.FileTypeChoices.Add("ZIP package", [".zip"]);
        InitializePicker(picker);

        var file = await picker.PickSaveFileAsync();
        cancellationToken.ThrowIfCancellationRequested();
        return file?.Path;
    }

    private void InitializePicker(object picker)
    {
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(mainWindow));
    }

    /// <summary>
    /// Reuses the current file name without its extension, or a fixed default when the path is
    /// blank or has no name: "C:\out\adapter.zip" gives "adapter", and "C:\out\" gives the default.
    /// </summary>
    private static string CreateSuggestedZipFileName(string? currentPath)
    {
        if (string.IsNullOrWhiteSpace(currentPath))
        {
            return "galdevo-gguf-worker-adapter";
        }

        var fileName = Path.GetFileNameWithoutExtension(currentPath);
        return string.IsNullOrWhiteSpace(fileName) ? "galdevo-gguf-worker-adapter" : fileName;
    }
}
