/*
 * Lifecycle action and outcome enums with explicit values, written to JSON by name. Activate and
 * Succeeded, both 0, are the defaults.
 */
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

#pragma warning disable CS0618

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelLifecycleAction
{
    Activate = 0,
    Rollback = 1,
    Repair = 2,
    Uninstall = 3,
    GarbageCollect = 4,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelLifecycleOutcome
{
    Succeeded = 0,
    Blocked = 1,
}
#pragma warning restore CS0618
