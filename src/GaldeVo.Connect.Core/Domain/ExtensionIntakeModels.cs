/*
 * String constants for endpoint plugin install states and intake statuses. Both classes use the
 * same "planned" and "blocked" text, so values from one compare equal to the other.
 */
namespace GaldeVo.Connect.Core.Domain;

public static class EndpointPluginInstallStates
{
    public const string Core = "core";
    public const string Available = "available";
    public const string Installed = "installed";
    public const string Planned = "planned";
    public const string Blocked = "blocked";
}

public static class EndpointPluginIntakeStatuses
{
    public const string Accepted = "accepted";
    public const string Missing = "missing";
    public const string Planned = "planned";
    public const string Blocked = "blocked";
}
