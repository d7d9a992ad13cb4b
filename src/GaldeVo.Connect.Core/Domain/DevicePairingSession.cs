/*
 * An immutable record that holds one device pairing session's state, with a display label on each
 * property. CreateInitial builds the starting value: a not-started session whose created, expiry
 * and updated times all equal the supplied time. Every property is init-only, so a change of state
 * means building a new record, for example with a `with` expression.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record DevicePairingSession
{
    [Display(Name = "Device Pairing Session")]
    public string DevicePairingSessionId { get; init; } = string.Empty;

    [Display(Name = "State")]
    public DevicePairingState State { get; init; }

    [Display(Name = "Verification Uri")]
    public Uri VerificationUri { get; init; } = new("https://pairing.example/device");

    [Display(Name = "User Code")]
    public string UserCode { get; init; } = string.Empty;

    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; }

    [Display(Name = "Expires Utc")]
    public DateTimeOffset ExpiresUtc { get; init; }

    [Display(Name = "Updated Utc")]
    public DateTimeOffset UpdatedUtc { get; init; }

    [Display(Name = "Status Reason")]
    public string StatusReason { get; init; } = "Mocked pairing flow not started.";

    /// <summary>
    /// The time comes from the caller, so the result depends only on its argument. ExpiresUtc
    /// equals CreatedUtc, so the initial session has a zero-length lifetime.
    /// </summary>
    public static DevicePairingSession CreateInitial(DateTimeOffset utcNow) => new()
    {
        DevicePairingSessionId = "mock-session-not-started",
        State = DevicePairingState.NotStarted,
        CreatedUtc = utcNow,
        ExpiresUtc = utcNow,
        UpdatedUtc = utcNow,
        StatusReason = "Mocked pairing flow not started."
    };
}
