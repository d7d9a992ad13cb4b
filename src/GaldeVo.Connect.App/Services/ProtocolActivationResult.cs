using System.ComponentModel.DataAnnotations;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.App.Services;

/// <summary>
/// Outcome of handling one activation link: the inbox request it filed (null when the link was
/// rejected).
/// </summary>
public sealed record ProtocolActivationResult
{
    [Display(Name = "Request")]
    public AgentInboxRequest? Request { get; init; }
}
