/*
 * Manages the app-local Files inbox: scanning it for candidate files, showing the registry of
 * context entries, and registering a selected candidate once the user ticks an approval box.
 * RefreshAsync reads the inbox, context store and registry locations, scans the inbox, loads the
 * registry and applies both. RegisterSelectedAsync sends the selected candidate's name, a
 * timestamp and the approval flag to the service, applies the registry it returns, then rescans.
 * ApplyScan and ApplyRegistry are the only places that rebuild the collections and counters. Each
 * one drops a selection that no longer matches an item in its refreshed list.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class FilesViewModel : ViewModelBase
{
    private readonly ILocalFileWorkspaceService fileWorkspaceService;
    private readonly IUtcClock clock;
    private int readyCount;
    private int blockedCount;
    private int registeredCount;
    private int removedCount;
    /// <summary>
    /// This flag is bound two-way and forwarded to the service as given. It is reset after each
    /// completed registration call, so every registration needs a fresh approval.
    /// </summary>
    private bool registrationApprovalChecked;
    /// <summary>
    /// Both selections have public setters for binding and are cleared by the apply methods when
    /// their item disappears.
    /// </summary>
    private LocalFileWorkspaceCandidate? selectedCandidate;
    private LocalFileContextEntry? selectedContextEntry;
    private string inboxDirectory = string.Empty;
    private string contextStoreDirectory = string.Empty;
    private string registryPath = string.Empty;
    private string boundaryStatus =
        "Files are app-local context only. No upload, provider API, command dispatch, telemetry, or runtime execution is enabled.";
    private string statusMessage =
        "Place supported text context files in the app-local Files inbox, review metadata, then approve registration.";

    public FilesViewModel(
        ILocalFileWorkspaceService fileWorkspaceService,
        IUtcClock clock)
    {
        this.fileWorkspaceService = fileWorkspaceService;
        this.clock = clock;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        RegisterSelectedCommand = new AsyncRelayCommand(RegisterSelectedAsync);
    }

    #region Surface Models

    [Display(Name = "Candidates")]
    public ObservableCollection<LocalFileWorkspaceCandidate> Candidates { get; } = new();

    [Display(Name = "Context Entries")]
    public ObservableCollection<LocalFileContextEntry> ContextEntries { get; } = new();

    #endregion

    #region Commands

    [Display(Name = "Refresh Command")]
    public IAsyncRelayCommand RefreshCommand { get; }

    [Display(Name = "Register Selected Command")]
    public IAsyncRelayCommand RegisterSelectedCommand { get; }

    #endregion

    #region Properties

    [Display(Name = "Selected Candidate")]
    public LocalFileWorkspaceCandidate? SelectedCandidate
    {
        get => selectedCandidate;
        set => SetProperty(ref selectedCandidate, value);
    }

    [Display(Name = "Selected Context Entry")]
    public LocalFileContextEntry? SelectedContextEntry
    {
        get => selectedContextEntry;
        set => SetProperty(ref selectedContextEntry, value);
    }

    [Display(Name = "Inbox Directory")]
    public string InboxDirectory
    {
        get => inboxDirectory;
        private set => SetProperty(ref inboxDirectory, value);
    }

    [Display(Name = "Context Store Directory")]
    public string ContextStoreDirectory
    {
        get => contextStoreDirectory;
        private set => SetProperty(ref contextStoreDirectory, value);
    }

    [Display(Name = "Registry Path")]
    public string RegistryPath
    {
        get => registryPath;
        private set => SetProperty(ref registryPath, value);
    }

    [Display(Name = "Boundary Status")]
    public string BoundaryStatus
    {
        get => boundaryStatus;
        private set => SetProperty(ref boundaryStatus, value);
    }

    [Display(Name = "Status Message")]
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    [Display(Name = "Ready Count")]
    public int ReadyCount
    {
        get => readyCount;
        private set => SetProperty(ref readyCount, value);
    }

    [Display(Name = "Blocked Count")]
    public int BlockedCount
    {
        get => blockedCount;
        private set => SetProperty(ref blockedCount, value);
    }

    [Display(Name = "Registered Count")]
    public int RegisteredCount
    {
        get => registeredCount;
        private set => SetProperty(ref registeredCount, value);
    }

    [Display(Name = "Removed Count")]
    public int RemovedCount
    {
        get => removedCount;
        private set => SetProperty(ref removedCount, value);
    }

    [Display(Name = "Registration Approval Checked")]
    public bool RegistrationApprovalChecked
    {
        get => registrationApprovalChecked;
        set => SetProperty(ref registrationApprovalChecked, value);
    }

    #endregion

    #region Methods

    public async Task RefreshAsync()
    {
        // The locations are set before any await, so they are shown even if the scan or the
        // registry load later fails.
        InboxDirectory = fileWorkspaceService.GetInboxDirectory();
        ContextStoreDirectory = fileWorkspaceService.GetContextStoreDirectory();
        RegistryPath = fileWorkspaceService.GetRegistryPath();

        var scan = await fileWorkspaceService
            .ScanAsync(clock.UtcNow())
            .ConfigureAwait(true);
        var registry = await fileWorkspaceService
            .LoadRegistryAsync()
            .ConfigureAwait(true);

        // Both results are awaited before either is applied, so candidates and registry entries
        // update in the same continuation.
        ApplyScan(scan);
        ApplyRegistry(registry);

        var boundary = fileWorkspaceService.GetBoundary();
        BoundaryStatus = boundary.NoUploadStatement;
        // This counts every scanned candidate, not just the ready ones. For example, three
        // candidates with one blocked read "Scanned 3 app-local file candidate(s)".
        StatusMessage =
            $"Scanned {scan.Candidates.Count} app-local file candidate(s). Runtime and upload remain disabled.";
    }

    public async Task RegisterSelectedAsync()
    {
        // Without a selection, only the status message changes: nothing is sent to the service and
        // the approval flag is left as it is.
        if (SelectedCandidate is null)
        {
            StatusMessage = "Select a file from the app-local Files inbox before registration.";
            return;
        }

        // The candidate is sent by name only, together with the current time and the approval
        // flag. The outcome is reported back through result.Message.
        var result = await fileWorkspaceService.RegisterContextFileAsync(
                SelectedCandidate.Name,
                clock.UtcNow(),
                RegistrationApprovalChecked)
            .ConfigureAwait(true);

        ApplyRegistry(result.Registry);
        StatusMessage = result.Message;
        RegistrationApprovalChecked = false;
        // Only the scan is repeated, because the registry was just taken from the result and the
        // directory paths are not re-read here.
        await RefreshScanOnlyAsync().ConfigureAwait(true);
    }

    private async Task RefreshScanOnlyAsync()
    {
        var scan = await fileWorkspaceService
            .ScanAsync(clock.UtcNow())
            .ConfigureAwait(true);
        ApplyScan(scan);
    }

    private void ApplyScan(LocalFileWorkspaceScanResult scan)
    {
        Candidates.Clear();
        foreach (var candidate in scan.Candidates)
        {
            Candidates.Add(candidate);
        }

        // These counts are taken from the scan result as reported, not recounted from Candidates.
        ReadyCount = scan.ReadyCount;
        BlockedCount = scan.BlockedCount;
        // The selection is kept by name rather than by reference, so after a rescan
        // SelectedCandidate may still be the earlier object. All returns true on an empty list, so
        // an empty scan always clears the selection. For example, a selected a.txt that is absent
        // from the new scan becomes null.
        if (SelectedCandidate is not null &&
            Candidates.All(candidate => candidate.Name != SelectedCandidate.Name))
        {
            SelectedCandidate = null;
        }
    }

    private void ApplyRegistry(LocalFileContextRegistryDocument registry)
    {
        ContextEntries.Clear();
        foreach (var entry in registry.Entries)
        {
            ContextEntries.Add(entry);
        }

        // Counts are taken from each entry's status, and an entry with any other status is in
        // neither count. For example, entries Registered, Registered and Removed give
        // RegisteredCount 2 and RemovedCount 1.
        RegisteredCount = registry.Entries.Count(entry =>
            entry.Status == LocalFileContextStatus.Registered);
        RemovedCount = registry.Entries.Count(entry =>
            entry.Status == LocalFileContextStatus.Removed);
        // The selection is kept only while an entry with the same EntryId is still present,
        // matched by id rather than by reference.
        if (SelectedContextEntry is not null &&
            ContextEntries.All(entry => entry.EntryId != SelectedContextEntry.EntryId))
        {
            SelectedContextEntry = null;
        }
    }

    #endregion
}
