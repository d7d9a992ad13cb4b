/*
 * View models for a settings screen. Two init-only records carry search hits and ownership rows.
 * Three option view models each wrap an approval row, copy its fields once, build display labels,
 * and report every real change of IsApproved to a caller-supplied callback keyed by the item's id.
 * The last view model has two async commands. Each command asks a boundary service for a snapshot
 * stamped with the clock's current UTC time, then replaces Snapshot and StatusMessage.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using CommunityToolkit.Mvvm.Input;

namespace GaldeVo.Connect.App.ViewModels;

/// <summary>
/// Init-only data for one search hit. Every string defaults to empty rather than null, so a
/// consumer can search or display any field without null checks. Keywords is held as one string,
/// not a list.
/// </summary>
public sealed record SettingsSearchResult
{
    public int SortOrder { get; init; }
    public string TabName { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string AutomationTarget { get; init; } = string.Empty;
    public string Keywords { get; init; } = string.Empty;
}

/// <summary>
/// Init-only data for one ownership row. It has the same empty-string defaults as the search
/// record, and both records carry a SortOrder and a TabName.
/// </summary>
public sealed record SettingsOwnershipItem
{
    public int SortOrder { get; init; }
    public string TabName { get; init; } = string.Empty;
    public string Owner { get; init; } = string.Empty;
    public string SettingArea { get; init; } = string.Empty;
    public string Summary { get; init; } = string.Empty;
    public string AutomationTarget { get; init; } = string.Empty;
}

/// <summary>
/// Wraps a category approval row. Every displayed value is copied in the constructor, so later
/// changes to the row are not reflected. IsApproved is the only mutable member.
/// </summary>
public sealed class TrustedAutoApprovalCategoryOptionViewModel : ViewModelBase
{
    /// <summary>
    /// Receives the CategoryId and the new approval value whenever IsApproved actually changes.
    /// </summary>
    private readonly Action<string, bool> approvalChanged;
    private bool isApproved;

    public TrustedAutoApprovalCategoryOptionViewModel(LocalTrustedAutoApprovalCategoryRow row, Action<string, bool> approvalChanged)
    {
        ArgumentNullException.ThrowIfNull(row);
        // Rejected here because the IsApproved setter invokes the callback without a null test.
        this.approvalChanged = approvalChanged ?? throw new ArgumentNullException(nameof(approvalChanged));
        CategoryId = row.Category.CategoryId;
        Name = row.Category.Name;
        RiskLevel = row.Category.RiskLevel;
        RiskWarning = row.Category.RiskWarning;
        SuggestedPosture = row.Category.SuggestedPosture;
        ApprovalReason = row.ApprovalReason;
        // For a RiskLevel of "High" and a Name of "Cameras", this gives "High risk category" and
        // "Always approve Cameras - High risk".
        ApprovalRiskLabel = RiskLevel + " risk category";
        ApprovalWarningLabel = $"Always approve {Name} - {RiskLevel} risk";
        // Sets the backing field rather than the property, so construction neither raises a change
        // notification nor calls the callback.
        isApproved = row.IsConfiguredApproved;
    }

    [System.ComponentModel.DataAnnotations.Display(Name = "Category ID")]
    public string CategoryId { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Name")]
    public string Name { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Risk Level")]
    public string RiskLevel { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Risk Warning")]
    public string RiskWarning { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Suggested Posture")]
    public string SuggestedPosture { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Approval Risk Label")]
    public string ApprovalRiskLabel { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Approval Warning Label")]
    public string ApprovalWarningLabel { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Approval Reason")]
    public string ApprovalReason { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Approved")]
    public bool IsApproved
    {
        get => isApproved;
        set
        {
            // SetProperty returns false when the value is unchanged, so re-assigning the same
            // value, for example from a binding refresh, does not call the callback.
            if (!SetProperty(ref isApproved, value))
            {
                return;
            }

            // Runs after the property has been stored and the change notified, so the callback
            // sees the new state.
            approvalChanged(CategoryId, value);
        }
    }
}

/// <summary>
/// Wraps a catalog app row. It mirrors the category option but keys its callback by AppId and
/// resolves a readable category name.
/// </summary>
public sealed class TrustedAutoApprovalAppOptionViewModel : ViewModelBase
{
    private readonly Action<string, bool> approvalChanged;
    private bool isApproved;

    public TrustedAutoApprovalAppOptionViewModel(LocalTrustedAutoApprovalAppRow row, Action<string, bool> approvalChanged)
    {
        ArgumentNullException.ThrowIfNull(row);
        this.approvalChanged = approvalChanged ?? throw new ArgumentNullException(nameof(approvalChanged));
        AppId = row.App.AppId;
        Name = row.App.Name;
        ProcessName = row.App.ProcessName;
        CategoryId = row.App.CategoryId;
        RiskLevel = row.App.RiskLevel;
        RiskWarning = row.App.RiskWarning;
        ApprovalReason = row.ApprovalReason;
        // Searches the category catalog with a case-sensitive ordinal match and takes the first
        // hit. If nothing matches, it falls back to the raw CategoryId. For an id "x" absent from
        // the catalog with a RiskLevel of "Low", the risk label becomes "x - Low risk".
        CategoryName = LocalTrustedAutoApprovalPolicy.CategoryCatalog
            .FirstOrDefault(category => string.Equals(category.CategoryId, CategoryId, StringComparison.Ordinal))
            ?.Name ?? CategoryId;
        ApprovalRiskLabel = CategoryName + " - " + RiskLevel + " risk";
        // For a Name of "Viewer" with a ProcessName of "viewer.exe" and a RiskLevel of "Medium",
        // this gives "Always approve Viewer (viewer.exe) - Medium risk".
        ApprovalWarningLabel = $"Always approve {Name} ({ProcessName}) - {RiskLevel} risk";
        isApproved = row.IsConfiguredApproved;
    }

    [System.ComponentModel.DataAnnotations.Display(Name = "App ID")]
    public string AppId { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Name")]
    public string Name { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Process Name")]
    public string ProcessName { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Category ID")]
    public string CategoryId { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Category Name")]
    public string CategoryName { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Risk Level")]
    public string RiskLevel { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Risk Warning")]
    public string RiskWarning { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Approval Risk Label")]
    public string ApprovalRiskLabel { get; }
    [System.ComponentModel.DataAnnotations.Display(Name = "Approval Warning Label")]
    public string ApprovalWarningLabel { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Approval Reason")]
    public string ApprovalReason { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Approved")]
    public bool IsApproved
    {
        get => isApproved;
        set
        {
            if (!SetProperty(ref isApproved, value))
            {
                return;
            }

            // Passes AppId, not CategoryId, so the owner can tell app toggles apart from category
            // toggles even though they share the callback signature.
            approvalChanged(AppId, value);
        }
    }
}

/// <summary>
/// Wraps an installed-app row. Unlike the catalog app option, it takes CategoryName directly from
/// the row with no catalog lookup.
/// </summary>
public sealed class TrustedAutoApprovalInstalledAppOptionViewModel : ViewModelBase
{
    private readonly Action<string, bool> approvalChanged;
    private bool isApproved;

    public TrustedAutoApprovalInstalledAppOptionViewModel(LocalTrustedAutoApprovalInstalledAppRow row, Action<string, bool> approvalChanged)
    {
        ArgumentNullException.ThrowIfNull(row);
        this.approvalChanged = approvalChanged ?? throw new ArgumentNullException(nameof(approvalChanged));
        AppId = row.AppId;
        Name = row.Name;
        ProcessName = row.ProcessName;
        Source = row.Source;
        CategoryName = row.CategoryName;
        RiskLevel = row.RiskLevel;
        RiskWarning = row.RiskWarning;
        SuggestedPosture = row.SuggestedPosture;
        ApprovalReason = row.ApprovalReason;
        // This is a read-only snapshot from the row, separate from the editable IsApproved.
        // Toggling IsApproved does not update it.
        IsAutoApproved = row.IsAutoApproved;
        ApprovalRiskLabel = CategoryName + " - " + RiskLevel + " risk";
        ApprovalWarningLabel = $"Always approve {Name} ({ProcessName}) - {RiskLevel} risk";
        // Assigned to the field directly so that building the item does not fire approvalChanged.
        isApproved = row.IsConfiguredApproved;
    }

    [System.ComponentModel.DataAnnotations.Display(Name = "App ID")]
    public string AppId { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Name")]
    public string Name { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Process Name")]
    public string ProcessName { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Source")]
    public string Source { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Category Name")]
    public string CategoryName { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Risk Level")]
    public string RiskLevel { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Risk Warning")]
    public string RiskWarning { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Approval Risk Label")]
    public string ApprovalRiskLabel { get; }
    [System.ComponentModel.DataAnnotations.Display(Name = "Approval Warning Label")]
    public string ApprovalWarningLabel { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Suggested Posture")]
    public string SuggestedPosture { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Approval Reason")]
    public string ApprovalReason { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Auto Approved")]
    public bool IsAutoApproved { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Approved")]
    public bool IsApproved
    {
        get => isApproved;
        set
        {
            if (!SetProperty(ref isApproved, value))
            {
                return;
            }

            approvalChanged(AppId, value);
        }
    }
}

/// <summary>
/// Exposes a boundary snapshot and a status line to the view. Both are replaced only through the
/// two command methods.
/// </summary>
public sealed class SolveliaTalismanClientViewModel : ViewModelBase
{
    private readonly ISolveliaTalismanClientBoundaryService boundaryService;
    private readonly IUtcClock clock;
    /// <summary>
    /// Starts with an empty snapshot so bindings have a non-null object before the first load.
    /// </summary>
    private SolveliaTalismanDesktopAlignmentSnapshot snapshot = new();
    /// <summary>
    /// Shown until either command completes successfully.
    /// </summary>
    private string statusMessage = "SOLVELIA Talisman connector evidence is local-only. The desktop app does not run sync, connect to MySQL, validate credentials, or access wp-admin.";

    public SolveliaTalismanClientViewModel(
        ISolveliaTalismanClientBoundaryService boundaryService,
        IUtcClock clock)
    {
        this.boundaryService = boundaryService;
        this.clock = clock;
        // Each command wraps the matching public method, so the view and direct callers take the
        // same path.
        LoadCommand = new AsyncRelayCommand(LoadAsync);
        WriteLocalSnapshotCommand = new AsyncRelayCommand(WriteLocalSnapshotAsync);
    }

    [System.ComponentModel.DataAnnotations.Display(Name = "Load Command")]
    public IAsyncRelayCommand LoadCommand { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Write Local Snapshot Command")]
    public IAsyncRelayCommand WriteLocalSnapshotCommand { get; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Snapshot")]
    public SolveliaTalismanDesktopAlignmentSnapshot Snapshot
    {
        get => snapshot;
        private set => SetProperty(ref snapshot, value);
    }

    [System.ComponentModel.DataAnnotations.Display(Name = "Status Message")]
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    public async Task LoadAsync()
    {
        // Reads the clock once per call and passes that time to the service. ConfigureAwait(true)
        // resumes on the captured context, so the property setters that raise change notifications
        // run there.
        Snapshot = await boundaryService.CreateSnapshotAsync(clock.UtcNow()).ConfigureAwait(true);
        // Set only after the await returns. If the service throws, both Snapshot and StatusMessage
        // keep their previous values.
        StatusMessage = "Snapshot refreshed locally. No hub sync, MySQL connection, credential validation, wp-admin access, command execution, or protected-anchor mutation was performed.";
    }

    public async Task WriteLocalSnapshotAsync()
    {
        Snapshot = await boundaryService.WriteLocalSnapshotAsync(clock.UtcNow()).ConfigureAwait(true);
        // Reads LocalEvidencePath from the snapshot just assigned, so the message names the path
        // the service reported for this write.
        StatusMessage = "Local SOLVELIA Talisman boundary snapshot written: " + Snapshot.LocalEvidencePath;
    }
}
