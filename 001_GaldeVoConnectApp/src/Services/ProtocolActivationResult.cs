using System.ComponentModel.DataAnnotations;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.App.Services;

/// <summary>
/// Outcome of handling one activation link: the parse result, and the inbox request it filed
/// (null when the link was rejected).
/// </summary>
public sealed record ProtocolActivationResult
{
    [Display(Name = "Activation")]
    public ProtocolActivationParseResult Activation { get; init; } = ProtocolActivationParseResult.Rejected("Activation was not handled.");

    [Display(Name = "Request")]
    public AgentInboxRequest? Request { get; init; }
}
