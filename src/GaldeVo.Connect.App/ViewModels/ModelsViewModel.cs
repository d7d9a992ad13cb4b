using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

/// <summary>
/// Backs the Models page (startup model setup) and the dashboard's model picker: catalog entries
/// form the Hugging Face tab, verified registry entries the Local tab.
/// </summary>
public sealed class ModelsViewModel : ViewModelBase
{
    private readonly ILocalModelIntakeService intakeService;
    private readonly ILocalModelCatalogDownloadService catalogService;
    /// <summary>
    /// Starts at the fail-closed projection, so before the first refresh the page shows model setup
    /// with prompts off.
    /// </summary>
    private LocalModelStartupRouteProjection startupRoute = LocalModelStartupRouteProjection.FailClosedModelSetup();
    /// <summary>
    /// Shown until the first picker refresh replaces it.
    /// </summary>
    private string modelPickerStatus = "Choose a local model.";

    public ModelsViewModel(
        ILocalModelIntakeService intakeService,
        ILocalModelCatalogDownloadService catalogService)
    {
        this.intakeService = intakeService;
        this.catalogService = catalogService;
    }

    [Display(Name = "Model Picker Rows")]
    public ObservableCollection<LocalModelPickerRow> ModelPickerRows { get; } = new();

    [Display(Name = "Model Picker Status")]
    public string ModelPickerStatus
    {
        get => modelPickerStatus;
        private set => SetProperty(ref modelPickerStatus, value);
    }

    [Display(Name = "Startup Route")]
    public LocalModelStartupRouteProjection StartupRoute
    {
        get => startupRoute;
        private set => SetProperty(ref startupRoute, value);
    }

    /// <summary>
    /// Same projection as the app's startup route; a registry that cannot be read keeps model setup
    /// visible and prompts off.
    /// </summary>
    public async Task RefreshForStartupModelSetupAsync()
    {
        try
        {
            StartupRoute = LocalModelStartupRouteProjection.Create(await intakeService.LoadRegistryAsync());
        }
        catch (Exception)
        {
            // Any exception falls back here, not only a missing file. The exception itself is
            // discarded.
            StartupRoute = LocalModelStartupRouteProjection.FailClosedModelSetup();
        }
    }

    public async Task RefreshModelPickerAsync()
    {
        // Neither load is guarded. If either throws, the exception reaches the caller before the
        // Clear below, so the previous rows stay on screen.
        var registry = await intakeService.LoadRegistryAsync();
        var catalog = await catalogService.LoadCatalogAsync();
        var selection = LocalChatModelSelectionDisplayProjection.Create(registry, string.Empty);
        ModelPickerRows.Clear();
        foreach (var entry in catalog.Entries)
        {
            // A catalog model is on this PC when a verified registry entry holds the same file hash.
            var stored = selection.VerifiedModelEntries.FirstOrDefault(verified =>
                entry.Sha256.Length > 0 && string.Equals(verified.Sha256, entry.Sha256, StringComparison.OrdinalIgnoreCase));
            // An entry with an empty hash never counts as stored, even if a verified entry also
            // has an empty hash. A stored model is offered as Use even when the catalog disallows
            // local use.
            ModelPickerRows.Add(new LocalModelPickerRow
            {
                RowId = "huggingface:" + entry.EntryId,
                CatalogEntryId = entry.EntryId,
                RegistryEntryId = stored?.EntryId ?? string.Empty,
                Source = LocalModelPickerRowSource.HuggingFace,
                Title = entry.DisplayName,
                Description = $"{entry.Format} | {entry.LicenseId} | {entry.HardwareFit}",
                StatusText = stored is not null ? "On this PC" : entry.LocalUseAllowed ? "Ready to download" : "Local use is not allowed for this model",
                PrimaryActionLabel = stored is not null ? "Use" : "Download",
                PrimaryActionKind = stored is not null ? LocalModelPickerActionKind.UseLocal : LocalModelPickerActionKind.Download,
                PrimaryActionEnabled = stored is not null || entry.LocalUseAllowed
            });
        }

        // A verified model that matches a catalog entry appears in both tabs. The "huggingface:"
        // and "local:" prefixes keep the two RowIds distinct.
        foreach (var entry in selection.VerifiedModelEntries)
        {
            // IDs are compared ignoring case. The active row's action is disabled because that
            // model is already in use.
            var active = string.Equals(entry.EntryId, selection.ActiveModelEntryId, StringComparison.OrdinalIgnoreCase);
            ModelPickerRows.Add(new LocalModelPickerRow
            {
                RowId = "local:" + entry.EntryId,
                RegistryEntryId = entry.EntryId,
                Source = LocalModelPickerRowSource.Local,
                Title = entry.Name,
                Description = LocalChatModelSelectionDisplayProjection.CreateSelectedModelSummary(entry),
                StatusText = active ? "Active" : "Verified",
                PrimaryActionLabel = "Use",
                PrimaryActionKind = LocalModelPickerActionKind.UseLocal,
                PrimaryActionEnabled = !active
            });
        }

        // Zero verified models gets its own text. Otherwise the count and the active model summary
        // are shown together.
        ModelPickerStatus = selection.VerifiedModelCount == 0
            ? "Choose a local model: no verified full local model is on this PC yet."
            : $"Choose a local model: {selection.VerifiedModelCount} verified full local model(s) on this PC. {selection.ActiveModelSummary}";
    }
}
