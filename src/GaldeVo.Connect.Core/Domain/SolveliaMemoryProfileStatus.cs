/*
 * Profile status enum written to JSON by name. Imported is first and so is the default.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

#pragma warning disable CS0618

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum SolveliaMemoryProfileStatus
{
    Imported,
    Tombstoned,
    RepairNeeded,
}
#pragma warning restore CS0618
