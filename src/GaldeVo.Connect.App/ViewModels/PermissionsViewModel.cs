using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

/// <summary>
/// Lists the permission manifest's pending requests and approved grants.
/// </summary>
public sealed class PermissionsViewModel : ViewModelBase
{
    private readonly IPermissionManifestService permissionService;

    public PermissionsViewModel(IPermissionManifestService permissionService)
    {
        this.permissionService = permissionService;
    }

    [Display(Name = "Pending Requests")]
    public ObservableCollection<LocalPermissionRequest> PendingRequests { get; } = new();

    [Display(Name = "Approved Grants")]
    public ObservableCollection<LocalPermissionGrant> ApprovedGrants { get; } = new();

    public async Task LoadAsync()
    {
        // Both lists are refilled in place, so a repeated load shows no stale rows.
        PendingRequests.Clear();
        foreach (var request in await permissionService.ListPendingRequestsAsync())
        {
            PendingRequests.Add(request);
        }

        ApprovedGrants.Clear();
        foreach (var grant in await permissionService.ListApprovedGrantsAsync())
        {
            ApprovedGrants.Add(grant);
        }
    }
}
