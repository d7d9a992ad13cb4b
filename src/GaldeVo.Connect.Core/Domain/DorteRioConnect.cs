/*
 * Defines two immutable records for the DorteRio remote-control link. One carries fixed,
 * human-readable statements of the feature's scope as default property values. The other carries
 * the identifier, endpoint URLs and bearer token of a connected session. Neither record has logic
 * or validates its values, and the Display names supply a label for each property.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Both properties default to fixed text, so a bare new() yields the full statement and list. An
/// object initializer or with-expression can replace either one, and record equality compares the
/// list by reference, not by its items.
/// </summary>
public sealed record DorteRioConnectBoundary
{
    [Display(Name = "Required For Statement")]
    public string RequiredForStatement { get; init; } =
        "Required For DorteRio.com Protected Remote Control: claim a user-created authenticated DorteRio session, publish display-safe current-work state, and receive protected remote action requests after the separate DorteRio.com plugin install. Every action must also pass the current local manual or auto-approval policy and exact instruction-hash binding; unprotected website dispatch, direct shell APIs, arbitrary file access, localhost fetches, prompt upload, generated-text upload, credential upload, and telemetry remain outside this boundary.";

    [Display(Name = "Boundaries")]
    public IReadOnlyList<string> Boundaries { get; init; } =
    [
        "Only HTTPS DorteRio.com API URLs are accepted.",
        "The app bearer token stays inside the desktop process and is sent only as an Authorization header to DorteRio.com.",
        "Activity payloads are display-safe summaries and exclude prompt text, generated text, local files, credentials, and telemetry.",
        "Remote instructions are authenticated protected action requests; the separate DorteRio.com plugin install is the remote-access consent boundary, not an action-policy bypass.",
        "When remote control is locally enabled and the account is authenticated, the remote user can direct the GaldeVo Connect AI across the enabled local capability set.",
        "After remote-access consent, each exact action is still allowed by current local manual approval, selected app/category auto-approval, or explicit trusted-machine complete-control mode.",
        "Unauthenticated website dispatch and dispatch while local DorteRio receiving is off are rejected.",
        "Unauthenticated or direct website-side command dispatch is rejected; authenticated plugin-gated dispatch enters only locally enabled, hash-bound, policy-approved executor lanes.",
        "Shared account passwords are entered only on DorteRio.com website pages; GaldeVo Connect never collects account credentials.",
        "DorteRio device-code completion is user-driven and one-shot; this client does not run active OAuth polling loops.",
    ];
}

/// <summary>
/// Every field starts as an empty string, so an instance built without an initializer has no id, no
/// URLs and no token. Nothing here checks URL format or token shape.
/// </summary>
public sealed record DorteRioConnectedSession
{
    [Display(Name = "Session")]
    public string SessionId { get; init; } = string.Empty;

    [Display(Name = "Session Api Url")]
    public string SessionApiUrl { get; init; } = string.Empty;

    [Display(Name = "Events Url")]
    public string EventsUrl { get; init; } = string.Empty;

    /// <summary>
    /// The token is held as plain text. The record's generated ToString prints every public
    /// property, and that includes this one.
    /// </summary>
    [Display(Name = "App Bearer Token")]
    public string AppBearerToken { get; init; } = string.Empty;
}
