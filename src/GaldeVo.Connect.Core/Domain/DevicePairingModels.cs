/*
 * Pairing session states, written to JSON by name. NotStarted is first and so is the default.
 */
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum DevicePairingState
{
    NotStarted,
    CodeIssued,
    WaitingForUser,
    Approved,
    Expired,
    Cancelled,
    Revoked,
    Failed,
}
