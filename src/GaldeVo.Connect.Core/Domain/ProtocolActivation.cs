/*
 * Immutable records that carry a parsed protocol activation and the outcome of parsing it. A parse
 * result is either accepted, holding the request, or rejected, holding only a reason. An accepted
 * request may also carry a DorteRio handoff with its request id, nonce and callback, events,
 * status and manifest URLs. Unset strings default to empty, while Source, Origin and Scope start
 * with fixed values.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record ProtocolActivationRequest
{
    [Display(Name = "Original Uri")]
    public string OriginalUri { get; init; } = string.Empty;
    [Display(Name = "Scheme")]
    public string Scheme { get; init; } = string.Empty;
    [Display(Name = "Host")]
    public string Host { get; init; } = string.Empty;
    [Display(Name = "Path")]
    public string Path { get; init; } = string.Empty;
    [Display(Name = "Scenario Key")]
    public string ScenarioKey { get; init; } = string.Empty;
    [Display(Name = "Source")]
    public string Source { get; init; } = "protocol";
    [Display(Name = "DorteRio Handoff")]
    public DorteRioHandoff? DorteRioHandoff { get; init; }
}

public sealed record DorteRioHandoff
{
    [Display(Name = "Request")]
    public string RequestId { get; init; } = string.Empty;
    [Display(Name = "Nonce")]
    public string Nonce { get; init; } = string.Empty;
    [Display(Name = "Origin")]
    public string Origin { get; init; } = "DorteRio.com";
    [Display(Name = "Summary")]
    public string Summary { get; init; } = string.Empty;
    [Display(Name = "Scope")]
    public string Scope { get; init; } = "plugin-gated-remote-control";
    [Display(Name = "Callback Url")]
    public string CallbackUrl { get; init; } = string.Empty;
    [Display(Name = "Events Url")]
    public string EventsUrl { get; init; } = string.Empty;
    [Display(Name = "Status Url")]
    public string StatusUrl { get; init; } = string.Empty;
    [Display(Name = "Manifest Url")]
    public string ManifestUrl { get; init; } = string.Empty;
}

public sealed record ProtocolActivationParseResult
{
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }
    [Display(Name = "Request")]
    public ProtocolActivationRequest? Request { get; init; }
    [Display(Name = "Rejection Reason")]
    public string RejectionReason { get; init; } = string.Empty;

    /// <summary>
    /// Sets IsAccepted together with the request and leaves RejectionReason empty.
    /// </summary>
    public static ProtocolActivationParseResult Accepted(ProtocolActivationRequest request) => new()
    {
        IsAccepted = true,
        Request = request
    };

    /// <summary>
    /// Leaves Request null, so callers should test IsAccepted before reading Request.
    /// </summary>
    public static ProtocolActivationParseResult Rejected(string reason) => new()
    {
        IsAccepted = false,
        RejectionReason = reason
    };
}
