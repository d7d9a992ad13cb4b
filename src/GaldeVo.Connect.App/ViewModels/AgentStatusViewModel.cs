using System.ComponentModel.DataAnnotations;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Ipc.Clients;

namespace GaldeVo.Connect.App.ViewModels;

/// <summary>
/// Asks the local agent for its status over the named-pipe gRPC link.
/// </summary>
public sealed class AgentStatusViewModel : ViewModelBase
{
    private readonly GaldeVoAgentGrpcClient agentClient;
    private AgentStatus? status;

    public AgentStatusViewModel(GaldeVoAgentGrpcClient agentClient)
    {
        this.agentClient = agentClient;
    }

    /// <summary>
    /// Null until the first refresh answers.
    /// </summary>
    [Display(Name = "Status")]
    public AgentStatus? Status
    {
        get => status;
        private set => SetProperty(ref status, value);
    }

    public async Task RefreshAsync()
    {
        Status = await agentClient.GetAgentStatusAsync();
    }
}
