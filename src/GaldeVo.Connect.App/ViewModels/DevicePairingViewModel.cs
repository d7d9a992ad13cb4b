/*
 * Drives a device pairing flow from the UI by forwarding each command to the pairing service, or
 * to the store for loading, and assigning the returned session to Session. Every displayed value
 * is derived from that one session object. The Session setter is therefore the single place that
 * tells the view which derived properties changed.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class DevicePairingViewModel : ViewModelBase
{
    private readonly IDevicePairingStore store;
    private readonly IDevicePairingService service;
    /// <summary>
    /// Holds an initial session built from the system clock, so the derived properties can be read
    /// before LoadAsync has run.
    /// </summary>
    private DevicePairingSession session = DevicePairingSession.CreateInitial(DateTimeOffset.UtcNow);

    public DevicePairingViewModel(
        IDevicePairingStore store,
        IDevicePairingService service)
    {
        this.store = store;
        this.service = service;

        LoadCommand = new AsyncRelayCommand(LoadAsync);
        StartMockPairingCommand = new AsyncRelayCommand(StartMockPairingAsync);
        SimulateApprovalCommand = new AsyncRelayCommand(SimulateApprovalAsync);
        CancelPairingCommand = new AsyncRelayCommand(CancelPairingAsync);
        RevokeDeviceCommand = new AsyncRelayCommand(RevokeDeviceAsync);
    }

    #region Commands

    [Display(Name = "Load Command")]
    public IAsyncRelayCommand LoadCommand { get; }

    [Display(Name = "Start Mock Pairing Command")]
    public IAsyncRelayCommand StartMockPairingCommand { get; }

    [Display(Name = "Simulate Approval Command")]
    public IAsyncRelayCommand SimulateApprovalCommand { get; }

    [Display(Name = "Cancel Pairing Command")]
    public IAsyncRelayCommand CancelPairingCommand { get; }

    [Display(Name = "Revoke Device Command")]
    public IAsyncRelayCommand RevokeDeviceCommand { get; }

    #endregion

    #region Properties

    [Display(Name = "Session")]
    public DevicePairingSession Session
    {
        get => session;
        private set
        {
            // State, VerificationUri, UserCode and StatusReason have no backing fields and are
            // computed from Session. Their change notifications are raised here, but only when
            // SetProperty reports a new value.
            if (SetProperty(ref session, value))
            {
                OnPropertyChanged(nameof(State));
                OnPropertyChanged(nameof(VerificationUri));
                OnPropertyChanged(nameof(UserCode));
                OnPropertyChanged(nameof(StatusReason));
            }
        }
    }

    [Display(Name = "State")]
    public string State => Session.State.ToString();

    [Display(Name = "Verification Uri")]
    public string VerificationUri => Session.VerificationUri.ToString();

    [Display(Name = "User Code")]
    public string UserCode =>
        string.IsNullOrWhiteSpace(Session.UserCode) ? "Not issued" : Session.UserCode;

    [Display(Name = "Status Reason")]
    public string StatusReason => Session.StatusReason;

    #endregion

    #region Methods

    public async Task LoadAsync()
    {
        Session = await store.GetAsync();
    }

    public async Task StartMockPairingAsync()
    {
        // These are two sequential service calls. The session returned by starting pairing is
        // shown first and then replaced by the waiting-for-user session; the second call runs only
        // after the first has completed.
        Session = await service.StartMockPairingAsync();
        Session = await service.MarkWaitingForUserAsync();
    }

    public async Task SimulateApprovalAsync()
    {
        Session = await service.SimulateApprovalAsync();
    }

    public async Task CancelPairingAsync()
    {
        Session = await service.CancelAsync();
    }

    public async Task RevokeDeviceAsync()
    {
        Session = await service.RevokeAsync();
    }

    #endregion
}
